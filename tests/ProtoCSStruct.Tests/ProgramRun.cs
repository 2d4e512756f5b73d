/*
 * Helpers for the tests. Repo finds the repository root by walking up from the test output until
 * src/ProtoCSStruct.csproj is found. NewDir makes a unique temporary directory. Start runs the
 * built program through dotnet in a given directory and returns what it printed. Compile builds
 * source text in memory with Roslyn and loads the result into the test process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Xunit;

namespace ProtoCSStruct.Tests
{
    /// <summary>
    /// Runs the built program as a user does, and compiles what it writes.
    /// </summary>
    static class ProgramRun
    {
        public static string Repo(string relative)
        {
            string dir = AppContext.BaseDirectory;
            // At the file system root GetDirectoryName returns null, and Path.Combine then throws
            // instead of looping forever.
            while (!File.Exists(Path.Combine(dir, "src", "ProtoCSStruct.csproj")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return Path.Combine(dir, relative);
        }

        public static string NewDir()
        {
            // The "N" format gives 32 hex digits without dashes, so each call yields a new
            // directory name.
            string dir = Path.Combine(Path.GetTempPath(), "protocsstruct-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Runs ProtoCSStruct.dll with the given arguments in workDir; returns what it printed.
        /// </summary>
        public static string Start(string workDir, params string[] args)
        {
            var info = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = workDir,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
            };
            // The program's dll is taken from the test output directory, next to the test
            // assembly.
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ProtoCSStruct.dll"));
            foreach (string arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            using (Process process = Process.Start(info))
            {
                // Closing stdin means the program reads end of input instead of waiting for a
                // user.
                process.StandardInput.Close();
                // Stdout comes first, then stderr, so the two are concatenated rather than
                // interleaved in time.
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// Compiles sources in memory against the framework, and against this project's runtime
        /// when withRuntime is set.
        /// </summary>
        public static Assembly Compile(bool withRuntime, params string[] sources)
        {
            // With withRuntime false, this path is filtered out of the platform assembly list.
            string runtime = typeof(ProtoCSStruct.WireFormat).Assembly.Location;
            var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator)
                .Where(path => withRuntime || path != runtime)
                .Select(path => MetadataReference.CreateFromFile(path));
            // A unique assembly name lets several compiled assemblies load into one process.
            // Unsafe code is allowed for the generated sources.
            var compilation = CSharpCompilation.Create("Generated" + Guid.NewGuid().ToString("N"),
                sources.Select(source => CSharpSyntaxTree.ParseText(source)), references,
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, allowUnsafe: true));
            using (var stream = new MemoryStream())
            {
                var result = compilation.Emit(stream);
                // On failure, only the error diagnostics are joined into the assertion message.
                Assert.True(result.Success, string.Join("\n", result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error)));
                return Assembly.Load(stream.ToArray());
            }
        }
    }
}
