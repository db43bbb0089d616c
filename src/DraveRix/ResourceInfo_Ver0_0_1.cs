/*
 * Describes one resource: its type, name and timestamp, optional config and text, and the list of
 * remote files that make it up. Parse reads these from a MiniJSON dictionary and builds one
 * RemoteFileInfo for each file entry. ToDict writes the same keys back, leaving out config and
 * text when they are null. Config is kept as the raw deserialized value for callers to read.
 */
using System;
using System.Collections.Generic;
using DraveRix.MiniJSON;

namespace DraveRix {
    public class ResourceInfo_Ver0_0_1
    {
        //资源类型
        public ResourceType Type;
        public string ID;
        //资源名称
        public string Name;
        //时间戳（毫秒）
        public string TimeStamp;
        //文本信息，类型为Text时才存在
        public string Text;

        //额外配置信息
        public object Config;
        //文件列表
        public List<RemoteFileInfo_Ver0_0_1> Files = new List<RemoteFileInfo_Ver0_0_1>();
    

        public ResourceInfo_Ver0_0_1()
        {

        }

        /// <summary>
        /// Sums the byte sizes of all files; for example, files of 1000 and 2500 bytes give 3500,
        /// and an empty list gives 0.
        /// </summary>
        public float GetTotalSize()
        {
            float t = 0;
            foreach (RemoteFileInfo_Ver0_0_1 info in Files)
            {
                t += info.Size;
            }
            return t; 
        }

        public void Parse(Dictionary<string, object> dict)
        {
            Type = ResourceTypeHelper.StringToType(dict["type"] as string);
            ID = dict["id"] as string;
            // As in the resource group, a missing name becomes the enum name joined to the ID.
            Name = dict.ContainsKey("name") ? dict["name"] as string : Type.ToString() + ID;
            TimeStamp = dict["timestamp"] as string;
            if (dict.ContainsKey("config"))
            {
                // Stored unconverted; the asset bundle node reads it as a list whose first element
                // is a dictionary.
                this.Config = dict["config"];
            }
            if (dict.ContainsKey("files"))
            {
                // Each entry is a file dictionary. Files are appended to the existing list, so a
                // second Parse on the same instance keeps the earlier files.
                List<object> s = dict["files"] as List<object>;
                foreach (object filesDict in s)
                {
                    RemoteFileInfo_Ver0_0_1 info = new RemoteFileInfo_Ver0_0_1();
                    info.Parse(filesDict as Dictionary<string, object>);
                    Files.Add(info);
                }
            }

            if (dict.ContainsKey("text"))
            {
                // ToString turns any JSON value into text, so a numeric "text" value becomes its
                // string form.
                Text = dict["text"].ToString();
            }
        }

        public void Parse(string json)
        {
            Dictionary<string, object> dict = Json.Deserialize(json) as Dictionary<string,object>;
            Parse(dict);
        }

        public Dictionary<string, object> ToDict()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("type", ResourceTypeHelper.TypeToString(Type, true));
            dict.Add("id", this.ID);
            dict.Add("name", this.Name);
            dict.Add("timestamp", this.TimeStamp);
            if (this.Files != null)
            {
                // Files starts as an empty list, so "files" is written even when there are none,
                // as an empty array.
                List<object> files = new List<object>();
                foreach (RemoteFileInfo_Ver0_0_1 info in Files)
                {
                    files.Add(info.ToDict());
                }
                dict.Add("files", files);
            }
            if (this.Config != null)
            {
                dict.Add("config", Config);
            }
            if (this.Text != null)
            {
                dict.Add("text", Text);
            }
            return dict;
        }

        public string ToJson()
        {
            return Json.Serialize(ToDict());
        }
    }
}
