/*
 * Round-trips one test message between Google.Protobuf and the struct runtime. MakeData builds a
 * fully populated Google.Protobuf message, and Run serializes it and parses the bytes into the
 * struct message through its parser. Run then compares each field through Check, writes the struct
 * back to bytes, parses those with Google.Protobuf and compares the whole message with the sent
 * one. The passed and failed counters are static state shared by Check and Run; Run resets them
 * first, so each call reports only its own checks.
 */
using System;
using Google.Protobuf;
using Google.Protobuf.Collections;
using G = Google.Protobuf.WellKnownTypes;
using S = ProtoCSStruct;

namespace ProtoCSStructTest
{
    /// <summary>
    /// Self-test of the struct runtime: data that Google.Protobuf writes for the test schema
    /// (game_cs.proto) is read into the generated structs, checked, and written back.
    /// </summary>
    public static class TestMain
    {
        /// <summary>
        /// Tallies for the current Run, updated only by Check.
        /// </summary>
        static int passed;
        static int failed;

        /// <summary>
        /// Prints one line per check and a closing count; returns the number of failed checks.
        /// </summary>
        public static int Run()
        {
            passed = 0;
            failed = 0;
            G.DBStatisticsData sent = MakeData();
            S.DBStatisticsData.Parser.ParseFrom(sent.ToByteArray());
            // The ref local works on the parsed struct in place, with no copy of the struct.
            ref S.DBStatisticsData msg = ref S.DBStatisticsData.Parser.GetMessage();

            Check("LastDailyTime", msg.LastDailyTime == sent.LastDailyTime);
            Check("Message", msg.Message.Equals(sent.Message));
            // Each list check stops at the first mismatch: the loop runs only while same stays
            // true, and a count mismatch skips it entirely.
            bool same = msg.MessageList.Count == sent.MessageList.Count;
            for (int i = 0; same && i < sent.MessageList.Count; i++)
            {
                same = msg.MessageList[i].Equals(sent.MessageList[i]);
            }
            Check("MessageList", same);
            same = msg.Daily.Count == sent.Daily.Count;
            for (int i = 0; same && i < sent.Daily.Count; i++)
            {
                same = msg.Daily[i].Id == sent.Daily[i].Id && msg.Daily[i].Value == sent.Daily[i].Value;
            }
            Check("Daily", same);
            // Buffer is a ByteString on the Google side, so its Length stands in for Count.
            same = msg.Buffer.Count == sent.Buffer.Length;
            for (int i = 0; same && i < sent.Buffer.Length; i++)
            {
                same = msg.Buffer[i] == sent.Buffer[i];
            }
            Check("Buffer", same);
            Check("Weekly", msg.Weekly.LastWeeklyTime == sent.Weekly.LastWeeklyTime && msg.Weekly.LoginDays == sent.Weekly.LoginDays
                && msg.Weekly.Rewarded == sent.Weekly.Rewarded);
            Check("LastPlayRoomInfo", SameInts(ref msg.LastPlayRoomInfo, sent.LastPlayRoomInfo));
            // The two enum types differ, so both are compared as ints.
            Check("MsgId", (int)msg.MsgId == (int)sent.MsgId);
            // Emptydata has no fields, so the only check is that it encodes to zero bytes.
            Check("Emptydata", msg.Emptydata.CalculateSize() == 0);
            Check("Data2", msg.Data2.Total == sent.Data2.Total && msg.Data2.Role.Level == sent.Data2.Role.Level
                && msg.Data2.Role.Name.Equals(sent.Data2.Role.Name) && (int)msg.Data2.Role.LastMsg == (int)sent.Data2.Role.LastMsg);
            Check("Item", SameInts(ref msg.Item.Idarray, sent.Item.Idarray));

            // ToByteArray takes the message by ref, so the same struct checked above is
            // serialized.
            byte[] back = S.StructMessageParseUtils.ToByteArray(ref msg);
            // The struct writes no submessage whose fields are all default, as proto3 gives it no
            // presence, so the empty Emptydata comes back unset.
            G.DBStatisticsData expected = sent.Clone();
            expected.Emptydata = null;
            Check("written back equals sent", G.DBStatisticsData.Parser.ParseFrom(back).Equals(expected));

            Console.WriteLine("{0} passed, {1} failed", passed, failed);
            return failed;
        }

        static G.DBStatisticsData MakeData()
        {
            // Negative numbers, a value above 2^32 and the bytes 0x80 and 0xff put multi-byte
            // encodings and raw bytes through the round trip; the non-ASCII strings have UTF-8
            // byte lengths that differ from their char counts.
            var data = new G.DBStatisticsData
            {
                LastDailyTime = 1700000000123UL,
                Message = "统计数据json",
                Buffer = ByteString.CopyFrom(0, 1, 0x7f, 0x80, 0xff),
                Weekly = new G.DBStatWeekly { LastWeeklyTime = 1699999999UL, LoginDays = -3, Rewarded = true },
                MsgId = G.CSMsgID.MidCsGmHttpReq,
                Emptydata = new G.EmtpyStruct(),
                Data2 = new G.TwoLevelData
                {
                    Total = -9000000000L,
                    Role = new G.DBRole { Level = 42, Name = "勇者Hero", LastMsg = G.CSMsgID.MidCsGmHttpRes },
                },
                Item = new G.DBItem(),
            };
            data.MessageList.Add(new[] { "第一", "second", "третий" });
            data.Daily.Add(new G.DBIDValue { Id = 1, Value = -100 });
            data.Daily.Add(new G.DBIDValue { Id = 20000, Value = 1L << 40 });
            data.LastPlayRoomInfo.Add(new[] { 1001, -5, 300000 });
            data.Item.Idarray.Add(new[] { 5, 6, 7 });
            return data;
        }

        /// <summary>
        /// Compares a struct int container with a RepeatedField element by element; ref avoids
        /// copying the container.
        /// </summary>
        static bool SameInts(ref S.RepeatedInt_8 ints, RepeatedField<int> expected)
        {
            bool same = ints.Count == expected.Count;
            for (int i = 0; same && i < expected.Count; i++)
            {
                same = ints[i] == expected[i];
            }
            return same;
        }

        /// <summary>
        /// Prints ok or FAIL with the check's name; a failure does not stop the run.
        /// </summary>
        static void Check(string name, bool ok)
        {
            if (ok)
            {
                passed++;
            }
            else
            {
                failed++;
            }
            Console.WriteLine("{0} {1}", ok ? "ok  " : "FAIL", name);
        }
    }
}
