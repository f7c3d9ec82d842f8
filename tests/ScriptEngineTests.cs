/*
 * Calls the script engine directly. ScriptCompiler.CompileCode turns C# source into an assembly
 * file or a list of compiler errors. A Sandbox loads such a file, creates an instance under a key
 * and runs its methods by name.
 */
using System.IO;
using ScriptEngine;
using Xunit;

namespace SFD.Tests
{
    public class ScriptEngineTests
    {
        [Fact]
        public void CompileCodeWritesAssemblyAndReportsSyntaxErrors()
        {
            string path = Path.Combine(Path.GetTempPath(), "sfd_script_test_" + System.Guid.NewGuid().ToString("N") + ".dll");
            ScriptCompilerResult ok = ScriptCompiler.CompileCode("public class A { public int B() { return 1; } }", path, ScriptCompiler.GetAssemblies(typeof(object)));
            Assert.False(ok.CompilerResults.Errors.HasErrors);
            Assert.True(File.Exists(path));
            File.Delete(path);

            // The source lacks a semicolon and is compiled with no output path and no references;
            // C# compiler error numbers begin with CS.
            ScriptCompilerResult bad = ScriptCompiler.CompileCode("public class A { public int B() { return 1 } }", null, null);
            Assert.True(bad.CompilerResults.Errors.HasErrors);
            Assert.StartsWith("CS", bad.CompilerResults.Errors[0].ErrorNumber);
        }

        [Fact]
        public void SandboxRunsCompiledScriptMethod()
        {
            string path = Path.Combine(Path.GetTempPath(), "sfd_sandbox_test_" + System.Guid.NewGuid().ToString("N") + ".dll");
            ScriptCompiler.CompileCode("public class S { public int Add(int a, int b) { return a + b; } public string Domain() { return System.AppDomain.CurrentDomain.FriendlyName; } }", path, ScriptCompiler.GetAssemblies(typeof(object)));
            Sandbox sandbox = Sandbox.Create();
            sandbox.Load(path);
            sandbox.CreateInstance("s", "S");
            Assert.Equal(5, sandbox.ExecuteInstance("s", "Add", 2, 3));
            // Domain reports the name of the application domain it runs in, which shows the script
            // runs in the sandbox's own domain, not the test's.
            Assert.Equal("Sandbox", sandbox.ExecuteInstance("s", "Domain"));
            Sandbox.Unload(sandbox);
        }
    }
}
