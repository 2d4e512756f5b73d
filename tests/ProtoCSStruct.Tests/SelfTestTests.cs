using System.IO;
using Xunit;

namespace ProtoCSStruct.Tests
{
    public class SelfTestTests
    {
        [Fact]
        public void SelfTestPassesEveryCheck()
        {
            Assert.Equal(0, ProtoCSStructTest.TestMain.Run());
        }

        [Fact]
        public void OutputForTheTestSchemaIsTheCheckedInOne()
        {
            string outDir = ProgramRun.NewDir();
            string output = ProgramRun.Start(ProgramRun.Repo("src/ProtoCSStructTest"), "game_cs.proto", "--csharp_out=" + outDir);
            Assert.True(File.Exists(Path.Combine(outDir, "FixedRepeatedStruct.cs")), output);
            foreach (string name in new[] { "game_cs_struct.cs", "game_cs_enum.cs" })
            {
                Assert.Equal(File.ReadAllText(ProgramRun.Repo("src/ProtoCSStructTest/" + name)), File.ReadAllText(Path.Combine(outDir, name)));
            }
        }
    }
}
