using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;
using System.IO;

namespace ScriptEngine
{
    /// <summary>
    /// This class enable to load an assmebly and all of its references assemblies to sandboxed appdomain and enable to create instance and execute its methods.
    /// </summary>
    public class Sandbox : MarshalByRefObject
    {
        #region (S) Variables

        /// <summary>
        /// Sandbox domain name
        /// </summary>
        private const string DomainName = "Sandbox";
        #endregion

        #region (V) Variables

        /// <summary>
        /// Sandbox assembly database - store all loaded assemblies.
        /// </summary>
        private Dictionary<string, Type> m_assemblyTypes;
        #endregion    

        #region (O) Constructor
 
        /// <summary>
        /// Returning null gives the remote proxy an infinite lease, so the sandbox object is not
        /// dropped by lease expiry while the host still holds the proxy.
        /// </summary>
        public override object InitializeLifetimeService()
        {
           return null;
        }
		#endregion

        #region (V) Variables

        /// <summary>
        /// Created instance database - store all created class instances.
        /// </summary>
        private Dictionary<string, Tuple<Type, object>> m_classInstances;

        /// <summary>
        /// A smart way to hold appdomains
        /// currently we create new appdomain each time...
        /// </summary>
        static Dictionary<Sandbox, System.AppDomain> m_appDomains;
        #endregion

        #region (P) Properties
        #endregion

        /// <summary>
        /// The one sandbox handed out by CreateSingle; Unload clears it so CreateSingle can succeed
        /// again.
        /// </summary>
        static Sandbox m_singleSandboxCreated = null;
        /// <summary>
        /// Create a new single instance sandox.
        /// Note - if sandbox was already create an exception is thrown.
        /// </summary>
        public static Sandbox CreateSingle()
        {
            // Only one single sandbox may exist at a time; a second call throws until Unload is
            // called with the first one.
            if (m_singleSandboxCreated != null)
            {
                throw new Exception("Sandbox already created");
            }

            m_singleSandboxCreated = Sandbox.Create();
            
            return m_singleSandboxCreated;

        }
        #region (M) Methods
        #region Static Members

        /// <summary>
        /// Create a new sandbox appdomain
        /// </summary>
        public static Sandbox Create()
        {            
            //
            // Get the default app domain setting
            //
            string baseApplicationPath = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase;                        
            string applicationName = System.AppDomain.CurrentDomain.SetupInformation.ApplicationName;

            // The sandbox resolves assemblies from the host's ApplicationBase, so this assembly
            // can be found there, but it runs under the fixed domain name.
            System.AppDomainSetup domainSetupInfo = new System.AppDomainSetup
            {
                ApplicationBase = baseApplicationPath,
                ApplicationName = DomainName,
                DisallowBindingRedirects = false,
                DisallowCodeDownload = true,
                DisallowPublisherPolicy = true                                 
            };

            //
            // permissions - the sandbox appdomain only gets execution and restricted member access permissions.
            //
            PermissionSet sandboxPermissions = new PermissionSet(PermissionState.None);
            // The grant starts empty, so these two are all that code loaded into the sandbox
            // receives: it may run, and may reflect on non-public members only of assemblies whose
            // grant is no larger than its own.
            sandboxPermissions.AddPermission(new ReflectionPermission(ReflectionPermissionFlag.RestrictedMemberAccess));
            sandboxPermissions.AddPermission(new SecurityPermission(SecurityPermissionFlag.Execution));

            //
            // Create The sandbox appdomain
            //
            if (m_appDomains == null)
            {
                // Created on the first Create; it lives in the calling domain, not in the
                // sandboxes.
                m_appDomains = new Dictionary<Sandbox, System.AppDomain>();                
            }

            // This assembly's strong names are passed as the full-trust list, so Sandbox itself
            // runs fully trusted inside the new domain while loaded scripts get only
            // sandboxPermissions; that full trust is what lets Load assert file access.
            System.AppDomain appDomain = System.AppDomain.CreateDomain(DomainName, null, domainSetupInfo, sandboxPermissions, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OfType<StrongName>(typeof(Sandbox).Assembly.Evidence)));
            // Sandbox derives from MarshalByRefObject, so Unwrap returns a proxy and every call on
            // sandObj runs inside the new domain.
            Sandbox sandObj = (Sandbox)Activator.CreateInstanceFrom(appDomain, typeof(Sandbox).Assembly.ManifestModule.FullyQualifiedName, typeof(Sandbox).FullName).Unwrap();
            
            // Keyed by the proxy so Unload can find the domain that owns it.
            m_appDomains.Add(sandObj, appDomain);

            return sandObj;
        }

        /// <summary>
        /// Unload the sandbox appdomain
        /// </summary>
        public static void Unload(Sandbox sandbox)
        {
            // The single-sandbox slot is cleared even if the domain is not tracked.
            if(sandbox == m_singleSandboxCreated)
            {
                m_singleSandboxCreated = null;
            }

            // An unknown or already unloaded sandbox is ignored.
            if (m_appDomains != null && m_appDomains.ContainsKey(sandbox))
            {
                System.AppDomain appDomain = m_appDomains[sandbox];
                
                // The entry is removed before unloading, so it is gone even if AppDomain.Unload
                // throws.
                m_appDomains.Remove(sandbox);
                // Any later call through this proxy fails, because its domain no longer exists.
                AppDomain.Unload(appDomain);
            }
        }
        #endregion


        /// <summary>
        /// This function load assembly and store it in the assemblytypes database
        /// </summary>
        /// <param name="assemblyPath">Assembly path to load</param>
        public void Load(string assemblyPath)
        {
            // Load runs inside the sandbox, whose grant has no file access; read and path
            // discovery are asserted for this one path so the fully trusted Sandbox code can load
            // it. RevertAssert below ends the assertion.
            FileIOPermission pathAssertioNFileIOPermission = new FileIOPermission(FileIOPermissionAccess.PathDiscovery | FileIOPermissionAccess.Read, assemblyPath);
            pathAssertioNFileIOPermission.Assert();

            Assembly assembly = Assembly.LoadFrom(assemblyPath);            
            AssemblyName[] references = assembly.GetReferencedAssemblies();
            // Snapshot taken once; references loaded by this loop are not added to it.
            Assembly[] loadedAssemblies = System.AppDomain.CurrentDomain.GetAssemblies();

            List<Assembly> tempAssemblies = new List<Assembly>();
            tempAssemblies.Add(assembly);

            // Only direct references are collected; their own references are not walked.
            for (int i = 0; i < references.Length; i++)
            {
                bool assemblyFound = false;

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
                    // Throws if the reference cannot be resolved from the sandbox's
                    // ApplicationBase.
                    Assembly refAssembly = Assembly.Load(references[i]);
                    tempAssemblies.Add(refAssembly);

                }
            }

            // Everything after this, including type enumeration, runs without the file assertion.
            FileIOPermission.RevertAssert();

            //store all types of the loaded assebmly in the database
            m_assemblyTypes = new Dictionary<string, Type>();
            // Each Load replaces the type map, so types from an earlier Load are dropped, although
            // instances already created are kept.
            for (int i = 0; i < tempAssemblies.Count; i++)
            {
                assembly = tempAssemblies[i];
               
                // GetTypes throws ReflectionTypeLoadException if any type in the assembly cannot
                // be loaded.
                Type [] asemblyTypes = assembly.GetTypes();

                foreach(Type type in asemblyTypes)
                {
                    // The first type with a given full name wins; the loaded assembly comes first,
                    // so its types take precedence over same-named types in references.
                    if (!m_assemblyTypes.ContainsKey(type.FullName))
                    {
                        m_assemblyTypes.Add(type.FullName, type);
                    }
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
            // Null becomes the argument array itself, so the parameterless constructor is used.
            CreateInstance(key, classType, null);
        }

		/// <summary>
		/// Create instance of specific class based on class type and store in database
		/// </summary>
		/// <param name="key">Key of the instance</param>
        /// <param name="classType">Class type (namespace.classname) that the instance should be created from.</param>
		/// <param name="parameters">Constructor parameters</param>
        public void CreateInstance(string key, string classType, params object[] parameters)
        {
            if (m_classInstances == null)
            {
                m_classInstances = new Dictionary<string, Tuple<Type, object>>();
            }

            // Unknown type names and keys already in use are silently ignored, and the existing
            // instance is kept; nothing happens before Load.
            if (m_assemblyTypes != null && m_assemblyTypes.ContainsKey(classType) && !m_classInstances.ContainsKey(key))
            {
                Type classtype = m_assemblyTypes[classType];
                // A constructor that throws surfaces here as TargetInvocationException.
                object instance = Activator.CreateInstance(classtype, parameters);

                m_classInstances.Add(key, Tuple.Create(classtype, instance));
            }

        }

        /// <summary>
		/// check if already contains instance
		/// </summary>
        /// <param name="key">Key of the instance</param>                
        public bool ContainsInstance(string key)
        {
            return m_classInstances != null && m_classInstances.ContainsKey(key);
        }
     

        /// <summary>
        /// Remove instance
        /// </summary>       
        /// <param name="key">Key of the instance</param>
        public void RemoveInstance(string key)
        {
            if (m_classInstances != null && m_classInstances.ContainsKey(key))
            {
                // Only the reference is dropped; the object is not disposed.
                m_classInstances.Remove(key); 
            }
        }

        /// <summary>
		/// Execute a function of classInstance
		/// </summary>		
        /// <param name="key">Key of the instance</param>
        /// <param name="method">Name of method to execute</param>
        public object ExecuteInstance(string key, string method)
        {
            // Null gives an empty type list, so only a parameterless overload matches.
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

                
                // The overload is chosen from the arguments' runtime types; a null argument is
                // looked up as object, so a method whose parameter there is narrower than object
                // is not found.
                Type[] methodArgsType = GetArgsTypes(parameters);

                MethodInfo methodInfo = typeInstance.Item1.GetMethod(method, methodArgsType);
                if (methodInfo != null)
                {
                    // Void methods return null; results cross the domain boundary, so they must be
                    // serializable or MarshalByRefObject.
                    return methodInfo.Invoke(typeInstance.Item2, parameters);
                }
            }

            // Null covers a missing instance, a missing method and a method that returned null
            // alike.
            return null;
        }
       
        /// <summary>
		/// Check if classInstance contains specific method
		/// </summary>		
        /// <param name="key">Key of the instance</param>
        /// <param name="method">Name of method to look for</param>
        public bool InstanceContainsMethod(string key, string method, params object[] args)
        {
            // Uses the same lookup as ExecuteInstance, so true means ExecuteInstance with the same
            // arguments finds the method.
            if (m_classInstances != null && m_classInstances.ContainsKey(key))
            {
                Tuple<Type, object> typeInstance = m_classInstances[key];


                Type[] methodArgsType = GetArgsTypes(args);

                MethodInfo methodInfo = typeInstance.Item1.GetMethod(method, methodArgsType);
                if (methodInfo != null)
                {
                    return true;
                }
            }

            return false;
        }
        

        /// <summary>
        /// Maps arguments to runtime types for overload lookup, e.g. (5, "a", null) gives [Int32,
        /// String, Object]; a null array gives an empty array.
        /// </summary>
        public static Type[] GetArgsTypes(params object[] args)
        {
            if (args == null)
                return new Type[0];            

            Type[] typeArray = new Type[args.Length];

            for (int i = 0; i < args.Length; i += 1)
            {
                typeArray[i] = args[i] == null ? typeof(object) : args[i].GetType();
            }

            return typeArray;
        }
        #endregion

        #region (E) Events
        #endregion
    }
}
