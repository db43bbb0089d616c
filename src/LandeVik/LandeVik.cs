/*
 * CommonConfig loads a JSON text resource holding three version numbers into the static Config. It
 * raises one number at a time by rewriting that file, and BumpVersion uses reflection to call
 * static methods marked with BumpableVersionAttribute. DataCheck compares bytes or a file's
 * contents against an expected MD5 or block-SHA-1 string, either directly or on a new thread whose
 * CheckRequest the caller polls. The two calculator classes produce the strings being compared.
 */
namespace LandeVik
{
    using UnityEngine;
    using System;
    using System.IO;
    using System.Linq;
    using System.Collections.Generic;
    using System.Reflection;

    using DraveRix.MiniJSON;

    public class CommonConfig
    {
        public uint MajorVersion { get; private set; }
        public uint MinorVersion { get; private set; }
        public uint ExtrasVersion { get; private set; }

        private const string Major_Version_Key = "majorVersion";
        private const string Minor_Version_Key = "minorVersion";
        private const string Extras_Version_Key = "extrasVersion";
        private const string Unity_Engine_Assembly_Name = "Assembly-CSharp";
        private const string Unity_Editor_Assembly_Name = "Assembly-CSharp-Editor";

        private const string Version_Display_Format = "ConfigVersion:{0}.{1}.{2}";
        private const string Version_String_Format = "Ver{0}_{1}_{2}";

        public string Version
        {
            // Versions 1, 2 and 3 give "Ver1_2_3".
            get { return string.Format(Version_String_Format, MajorVersion, MinorVersion, ExtrasVersion); }
        }

        private static readonly string Config_Path = "CommonConfig";
        /// <summary>
        /// Writes go to CommonConfig.txt under Assets/LandeVik/Resources (Application.dataPath in
        /// the editor); Resources.Load reads it by the extension-less name in Config_Path.
        /// </summary>
        private static readonly string Config_Absolute_Path = Path.Combine(Path.Combine(Application.dataPath, "LandeVik"), Path.Combine("Resources", "CommonConfig.txt"));
  
        #region static methods

        /// <summary>
        /// Null until ReadConfig runs, and set back to null after every successful bump, so readers
        /// must call ReadConfig again.
        /// </summary>
        public static CommonConfig Config { get; private set;}

        public static void ReadConfig()
        {
            Config = Parse(GetConfigDict());
        }

        private static Dictionary<string, object> GetConfigDict()
        {
            // Resources.Load returns null for a missing asset, and then reading text throws. The
            // asset is unloaded once its text has been parsed.
            TextAsset config = Resources.Load(Config_Path) as TextAsset;
            var result = Json.Deserialize(config.text) as Dictionary<string, object>;
            Resources.UnloadAsset(config);
            return result;
        }

        /// <summary>
        /// Values go through ToString, so JSON numbers and digit strings both parse. A missing key
        /// throws from the indexer, and a negative or non-numeric value throws from uint.Parse.
        /// </summary>
        private static CommonConfig Parse(Dictionary<string, object> dict)
        {
            return new CommonConfig()
            {
                MajorVersion = uint.Parse(dict[Major_Version_Key].ToString()), 
                MinorVersion = uint.Parse(dict[Minor_Version_Key].ToString()), 
                ExtrasVersion = uint.Parse(dict[Extras_Version_Key].ToString())
            };
        }

        private static void SetConfigFile(Dictionary<string, object> dict)
        {
            // The file is written only when all three keys are present; otherwise the call does
            // nothing.
            if (dict.ContainsKey(Major_Version_Key) && dict.ContainsKey(Minor_Version_Key) && dict.ContainsKey(Extras_Version_Key))
            {
                File.WriteAllText(Config_Absolute_Path, Json.Serialize(dict));
            }
        }

        /// <summary>
        /// Writes the new value when it is greater than or equal to the current one, or whenever
        /// forceUpgrade is set. With current 3: version 2 returns false unless forced, and version
        /// 3 rewrites "3" and returns true. The value is stored as a string, which Parse still
        /// accepts.
        /// </summary>
        public static bool BumpMajorVersion(uint version, bool forceUpgrade = false)
        {
            ReadConfig();
            if (Config.MajorVersion <= version || forceUpgrade)
            {
                Dictionary<string, object> dict = GetConfigDict();
                dict[Major_Version_Key] = version.ToString();
                SetConfigFile(dict);
                Config = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same rule as BumpMajorVersion, applied to the minor number.
        /// </summary>
        public static bool BumpMinorVersion(uint version, bool forceUpgrade = false)
        {
            ReadConfig();
            if (Config.MinorVersion <= version || forceUpgrade)
            {
                Dictionary<string, object> dict = GetConfigDict();
                dict[Minor_Version_Key] = version.ToString();
                SetConfigFile(dict);
                Config = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same rule as BumpMajorVersion, applied to the extras number.
        /// </summary>
        public static bool BumpExtrasVersion(uint version, bool forceUpgrade = false)
        {
            ReadConfig();
            if (Config.ExtrasVersion <= version || forceUpgrade)
            {
                Dictionary<string, object> dict = GetConfigDict();
                dict[Extras_Version_Key] = version.ToString();
                SetConfigFile(dict);
                Config = null;
                return true;
            }
            return false;
        }

        public static void BumpVersion()
        {
            // Finds marked classes, then their marked methods, then invokes the static ones.
            ExecuteVersionBump(GetBumpMethods(GetBumpableTypes()));
        }

        /// <summary>
        /// Assembly.Load throws when no assembly of that name can be loaded, so this needs both the
        /// game and editor assemblies present. Only classes that carry the attribute themselves are
        /// taken, since inherit is false.
        /// </summary>
        private static List<Type> GetBumpableTypes()
        {
            List<Type> bumpableTypes = new List<Type>();
            Assembly devAssembly = Assembly.Load(Unity_Engine_Assembly_Name);
            foreach (var type in devAssembly.GetTypes())
            {
                if (type.IsClass && type.IsDefined(typeof(BumpableVersionAttribute), false))
                {
                    bumpableTypes.Add(type);
                }
            }

            Assembly editorAssembly = Assembly.Load(Unity_Editor_Assembly_Name);
            foreach (var type in editorAssembly.GetTypes())
            {
                if (type.IsClass && type.IsDefined(typeof(BumpableVersionAttribute), false))
                {
                    bumpableTypes.Add(type);
                }
            }

            return bumpableTypes;
        }

        private static List<MethodInfo> GetBumpMethods(List<Type> types)
        {
            List<MethodInfo> method = new List<MethodInfo>();
            foreach (var type in types)
            {
                // GetMethods returns public instance and static methods, including inherited ones.
                // Each one is kept only if the attribute sits on it directly.
                foreach (var info in type.GetMethods())
                {
                    if (info.IsDefined(typeof(BumpableVersionAttribute), false))
                    {
                        method.Add(info);
                    }
                }
            }

            return method;
        }

        private static void ExecuteVersionBump(List<MethodInfo> methods)
        {         
            foreach (var method in methods)
            {
                // Instance methods are skipped. Static methods are called with no arguments, so a
                // marked static method that has parameters makes Invoke throw.
                if (method.IsStatic)
                {
                    method.Invoke(null, null);
                }
            }
        }
        #endregion
    }

    public class DataCheck
    {
        public enum CheckType
        {
            MD5,
            QiniuHash
        }

        public enum CheckResult
        {
            Same,
            Different,
            Unknown,
        }

        /// <summary>
        /// The worker thread calls Done and the caller polls IsDone. Result is written before the
        /// volatile flag, so a caller that sees IsDone true also sees the result.
        /// </summary>
        public class CheckRequest
        {
            private volatile bool m_IsDone;
            public bool IsDone { get { return m_IsDone; } }
            public CheckResult Result { get; private set; }

            public void Done(CheckResult result)
            {
                Result = result;
                m_IsDone = true;
            }
        }

        private class CheckState
        {
            public byte[] Data { get; private set; }
            public string DataPath { get; private set; }
            public string CheckStr { get; private set; }
            public CheckType Type { get; private set; }
            public CheckRequest Request { get; private set; }

            /// <summary>
            /// Exactly one of Data and DataPath is set, which decides which branch CheckRunner
            /// takes.
            /// </summary>
            public static CheckState Create(byte[] data, string checkStr, CheckType type)
            {
                return new CheckState
                {
                    Request = new CheckRequest(),
                    Data = data,
                    DataPath = null,
                    CheckStr = checkStr,
                    Type = type,
                };
            }

            public static CheckState Create(string path, string checkStr, CheckType type)
            {
                return new CheckState
                {
                    Request = new CheckRequest(),
                    Data = null,
                    DataPath = path,
                    CheckStr = checkStr,
                    Type = type,
                };
            }
        }

        /// <summary>
        /// The comparison is an exact, case-sensitive string match. An unrecognised type value
        /// gives Unknown.
        /// </summary>
        public static CheckResult Check(byte [] data, string checkStr, CheckType type)
        {
            switch (type)
            {
                case CheckType.MD5:
                    return (checkStr == MD5SumCalculator.GetResult(data)) ? CheckResult.Same : CheckResult.Different;
                case CheckType.QiniuHash:
                    return (checkStr == QiniuHashCalculator.GetResult(data)) ? CheckResult.Same : CheckResult.Different;
            }
            return CheckResult.Unknown;
        }

        /// <summary>
        /// Starts a new thread for every call and returns its request at once; the caller polls
        /// IsDone.
        /// </summary>
        public static CheckRequest CheckAsync(byte[] data, string checkStr, CheckType type)
        {
            CheckState state = CheckState.Create(data, checkStr, type);
            System.Threading.Thread thread = new System.Threading.Thread(CheckRunner);
            thread.Start(state);
            return state.Request;
        }

        /// <summary>
        /// Same as the byte overload, but the file is read on the worker thread.
        /// </summary>
        public static CheckRequest CheckAsync(string path, string checkStr, CheckType type)
        {
            CheckState state = CheckState.Create(path, checkStr, type);
            System.Threading.Thread thread = new System.Threading.Thread(CheckRunner);
            thread.Start(state);
            return state.Request;
        }

        private static void CheckRunner(object arg)
        {
            CheckState state = arg as CheckState;
            CheckResult result = CheckResult.Unknown;

            // The result stays Unknown unless one of the two branches below completes a check.
            if (state.Data != null)
            {
                result = Check(state.Data, state.CheckStr, state.Type);
            }

            if (state.DataPath != null)
            {
                try
                {
                    byte[] data = File.ReadAllBytes(state.DataPath);
                    result = Check(data, state.CheckStr, state.Type);
                }
                catch (Exception)
                {
                    // A file that can't be read is answered as Unknown.
                }
            }

            state.Request.Done(result);
        }
    }

    public class MD5SumCalculator
    {
        /// <summary>
        /// Writes each MD5 byte as two lowercase hex digits, so 0x0a becomes "0a" and 16 bytes give
        /// 32 characters. Expected strings in uppercase therefore compare as Different.
        /// </summary>
        public static string GetResult(byte[] bytes)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider md5Serv = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] result = md5Serv.ComputeHash(bytes);
            string md5Str = string.Empty;
            for (int i = 0; i < result.Length; i++)
            {
                md5Str += Convert.ToString(result[i], 16).PadLeft(2, '0');
            }
            return md5Str.PadLeft(32, '0'); 
        }
    }

    public class QiniuHashCalculator
    {
        /// <summary>
        /// Splits the input into 4 MiB blocks and takes the SHA-1 of each, concatenating the
        /// 20-byte digests. Input of one block or less keeps that single digest after prefix byte
        /// 0x16. Longer input hashes the concatenated digests again under prefix 0x96. For 10 MiB,
        /// blocks of 4, 4 and 2 MiB give 60 bytes, hashed to 20, plus the prefix, for 21 bytes and
        /// 28 base64 characters. Empty input yields only the prefix byte.
        /// </summary>
        public static string GetResult(byte[] bytes)
        {
            System.Security.Cryptography.SHA1CryptoServiceProvider hashServ = new System.Security.Cryptography.SHA1CryptoServiceProvider();
            int block_bits = 22;
            int block_size = (1 << block_bits);  // 4M
            byte[] hashs = new byte[0];
            for (int i = 0; i < bytes.Length; i += block_size)
            {
                // Using >= means a final block of exactly block_size also takes this branch.
                // Either branch hashes the same bytes.
                if (i + block_size >= bytes.Length)
                {
                    byte[] data = new byte[bytes.Length - i];
                    System.Buffer.BlockCopy(bytes, i, data, 0, bytes.Length - i);
                    hashs = hashs.Concat(hashServ.ComputeHash(data)).ToArray();
                }
                else
                {
                    byte[] data = new byte[block_size];
                    System.Buffer.BlockCopy(bytes, i, data, 0, block_size);
                    hashs = hashs.Concat(hashServ.ComputeHash(data)).ToArray();
                }
            }

            byte[] final_hash = new byte[1];
            if (bytes.Length <= block_size)
            {
                final_hash = final_hash.Concat(hashs).ToArray();
                final_hash[0] = 0x16;
            }
            else
            {
                final_hash = final_hash.Concat(hashServ.ComputeHash(hashs)).ToArray();
                final_hash[0] = 0x96;
            }

            // Standard base64 with '/' changed to '_' and '+' changed to '-'; the padding is kept.
            string hashStr = Convert.ToBase64String(final_hash).Replace('/', '_').Replace('+', '-');
            return hashStr;
        }
    }

} // namespace LandeVik
