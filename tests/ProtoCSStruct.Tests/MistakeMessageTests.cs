/*
 * Runs the program with a bad argument or a bad schema. It checks that the last printed line is
 * exactly the expected message, that no stack trace was printed, and that no .cs file was written
 * anywhere under the working directory.
 */
using System.IO;
using Xunit;

namespace ProtoCSStruct.Tests
{
    /// <summary>
    /// Each mistake in the arguments or a schema prints its own one-line message and writes nothing.
    /// </summary>
    public class MistakeMessageTests
    {
        const string Message = "syntax = \"proto3\";\nmessage M\n{\n";

        /// <summary>
        /// "{dir}" in an expected message stands for the working directory. Only the last line
        /// after trimming trailing whitespace is compared. "   at " is the prefix of a .NET stack
        /// frame line.
        /// </summary>
        static void AssertMessage(string workDir, string expected, params string[] args)
        {
            string output = ProgramRun.Start(workDir, args);
            string[] lines = output.TrimEnd().Split('\n');
            Assert.Equal(expected.Replace("{dir}", workDir), lines[lines.Length - 1]);
            Assert.DoesNotContain("   at ", output);
            Assert.Empty(Directory.GetFiles(workDir, "*.cs", SearchOption.AllDirectories));
        }

        [Theory]
        [InlineData("need input proto file!", "--csharp_out=out")]
        [InlineData("need input proto file!", "abcde", "--csharp_out=out")]
        [InlineData("proto file {dir}/missing.proto not exist!", "missing.proto")]
        [InlineData("outdir {dir}/nodir not exist!", "ok.proto", "--csharp_out=nodir")]
        [InlineData("--csharp_out param is empty,use --csharp_out=dir", "ok.proto", "--csharp_out=")]
        [InlineData("genclasscfg file nocfg.txt not exist!", "ok.proto", "--csharp_out=out", "--genclasscfg=nocfg.txt")]
        public void ArgumentMistakePrintsItsMessage(string expected, params string[] args)
        {
            // Each case gets an existing out directory and a valid ok.proto, so only the argument
            // under test is wrong. The abcde case shows that such an argument still yields the
            // no-input message.
            string dir = ProgramRun.NewDir();
            Directory.CreateDirectory(Path.Combine(dir, "out"));
            File.WriteAllText(Path.Combine(dir, "ok.proto"), Message + "    int32 a = 1;\n}\n");
            AssertMessage(dir, expected, args);
        }

        [Theory]
        [InlineData("syntax = \"proto2\";\n", "protocsstruct onlysupport proto3 syntax, at line 1")]
        [InlineData(Message + "    string s = 1;\n}\n", "protocsstruct option stringlength need by string type at line 4")]
        [InlineData(Message + "    string s = 1 [stringlength = 4];\n}\n", "protocsstruct option stringlength need in range 8 ~ 32768 at line 4")]
        [InlineData(Message + "    string s = 1 [stringlength = 24];\n}\n", "protocsstruct option stringlength need times with 8 at line 4")]
        [InlineData(Message + "    int32 s = 1 [stringlength = 16];\n}\n", "protocsstruct option stringlength need string type filed at line 4")]
        [InlineData(Message + "    int32 a = 1 [repeatedcount = 4];\n}\n", "protocsstruct option repeatedcount need repeated at line 4")]
        [InlineData(Message + "    repeated int32 a = 1 [repeatedcount = 3];\n}\n", "protocsstruct option repeatedcount need times with 2 at line 4")]
        [InlineData(Message + "    bytes a = 1;\n}\n", "protocsstruct option repeatedcount need by repeated field type at line 4")]
        [InlineData(Message + "    int32 a = 1 [default = 3];\n}\n", "protocsstruct not support default option in message filed at line 4")]
        [InlineData(Message + "    Missing a = 1;\n}\n", "parse error, unknow type Missing")]
        [InlineData(Message + "    enum E\n    {\n", "start enum E at line 4, but last message not end")]
        public void SchemaMistakePrintsItsMessage(string schema, string expected)
        {
            // The schema is written as bad.proto in a fresh directory and passed by relative name.
            string dir = ProgramRun.NewDir();
            File.WriteAllText(Path.Combine(dir, "bad.proto"), schema);
            AssertMessage(dir, expected, "bad.proto");
        }
    }
}
