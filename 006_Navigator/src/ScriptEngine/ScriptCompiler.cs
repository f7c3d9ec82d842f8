using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.CSharp;
using System.CodeDom.Compiler;

namespace ScriptEngine
{
    public class ScriptCompilerResult
    {
        public CompilerResults CompilerResults;
        public string AssemblyLocation = "";

        public ScriptCompilerResult(string assemblyLocation, CompilerResults compilerResults)
        {
            AssemblyLocation = assemblyLocation;
            CompilerResults = compilerResults;
        }
    

    }
    public static class ScriptCompiler
    {
        
        
        /// <summary>
        /// Returns one location per distinct assembly, in first-seen order. Two types from the same
        /// assembly give one entry, and null types gives an empty list.
        /// </summary>
        public static List<string> GetAssemblies(params Type [] types)
        {
            List<string> res = new List<string>();

            if (types != null)
            {
                HashSet<Assembly> hashSet = new HashSet<Assembly>();

                for (int i = 0; i < types.Length; i++)
                {
                    Assembly assembly = Assembly.GetAssembly(types[i]);
                    
                    // add assemmbly if not in list yet
                    if (!hashSet.Contains(assembly))
                    {
                        hashSet.Add(assembly);
                        res.Add(assembly.Location);
                    }
                }
                hashSet.Clear();
                hashSet = null;
            }

            return res;
        }

        /// <summary>
        /// Compile code to in memory assmebly.
        /// if outputAssemblyPath parameter is set then the assembly will create file on the disk
        /// 'referencedAssemblies' is a collections of assemblies that the assebmly that going to compile is depend therefore need will refer to them.
        /// Use GetAssemblies to get the assembly locations of the needed types.
        /// </summary>
        public static ScriptCompilerResult CompileCode(string script, string outputAssemblyPath, List<string> referencedAssemblies)
        {
            // Selects the C# compiler from the .NET 4 toolset.
            var providerOptions = new Dictionary<string, string>{{ "CompilerVersion", "v4.0" }};
            CSharpCodeProvider codeProvider = new CSharpCodeProvider(providerOptions);
            // A null or empty path means an in-memory build with no file on disk.
            bool generateInmemoryAssembly = string.IsNullOrEmpty(outputAssemblyPath);
           
            //
            // Configure the compiler parameters
            //			
            CompilerParameters compilerParams = new CompilerParameters();
            compilerParams.GenerateInMemory = generateInmemoryAssembly;
            // Builds a library, so the script needs no Main entry point.
            compilerParams.GenerateExecutable = false;

            if (!generateInmemoryAssembly)
            {
                compilerParams.OutputAssembly = outputAssemblyPath;
            }
            
            //
            // Add the referenced assemblies                
            //
            if (referencedAssemblies != null)
            {                
                for (int i = 0; i < referencedAssemblies.Count; i++)
                 {
                    // Entries are added as given; duplicates are not filtered here.
                    compilerParams.ReferencedAssemblies.Add(referencedAssemblies[i]);
                }
            }

            //
            // Compile the new assembly
            //
            CompilerResults compileResult = codeProvider.CompileAssemblyFromSource(compilerParams, new string[] { script });

            // AssemblyLocation is outputAssemblyPath as given, so it is null or empty for an
            // in-memory build. Compile errors do not throw; check CompilerResults.Errors before
            // using the assembly.
            return new ScriptCompilerResult(outputAssemblyPath, compileResult);
        }


    
    }
}
