/*
 * Command-line entry point: parses the arguments, then either runs the tests or converts each
 * proto file into C# sources in the output directory, and then writes the struct file once. Errors
 * are printed rather than thrown out of Main.
 */
using System;
using System.IO;


namespace ProtoCSStruct
{
    internal class Program
    {
        static void Main(string[] args)
        {
            try
            {
                InputParams inputParams = new InputParams();
                inputParams.Parse(args);

                if (inputParams.TestOnly)
                {
                    ProtoCSStructTest.TestMain.Run();
                    // Blocks until a character is read from the console, then returns without
                    // generating anything.
                    Console.Read();
                    return;
                }


                foreach (string inputProto in inputParams.ProtoFiles)
                {
                    string fileNameWithExt = Path.GetFileName(inputProto);
                    string fileName = Path.GetFileNameWithoutExtension(inputProto);
                    // For input dir/msg.proto the outputs are msg_struct.cs, msg_enum.cs and
                    // msg_class.cs, each joined to the output directory with a slash.
                    string outCSName = fileName + "_struct.cs";
                    string outCSEnumName = fileName + "_enum.cs";
                    string outClassDescName = fileName + "_class.cs";

                    ProtoFileParser pfparser = new ProtoFileParser();
                    pfparser.Parse(inputProto, inputParams.NameSpace, inputParams.CSharpOutDir, inputParams.CSharpOutDir + "/" + outCSName,
                                                      inputParams.CSharpOutDir + "/" + outCSEnumName,
                                                      inputParams.CSharpOutDir + "/" + outClassDescName,
                                                      inputParams.GenClassConfig);
                }


                // Runs once after the loop, so it comes after every proto file has been parsed.
                CSharpStructWriter structWriter = new CSharpStructWriter();
                structWriter.WriteCSStructFile();
            }
            catch (ProtoParseException parseException)
            {
                // A parse error prints only its message; other exceptions also print their stack
                // trace, and that broader catch must stay last.
                Console.WriteLine(parseException.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
        }
    }
}
