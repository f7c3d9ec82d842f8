using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;

namespace ScriptEngine
{
	/// <summary>
	/// This class enable to load an assmebly and all of its references assemblies that are already exist into current appdomain
	/// and create multiple instance of classes and execute its methods.
	/// </summary>
	public class ThemePark
	{
		#region Static Members

		/// <summary>
		/// Create a new default ThemePark
		/// </summary>
		public static ThemePark Create()
		{
			// There is no separate domain here; loaded types run in the caller's domain with the
			// caller's permissions.
			return new ThemePark();
		}
		#endregion

        #region Varaiables       
        private Dictionary<string, Type> m_assemblyTypes;
        private Dictionary<string, Tuple<Type, object>> m_classInstances;
        #endregion

        #region (C) Constructor
        #endregion

        #region (P) Properties
        #endregion

        #region (M) Methods
        
        /// <summary>
        /// This function load assembly and store it in the assemblytypes database
        /// </summary>
        /// <param name="assembly">Assembly to load</param>
        public void Load(Assembly assembly)
        {
            // Same collection as Sandbox.Load, but the assembly is already loaded and no file
            // access is asserted.
            AssemblyName[] references = assembly.GetReferencedAssemblies();
            Assembly[] loadedAssemblies = System.AppDomain.CurrentDomain.GetAssemblies();

            List<Assembly> tempAssemblies = new List<Assembly>();
            tempAssemblies.Add(assembly);

            for (int i = 0; i < references.Length; i++)
            {
                bool assemblyFound = false;

                // Requires an exact, case-sensitive match on the full name, so a different version
                // or key token counts as not loaded.
                for (int j = 0; j < loadedAssemblies.Length; j++)
                {
                    //Check if we already have the assembly loaded.
                    if (string.Compare(loadedAssemblies[j].FullName, references[i].FullName, false) == 0)
                    {
                        tempAssemblies.Add(loadedAssemblies[j]);
                        assemblyFound = true;
                        break;
                    }
                }

                //The assembly was not loaded, so load it now.
                if (!assemblyFound)
                {
                    Assembly refAssembly = Assembly.Load(references[i]);
                    tempAssemblies.Add(refAssembly);
                   
                }
            }

            //store all types of the loaded assebmly in the database
            m_assemblyTypes = new Dictionary<string, Type>();
            // Each Load replaces the type map; the first type with a given full name wins, so the
            // passed assembly takes precedence.
            for (int i = 0; i < tempAssemblies.Count; i++)
            {
                assembly = tempAssemblies[i];
                Type[] assemblyTypes = assembly.GetTypes();

                for (int j = 0; j < assemblyTypes.Length; j++)
                {

                    if (!m_assemblyTypes.ContainsKey(assemblyTypes[j].FullName))
                        m_assemblyTypes.Add(assemblyTypes[j].FullName, assemblyTypes[j]);
                }
            }

        }

        /// <summary>
		/// Create instance of specific class based on class type and store in database
		/// </summary>
		/// <param name="key">Key of the instance</param>
        /// <param name="classType">Class type (namespace.classname) that the instance should be created from.</param>
        public void CreateInstance(string key, string classType)
        {
            CreateInstance(key, classType, null);
        }

		/// <summary>
		/// Create instance of specific class based on class type and store in database
		/// </summary>
		/// <param name="key">Key of the instance</param>
        /// <param name="classType">Class type (namespace.classname) that the instance should be created from.</param>
		/// <param name="parameters">Constructor parameters</param>
        public void CreateInstance(string key, string classType,  params object[] parameters)
        {
            if (m_classInstances == null)
            {
                m_classInstances = new Dictionary<string, Tuple<Type,object>>();
            }

            // Unknown type names and keys already in use are silently ignored; nothing happens
            // before Load.
            if (m_assemblyTypes != null && m_assemblyTypes.ContainsKey(classType) && !m_classInstances.ContainsKey(key))
            {
                Type classtype = m_assemblyTypes[classType];
                object instance = Activator.CreateInstance(classtype, parameters);
                
                m_classInstances.Add(key, Tuple.Create(classtype, instance));                
            }
           
        }


        /// <summary>
		/// Execute a function of classInstance
		/// </summary>		
        /// <param name="key">Key of the instance</param>
        /// <param name="method">Name of method to execute</param>
        public object ExecuteInstance(string key, string method)
        {            
            return ExecuteInstance(key, method, null);
        }


        /// <summary>
		/// Execute a function of classInstance
		/// </summary>		
        /// <param name="key">Key of the instance</param>
        /// <param name="method">Name of method to execute</param>
        /// <param name="parameters">Parameters of method</param>
        public object ExecuteInstance(string key, string method, params object[] parameters)
        {
            if (m_classInstances != null && m_classInstances.ContainsKey(key))
            {
                Tuple<Type, object> typeInstance = m_classInstances[key];

                // The lookup is by name only, unlike Sandbox; GetMethod throws
                // AmbiguousMatchException when the name is overloaded, and the arguments are
                // checked only by Invoke.
                MethodInfo methodInfo = typeInstance.Item1.GetMethod(method);
                if (methodInfo != null)
                {
                    // With null parameters only a parameterless method can be invoked; other
                    // counts throw TargetParameterCountException.
                    return methodInfo.Invoke(typeInstance.Item2, parameters);
                }
            }

            // Null covers a missing instance, a missing method and a null result alike.
            return null;
        }
		#endregion

		#region (E) Events
		#endregion

    }
}
