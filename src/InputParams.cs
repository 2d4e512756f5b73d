/*
 * Reads command-line arguments into generator settings: proto file paths, output directory,
 * namespace, a class-config file and two flags. Each argument is matched in order against the
 * known forms, later ones overwrite earlier values, and unknown arguments are ignored. Parse then
 * requires at least one proto file and fills in defaults, unless test mode was requested.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ProtoCSStruct
{
    public class InputParams
    {
        public string NameSpace;
        public string CSharpOutDir;
        public List<string> ProtoFiles = new List<string>();

        /// 只用来测试的
        public bool TestOnly;

        public string GenClassConfig;
        //是否自动为类添加特征属性
        public static bool ClassNeedAttribute = false;

        public void Parse(string[] args)
        {
            foreach (var arg in args)
            {
                ParseOneArg(arg);
            }

            // Test mode returns before any checks, so NameSpace and CSharpOutDir may stay null.
            if (TestOnly)
            {
                return;
            }

            if (ProtoFiles.Count == 0)
            {
                ExceptionUtils.Throw("need input proto file!");
            }

            // An empty value from "--namespace=" also lands here: the split gives two parts with
            // the second empty, so the default applies.
            if (string.IsNullOrEmpty(NameSpace))
            {
                NameSpace = "ProtoCSStruct"; 
            }

            if (string.IsNullOrEmpty(CSharpOutDir))
            {
                CSharpOutDir = ".";
            }
        }

        void ParseOneArg(string arg)
        {
            if (arg == "test")
            {
                TestOnly = true;
                return;
            }

            // Only a name ending in ".proto" is a proto file; one containing ".proto" elsewhere is
            // not.
            if (arg.EndsWith(".proto"))
            {
                // Existence is checked while parsing, with a relative path resolved against the
                // current directory, so a missing file stops at this argument.
                if (!File.Exists(arg))
                {
                    // Throw always raises, so the return after it is never reached.
                    ExceptionUtils.Throw("proto file {0} not exist!", (Path.GetFullPath(arg)));
                    return;
                }
                ProtoFiles.Add(arg);
                return;
            }
            else if (arg.Contains("--csharp_out="))
            {
                // A value containing '=' splits into more than two parts and is rejected, as is an
                // empty one.
                var param = arg.Split('=');
                if (param.Length != 2 || param[1].Length == 0)
                {
                    ExceptionUtils.Throw("--csharp_out param is empty,use --csharp_out=dir");
                    return;
                }
                var outdir = param[1];
                if (!Directory.Exists(outdir))
                {
                    ExceptionUtils.Throw("outdir {0} not exist!", Path.GetFullPath(outdir));
                    return;
                }
                CSharpOutDir = outdir;
            }
            else if (arg.Contains("--namespace="))
            {
                var param = arg.Split('=');
                // Only a value containing another '=' is rejected; an empty value passes and is
                // defaulted later in Parse.
                if (param.Length != 2)
                {
                    ExceptionUtils.Throw("--namespace param is empty,use --namespace=NAMESPACE" );
                    return;
                }
                NameSpace = param[1];
            }else if (arg.Contains("--genclasscfg="))
            {
                var param = arg.Split('=');
                if (param.Length != 2)
                {
                    ExceptionUtils.Throw("--genclasscfg param is empty,use --genclasscfg=FileName");
                    return;
                }
                var filename = param[1];
                // The config file must exist, but its contents are not read here.
                if (!File.Exists(filename))
                {
                    ExceptionUtils.Throw("genclasscfg file {0} not exist!", filename);
                    return;
                }
                GenClassConfig = filename;
            }else if (arg.Contains("-cna"))
            {
                // The flag is static, so it is shared by all instances, and nothing here resets it
                // to false.
                ClassNeedAttribute = true;
            }
        }
    }
}
