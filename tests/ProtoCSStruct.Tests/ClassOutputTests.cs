/*
 * Runs the program to turn the listed messages of the test schema into classes, then compiles that
 * output with BinarySerialize.cs and an in-source driver. The driver fills one message and writes
 * it. The bytes must parse with Google.Protobuf into an equal message. A second test checks that a
 * message after the battle marker is written only when a class config names it.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Google.Protobuf;
using Xunit;
using G = Google.Protobuf.WellKnownTypes;

namespace ProtoCSStruct.Tests
{
    /// <summary>
    /// The class versions (--genclasscfg, -cna), compiled with the BinarySerialize stand-in.
    /// </summary>
    public class ClassOutputTests
    {
        /// <summary>
        /// Compiled into the same assembly as the generated classes. Filled sets scalars, non-ASCII
        /// text, bytes, enums, two repeated lists, a repeated sub-message and two levels of
        /// nesting. It returns what WriteTo wrote. Emptydata is never assigned here.
        /// </summary>
        const string Driver = @"
using System.IO;
namespace ProtoCSStruct
{
    public static class ClassDriver
    {
        public static byte[] Filled()
        {
            var data = new DBStatisticsData { LastDailyTime = 7, Message = ""统计"", Buffer = new byte[] { 0, 200 }, MsgId = CSMsgID.MidCsGmHttpRes };
            data.MessageList.Add(""一""); data.MessageList.Add(""two"");
            data.Daily.Add(new DBIDValue { Id = 1, Value = -100 }); data.Daily.Add(new DBIDValue { Id = 2, Value = 5 });
            data.Weekly.LastWeeklyTime = 9; data.Weekly.LoginDays = -3; data.Weekly.Rewarded = true;
            data.LastPlayRoomInfo.Add(-5); data.LastPlayRoomInfo.Add(1001);
            data.Data2.Total = -9000000000L; data.Data2.Role.Level = 3; data.Data2.Role.Name = ""Hero""; data.Data2.Role.LastMsg = CSMsgID.MidCsGmHttpReq;
            data.Item.Idarray.Add(5);
            var output = new MemoryStream();
            data.WriteTo(output);
            return output.ToArray();
        }
    }
}";

        [Fact]
        public void ClassWriteToParsesWithGoogleProtobuf()
        {
            string dir = ProgramRun.NewDir();
            // One message name per line; only these become classes.
            File.WriteAllText(Path.Combine(dir, "classes.txt"), "DBIDValue\nDBStatWeekly\nEmtpyStruct\nDBRole\nTwoLevelData\nDBStatisticsData\nDBItem\n");
            // Since Start runs in dir, "--csharp_out=." writes game_cs_class.cs and
            // game_cs_enum.cs into dir.
            ProgramRun.Start(dir, ProgramRun.Repo("src/ProtoCSStructTest/game_cs.proto"), "--csharp_out=.", "--genclasscfg=classes.txt", "-cna");
            // With false, this project's runtime assembly is left out of the references. The
            // classes must then compile with only BinarySerialize.cs and the framework.
            Assembly classes = ProgramRun.Compile(false, File.ReadAllText(Path.Combine(dir, "game_cs_class.cs")),
                File.ReadAllText(Path.Combine(dir, "game_cs_enum.cs")), File.ReadAllText(ProgramRun.Repo("stubs/BinarySerialize.cs")), Driver);

            // Emptydata and Item are set to empty messages because Google message equality tells
            // an unset sub-message from an empty one. The written bytes must therefore carry both
            // fields, even though the driver never assigns Emptydata.
            var expected = new G.DBStatisticsData
            {
                LastDailyTime = 7, Message = "统计", Buffer = ByteString.CopyFrom(0, 200), MsgId = G.CSMsgID.MidCsGmHttpRes,
                Weekly = new G.DBStatWeekly { LastWeeklyTime = 9, LoginDays = -3, Rewarded = true },
                Emptydata = new G.EmtpyStruct(),
                Data2 = new G.TwoLevelData { Total = -9000000000L, Role = new G.DBRole { Level = 3, Name = "Hero", LastMsg = G.CSMsgID.MidCsGmHttpReq } },
                Item = new G.DBItem(),
            };
            expected.MessageList.Add(new[] { "一", "two" });
            expected.Daily.Add(new[] { new G.DBIDValue { Id = 1, Value = -100 }, new G.DBIDValue { Id = 2, Value = 5 } });
            expected.LastPlayRoomInfo.Add(new[] { -5, 1001 });
            expected.Item.Idarray.Add(5);
            // Filled is static, so it is invoked with a null target.
            byte[] written = (byte[])classes.GetType("ProtoCSStruct.ClassDriver").GetMethod("Filled").Invoke(null, null);
            Assert.Equal(expected, G.DBStatisticsData.Parser.ParseFrom(written));

            // Single() also asserts that Daily carries exactly one attribute. Its Number is read
            // by reflection because the attribute type exists only in the compiled assembly.
            object member = classes.GetType("ProtoCSStruct.DBStatisticsData").GetField("Daily").GetCustomAttributes().Single();
            Assert.Equal(4, member.GetType().GetProperty("Number").GetValue(member));
        }

        [Fact]
        public void BattlePartIsParsedOnlyWithACfg()
        {
            string dir = ProgramRun.NewDir();
            // A Lobby message, then the battle marker comment, then Battle with a repeatedcount
            // field.
            File.WriteAllText(Path.Combine(dir, "game.proto"), "syntax = \"proto3\";\nmessage Lobby\n{\n    int32 player_id = 1;\n}\n"
                + "//**battle begin**//\nmessage Battle\n{\n    int32 hp_max = 1;\n    repeated int32 To = 2 [repeatedcount = 2];\n}\n");
            File.WriteAllText(Path.Combine(dir, "classes.txt"), "Battle\n");

            // Without a config, the struct output keeps Lobby and leaves out every trace of
            // Battle.
            ProgramRun.Start(dir, "game.proto");
            string structs = File.ReadAllText(Path.Combine(dir, "game_struct.cs"));
            Assert.Contains("public int Player_id;", structs);
            Assert.DoesNotContain("Battle", structs);

            // With Battle named in the config, it is written as a class. Its field keeps its
            // spelling (hp_max), while the struct field above is written Player_id. Repeated field
            // 2 is written item by item.
            ProgramRun.Start(dir, "game.proto", "--genclasscfg=classes.txt");
            string classes = File.ReadAllText(Path.Combine(dir, "game_class.cs"));
            Assert.Contains("public class Battle : ClassMessage", classes);
            Assert.Contains("public int hp_max;", classes);
            Assert.Contains("WriteTo_Int32(msField2, item);", classes);
        }
    }
}
