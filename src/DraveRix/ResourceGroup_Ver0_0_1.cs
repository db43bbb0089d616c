/*
 * Holds a named group of resources keyed by string, such as the platform key an asset bundle node
 * looks up. Parse reads the group's scalar fields and then parses each entry of the "resources"
 * object into a ResourceInfo stored under that entry's key. ToDict writes the same shape back,
 * nesting each resource's dictionary under its key. A lookup of an absent key returns null instead
 * of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DraveRix.MiniJSON;

namespace DraveRix {
    public class ResourceGroup_Ver0_0_1
    {
        //资源类型
        public ResourceType Type;
        public string ID;
        //资源组名称
        public string Name;
        //时间戳（毫秒）
        public string TimeStamp;

        /// <summary>
        /// Parse adds to this dictionary without clearing it, so parsing twice into one instance
        /// throws ArgumentException at the first repeated key.
        /// </summary>
        private Dictionary<string, ResourceInfo_Ver0_0_1> resources = new Dictionary<string, ResourceInfo_Ver0_0_1>();

        public ResourceInfo_Ver0_0_1 GetResourceInfo(string key)
        {
            if (resources.ContainsKey(key))
            {
                return resources[key];
            }

            return null;
        }

        public ICollection GetAllResourceKeys()
        {
            // Returns the dictionary's live key view, so it reflects later additions and must not
            // be held while Parse adds entries.
            return resources.Keys;
        }

        public void Parse(Dictionary<string, object> dict)
        {
            Type = ResourceTypeHelper.StringToType(dict["type"] as string);
            ID = dict["id"] as string;
            // Without a "name" key the name is the enum name joined to the ID; for example type
            // Video with id "12" gives "Video12".
            Name = dict.ContainsKey("name") ? dict["name"] as string : Type.ToString() + ID;
            TimeStamp = dict["timestamp"] as string;
            Dictionary<string, object> s = dict["resources"] as Dictionary<string, object>;
            // The cast yields null when "resources" is present but not a JSON object; a missing
            // key throws KeyNotFoundException at the line above instead.
            if (s == null)
            {
                // The asset bundle node catches this exception and rethrows it as
                // BundleInvalidException.
                throw new ResourceInvalidException();
            }
            foreach (string key in s.Keys)
            {
                ResourceInfo_Ver0_0_1 info = new ResourceInfo_Ver0_0_1();
                info.Parse(s[key] as Dictionary<string, object>);
                resources.Add(key, info);
            }

        }

        public void Parse(string json)
        {
            Dictionary<string, object> arg = Json.Deserialize(json) as Dictionary<string,object>;
            Parse(arg);
        }

        public Dictionary<string, object> ToDict()
        {
            Dictionary<string,object> dict = new Dictionary<string, object>();
            dict.Add("type", ResourceTypeHelper.TypeToString(Type, true));
            dict.Add("id", this.ID);
            dict.Add("name", this.Name);
            dict.Add("timestamp", this.TimeStamp);
            Dictionary<string, object> containerDict = new Dictionary<string, object>();
            if (this.resources != null)
            {
                foreach (string key in this.resources.Keys)
                {
                    containerDict.Add(key, resources[key].ToDict());
                }
            }
            // Always written, as an empty object when the group holds no resources, so the output
            // parses back without reaching the exception above.
            dict.Add("resources", containerDict);
            return dict;
        }

        public string ToJson()
        {
            return Json.Serialize(ToDict());
        }

    }
}
