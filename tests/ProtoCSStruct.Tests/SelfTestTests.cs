/*
 * Runs the self-test program's TestMain and expects 0. It also checks that Google's CopyFrom with
 * an empty message drops all set sub-messages. Finally it regenerates output for game_cs.proto and
 * compares the struct and enum files with the checked-in ones as text.
 */
using System.IO;
using Google.Protobuf;
using Xunit;
using G = Google.Protobuf.WellKnownTypes;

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
        public void CopyFromOneWithoutSubMessagesDropsThem()
        {
            // Copying from an empty message must clear all three sub-messages, so the message
            // serializes to zero bytes.
            var data = new G.DBStatisticsData { Weekly = new G.DBStatWeekly(), Data2 = new G.TwoLevelData(), Item = new G.DBItem() };
            data.CopyFrom(new G.DBStatisticsData());
            Assert.Equal(new G.DBStatisticsData(), data);
            Assert.Empty(data.ToByteArray());
        }

        [Fact]
        public void OutputForTheTestSchemaIsTheCheckedInOne()
        {
            string outDir = ProgramRun.NewDir();
            // The working directory is the schema's own directory, so game_cs.proto is passed by
            // name; only the output goes to the temporary directory.
            string output = ProgramRun.Start(ProgramRun.Repo("src/ProtoCSStructTest"), "game_cs.proto", "--csharp_out=" + outDir);
            Assert.True(File.Exists(Path.Combine(outDir, "FixedRepeatedStruct.cs")), output);
            foreach (string name in new[] { "game_cs_struct.cs", "game_cs_enum.cs" })
            {
                Assert.Equal(File.ReadAllText(ProgramRun.Repo("src/ProtoCSStructTest/" + name)), File.ReadAllText(Path.Combine(outDir, name)));
            }
        }
    }
}
