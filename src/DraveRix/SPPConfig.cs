/*
 * Root of a parsed config: it reads the version string, refuses any major version above the
 * compatible one, and otherwise parses the project with the 0.0.1 classes. ToDict mirrors this by
 * writing the version and including the project only when the major version is compatible.
 */
using System;
using System.Collections.Generic;

namespace DraveRix {

    public class SPPConfig
    {

        /// <summary>
        /// Configs whose major version is at most this value are read with the 0.0.1 project
        /// classes.
        /// </summary>
        private static uint Compatible_Major_Version = 1;

        public string Version;
        public SPPProject_Ver0_0_1 Project_Ver0_0_1;

        public static SPPConfig Parse(string json)
        {
            return Parse(MiniJSON.Json.Deserialize(json) as Dictionary<string, object>);
        }

        public static SPPConfig Parse(Dictionary<string, object> dict)
        {
            SPPConfig config = new SPPConfig();
            config.Version = dict["version"] as string;
            // The first extracted component is compared as the major version; with the limit of 1,
            // a first component of 2 throws, while 0 or 1 parse.
            List<uint> versions = Utils.ExtractVersion(config.Version, 3);
            if (versions[0] > Compatible_Major_Version) {
                throw new Exception(string.Format("Incompatible sppc version {0}", config.Version));
            } else {
                config.Parse0_0_1(dict);
            }

            return config;
        }

        private void Parse0_0_1(Dictionary<string, object> dict)
        {
            // A missing "project" key throws KeyNotFoundException.
            Project_Ver0_0_1 = SPPProject_Ver0_0_1.Parse(dict["project"] as Dictionary<string, object>);
        }

        public string ToJson()
        {
            return MiniJSON.Json.Serialize(this.ToDict());
        }

        public Dictionary<string, object> ToDict()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("version", this.Version);
            List<uint> versions = Utils.ExtractVersion(Version, 3);
            // For a config that Parse produced, this test matches the one in Parse, so the project
            // is written.
            if (versions[0] <= Compatible_Major_Version) {
                dict.Add("project", Project_Ver0_0_1.ToDict());
            }

            return dict;
        }
    }
}
