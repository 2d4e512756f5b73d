/*
 * Generates structs for kinds.proto and kinds_use.proto into the Kinds.Structs namespace and
 * compiles them once with the runtime and a driver. The result is compared against protoc's
 * Kinds.Google classes for the same schema. Bytes from a struct filled by the driver must parse to
 * the same message that GoogleFilled builds. Google's bytes must also come back unchanged after a
 * parse and write through the struct. A second test checks that every declared struct size and
 * container buffer is at least the real unmanaged size.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Google.Protobuf;
using Kinds.Google;
using Xunit;

namespace ProtoCSStruct.Tests
{
    /// <summary>
    /// The program's output for Schemas/kinds.proto and kinds_use.proto, in another namespace,
    /// compiled with the runtime against protoc's classes for the same schema.
    /// </summary>
    public class GeneratedStructTests
    {
        /// <summary>
        /// Filled mirrors GoogleFilled value for value, including extremes such as uint.MaxValue
        /// and long.MinValue, and non-ASCII text. The same inner and pad locals are changed and
        /// added again. The expected 5 then 6 hold only if Add stores the value it is given at that
        /// moment.
        /// </summary>
        const string Driver = @"
using ProtoCSStruct;
namespace Kinds.Structs
{
    public static class Driver
    {
        public static byte[] RoundTrip(byte[] data)
        {
            var message = new UseKinds();
            StructMessageParseUtils.ParseFrom(ref message, data);
            return StructMessageParseUtils.ToByteArray(ref message);
        }

        public static byte[] Filled()
        {
            var message = new UseKinds();
            ref AllKinds all = ref message.All;
            all.I32 = -7; all.U32 = uint.MaxValue; all.I64 = long.MinValue; all.U64 = ulong.MaxValue; all.Flag = true;
            all.ShortText.SetString(""short""); all.LongText.SetString(""längerer Text ✓"");
            all.Data.Add(0); all.Data.Add(255);
            all.Shade = Color.Blue; all.Nested.B = -1;
            all.I32s.Add(-1); all.I32s.Add(300);
            all.U32s.Add(1); all.U32s.Add(uint.MaxValue);
            all.I64s.Add(long.MaxValue); all.I64s.Add(-2);
            all.U64s.Add(ulong.MaxValue); all.U64s.Add(0);
            all.Flags.Add(true); all.Flags.Add(false);
            all.Texts.Add(""一""); all.Texts.Add(""two"");
            all.Colors.Add(Color.Red); all.Colors.Add(Color.Blue);
            var inner = new Inner();
            inner.B = 5; all.Inners.Add(ref inner);
            inner.B = 6; all.Inners.Add(ref inner);
            var pad = new Padded();
            pad.A = 1; pad.M.B = 2; pad.B = 3; message.Pads.Add(ref pad);
            pad.A = 4; pad.M.B = 5; pad.B = 6; message.Pads.Add(ref pad);
            return StructMessageParseUtils.ToByteArray(ref message);
        }
    }
}";

        /// <summary>
        /// Lazy makes the program run and compile happen once, shared by both facts. The schema
        /// directory is the working directory, so the two proto names are relative to it.
        /// </summary>
        static readonly Lazy<Assembly> Generated = new Lazy<Assembly>(() =>
        {
            string outDir = ProgramRun.NewDir();
            string output = ProgramRun.Start(ProgramRun.Repo("tests/ProtoCSStruct.Tests/Schemas"), "kinds.proto", "kinds_use.proto",
                "--csharp_out=" + outDir, "--namespace=Kinds.Structs");
            // The program's printed output becomes the failure message if generation wrote
            // nothing.
            Assert.True(File.Exists(Path.Combine(outDir, "kinds_use_struct.cs")), output);
            // FixedRepeatedStruct.cs is written next to the schema outputs and holds the fixed
            // containers the structs use. It is compiled in the same assembly.
            return ProgramRun.Compile(true, File.ReadAllText(Path.Combine(outDir, "FixedRepeatedStruct.cs")),
                File.ReadAllText(Path.Combine(outDir, "kinds_struct.cs")), File.ReadAllText(Path.Combine(outDir, "kinds_enum.cs")),
                File.ReadAllText(Path.Combine(outDir, "kinds_use_struct.cs")), Driver);
        });

        /// <summary>
        /// Google's generated names differ in casing (I32S for I32s), but each field matches one
        /// set in the driver's Filled.
        /// </summary>
        static UseKinds GoogleFilled()
        {
            var all = new AllKinds
            {
                I32 = -7, U32 = uint.MaxValue, I64 = long.MinValue, U64 = ulong.MaxValue, Flag = true,
                ShortText = "short", LongText = "längerer Text ✓", Data = ByteString.CopyFrom(0, 255),
                Shade = Color.Blue, Nested = new Inner { B = -1 },
            };
            all.I32S.Add(new[] { -1, 300 });
            all.U32S.Add(new[] { 1u, uint.MaxValue });
            all.I64S.Add(new[] { long.MaxValue, -2 });
            all.U64S.Add(new[] { ulong.MaxValue, 0UL });
            all.Flags.Add(new[] { true, false });
            all.Texts.Add(new[] { "一", "two" });
            all.Colors.Add(new[] { Color.Red, Color.Blue });
            all.Inners.Add(new[] { new Inner { B = 5 }, new Inner { B = 6 } });
            var message = new UseKinds { All = all };
            message.Pads.Add(new Padded { A = 1, M = new Inner { B = 2 }, B = 3 });
            message.Pads.Add(new Padded { A = 4, M = new Inner { B = 5 }, B = 6 });
            return message;
        }

        [Fact]
        public void BytesAgreeWithGoogleProtobufBothWays()
        {
            Type driver = Generated.Value.GetType("Kinds.Structs.Driver");
            UseKinds expected = GoogleFilled();
            byte[] fromStruct = (byte[])driver.GetMethod("Filled").Invoke(null, null);
            // Message equality compares field by field, so field order in the struct's bytes does
            // not matter here.
            Assert.Equal(expected, UseKinds.Parser.ParseFrom(fromStruct));
            byte[] fromGoogle = expected.ToByteArray();
            // This check is byte-exact. The struct writer must reproduce Google's field order and
            // encodings for every field.
            Assert.Equal(fromGoogle, (byte[])driver.GetMethod("RoundTrip").Invoke(null, new object[] { fromGoogle }));
        }

        [Fact]
        public void SizesCoverTheStructs()
        {
            // Types with a public static SizeOf must declare at least their real size. Types with
            // MaxCount need a private static BuffSize of at least MaxCount times the element size.
            // For example, eight 4-byte ints need at least 32.
            foreach (Type type in Generated.Value.GetTypes())
            {
                FieldInfo sizeOf = type.GetField("SizeOf");
                if (sizeOf != null)
                {
                    Assert.True((int)sizeOf.GetValue(null) >= StructSize(type), type.Name);
                }
                FieldInfo maxCount = type.GetField("MaxCount");
                if (maxCount != null)
                {
                    int buffSize = (int)type.GetField("BuffSize", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                    // Get returns by reference, so GetElementType unwraps the ref type to get the
                    // element type.
                    Type element = type.GetMethod("Get").ReturnType.GetElementType();
                    Assert.True(buffSize >= (int)maxCount.GetValue(null) * StructSize(element), type.Name);
                }
            }
        }

        /// <summary>
        /// Unsafe.SizeOf&lt;T&gt; is called through reflection because T is known only at run time.
        /// </summary>
        static int StructSize(Type type)
        {
            return (int)typeof(Unsafe).GetMethod("SizeOf").MakeGenericMethod(type).Invoke(null, null);
        }
    }
}
