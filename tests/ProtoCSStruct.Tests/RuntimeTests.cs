/*
 * Exercises the runtime on the checked-in structs for the test schema. Google's generated classes
 * (G) produce and judge the bytes. The tests cover a parser that reuses one struct, merging
 * through StructMessageParseUtils, the stream extensions, and skipping unknown fields of every
 * wire type. They also cover the bounds of fixed strings and containers, and errors for too many
 * elements or truncated input. The last two cover size classes in BytesMallocCache and
 * CheckNotNull.
 */
using System;
using System.Linq;
using Google.Protobuf;
using Xunit;
using G = Google.Protobuf.WellKnownTypes;

namespace ProtoCSStruct.Tests
{
    /// <summary>
    /// The runtime as code that uses generated structs calls it, on the test schema's structs.
    /// </summary>
    public class RuntimeTests
    {
        /// <summary>
        /// A valid message with a scalar, a string, repeated ints, one repeated sub-message and a
        /// nested repeated field. It is also cut by one byte below to make truncated input.
        /// </summary>
        static byte[] Full()
        {
            var data = new G.DBStatisticsData { LastDailyTime = 3, Message = "first", Item = new G.DBItem() };
            data.LastPlayRoomInfo.Add(new[] { 1, -2 });
            data.Daily.Add(new G.DBIDValue { Id = 4, Value = 5 });
            data.Item.Idarray.Add(8);
            return data.ToByteArray();
        }

        [Fact]
        public void ParserReusesOneStructAndStream()
        {
            var parser = new StructMessageParser<DBStatisticsData>();
            parser.ParseFrom(Full());
            // A ref to the struct the parser holds. Later parses show up through it, so the parser
            // fills the same struct each time.
            ref DBStatisticsData message = ref parser.GetMessage();
            Assert.Equal("DBStatisticsData", parser.GetMessageName());
            Assert.Contains("first", parser.GetMessageString());
            // The clone keeps its own copy; it still shows "first" after the parser reparses.
            IStructMessageParser clone = parser.Clone();

            // Fields absent from the new bytes come back empty (length 0, counts 0). ParseFrom on
            // the parser therefore replaces the earlier content, unlike the merge shown in the
            // next test.
            parser.ParseFrom(new G.DBStatisticsData { LastDailyTime = 2 }.ToByteArray());
            Assert.Equal(2UL, message.LastDailyTime);
            Assert.Equal(0, message.Message.Length);
            Assert.Equal(0, message.LastPlayRoomInfo.Count);
            Assert.Equal(0, message.Item.Idarray.Count);
            Assert.Contains("first", clone.GetMessageString());

            message.LastDailyTime = 9;
            Assert.Equal(9UL, parser.GetMessage().LastDailyTime);
            // GetMessageClear hands back the message cleared, so the 9 set above reads as 0.
            Assert.Equal(0UL, parser.GetMessageClear().LastDailyTime);
            clone.ParseFrom(new G.DBStatisticsData { Message = "second" }.ToByteArray());
            Assert.Contains("second", clone.GetMessageString());
        }

        [Fact]
        public void ParseUtilsMergeAndWriteExactlyTheSize()
        {
            // The 5 survives the parse because the bytes carry no LastDailyTime:
            // StructMessageParseUtils.ParseFrom merges into what the struct holds.
            var message = new DBStatisticsData();
            message.LastDailyTime = 5;
            StructMessageParseUtils.ParseFrom(ref message, new G.DBStatisticsData { Message = "x" }.ToByteArray());
            Assert.Equal(5UL, message.LastDailyTime);
            Assert.True(message.Message.Equals("x"));
            byte[] bytes = StructMessageParseUtils.ToByteArray(ref message);
            // ToByteArray returns exactly CalculateSize bytes, with no spare room.
            Assert.Equal(message.CalculateSize(), bytes.Length);
            Assert.Equal(new G.DBStatisticsData { LastDailyTime = 5, Message = "x" }, G.DBStatisticsData.Parser.ParseFrom(bytes));
        }

        [Fact]
        public void StreamsOfMessageExtensionsWriteAndReadTheWireFormat()
        {
            var item = new DBItem();
            item.Idarray.Add(-4);
            item.Idarray.Add(300);
            // The buffer is exactly CalculateSize bytes, so the write must fill it and Google must
            // parse all of it.
            byte[] buffer = new byte[item.CalculateSize()];
            item.WriteTo(MessageExtensions.GetOutPutSteam(buffer));
            Assert.Equal(new[] { -4, 300 }, G.DBItem.Parser.ParseFrom(buffer).Idarray);
            var back = new DBItem();
            back.ReadFrom(MessageExtensions.GetInputStream(buffer));
            Assert.Equal(300, back.Idarray[1]);
        }

        [Fact]
        public void UnknownFieldsOfEveryWireTypeAreSkipped()
        {
            // Unknown fields 100 to 104 use each wire type. The group holds a field numbered 1,
            // which must be skipped along with the group and not read as DBItem's field 1. The
            // real field 1 follows as a length-delimited single byte 7, so the count of 1 shows
            // the group's 9 was skipped.
            var stream = new System.IO.MemoryStream();
            var output = new Google.Protobuf.CodedOutputStream(stream);
            output.WriteTag(WireFormat.MakeTag(100, WireFormat.WireType.Varint));
            output.WriteInt64(-1);
            output.WriteTag(WireFormat.MakeTag(101, WireFormat.WireType.Fixed64));
            output.WriteFixed64(1);
            output.WriteTag(WireFormat.MakeTag(102, WireFormat.WireType.Fixed32));
            output.WriteFixed32(1);
            output.WriteTag(WireFormat.MakeTag(103, WireFormat.WireType.LengthDelimited));
            output.WriteString("skip");
            output.WriteTag(WireFormat.MakeTag(104, WireFormat.WireType.StartGroup));
            output.WriteTag(WireFormat.MakeTag(1, WireFormat.WireType.Varint));
            output.WriteInt32(9);
            output.WriteTag(WireFormat.MakeTag(104, WireFormat.WireType.EndGroup));
            output.WriteTag(WireFormat.MakeTag(1, WireFormat.WireType.LengthDelimited));
            output.WriteBytes(ByteString.CopyFrom(7));
            output.Flush();
            var item = new DBItem();
            StructMessageParseUtils.ParseFrom(ref item, stream.ToArray());
            Assert.Equal(1, item.Idarray.Count);
            Assert.Equal(7, item.Idarray[0]);
        }

        [Fact]
        public void FixedStringAndContainersKeepTheirBounds()
        {
            // 26 letters into a 16-character string keep the first 16. Equals compares against
            // those, so "abc" does not match.
            var text = new FixedStructString16("abcdefghijklmnopqrstuvwxyz");
            Assert.Equal(16, text.Length);
            Assert.True(text.Equals("abcdefghijklmnop"));
            Assert.False(text.Equals("abc"));
            var copy = new FixedStructString16();
            copy.CopyFrom(ref text);
            Assert.Equal("abcdefghijklmnop", copy.ToString());

            // Filling all MaxCount slots succeeds; one more Add throws. Reading past Count or at a
            // negative index throws too, even for a slot inside capacity.
            var ints = new RepeatedInt_8();
            for (int i = 0; i < RepeatedInt_8.MaxCount; i++)
            {
                ints.Add(i);
            }
            Assert.Throws<ArgumentOutOfRangeException>(() => ints.Add(8));
            var strings = new RepeatedFixedStructString16_8();
            strings.Add("a");
            Assert.Throws<ArgumentOutOfRangeException>(() => strings[1].ToString());
            Assert.Throws<ArgumentOutOfRangeException>(() => strings.Get(-1).ToString());
        }

        [Fact]
        public void ParsingTooManyElementsOrTruncatedInputThrows()
        {
            // Nine LastPlayRoomInfo, five Daily and nine MessageList entries each exceed what the
            // struct holds. The last input is Full without its final byte. All four must throw
            // InvalidProtocolBufferException from parsing.
            var tooMany = new G.DBStatisticsData();
            tooMany.LastPlayRoomInfo.Add(Enumerable.Range(0, 9));
            var tooManyDaily = new G.DBStatisticsData();
            tooManyDaily.Daily.Add(Enumerable.Range(1, 5).Select(i => new G.DBIDValue { Id = (uint)i }));
            var tooManyStrings = new G.DBStatisticsData();
            tooManyStrings.MessageList.Add(Enumerable.Range(0, 9).Select(i => i.ToString()));
            byte[] full = Full();
            foreach (byte[] bad in new[] { tooMany.ToByteArray(), tooManyDaily.ToByteArray(), tooManyStrings.ToByteArray(), full.Take(full.Length - 1).ToArray() })
            {
                var message = new DBStatisticsData();
                Assert.Throws<InvalidProtocolBufferException>(() => StructMessageParseUtils.ParseFrom(ref message, bad));
            }
        }

        [Fact]
        public void BytesMallocCachePoolsBySizeClass()
        {
            // 300 rounds up to 512, and a freed 512 array is handed out again for 257. 1 gets 256,
            // and 65536 comes back exactly. 70000 gets an exact-length array that Free does not
            // pool, so the next request gets a new one.
            BytesMallocCache cache = BytesMallocCache.Instance;
            byte[] bytes = cache.Malloc(300);
            Assert.Equal(512, bytes.Length);
            cache.Free(bytes);
            Assert.Same(bytes, cache.Malloc(257));
            Assert.Equal(256, cache.Malloc(1).Length);
            Assert.Equal(65536, cache.Malloc(65536).Length);
            byte[] big = cache.Malloc(70000);
            Assert.Equal(70000, big.Length);
            cache.Free(big);
            Assert.NotSame(big, cache.Malloc(70000));
        }

        [Fact]
        public void CheckNotNullPassesValuesAndNamesTheNullOne()
        {
            string value = "v";
            // On success the same instance is returned; on null the exception's ParamName is the
            // given name.
            Assert.Same(value, ProtoPreconditions.CheckNotNull(value, "value"));
            Assert.Equal("name", Assert.Throws<ArgumentNullException>(() => ProtoPreconditions.CheckNotNull<string>(null, "name")).ParamName);
        }
    }
}
