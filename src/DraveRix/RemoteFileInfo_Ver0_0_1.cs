/*
 * Describes one downloadable file of a resource and converts it to and from the string-keyed
 * dictionaries that MiniJSON reads and writes. Parse fills every field from a dictionary and then
 * builds an SPNativeFileManager from the ID and the JSON re-serialized from those fields, so that
 * step depends on all fields being set first. Numbers travel as strings: the size is written with
 * ToString and read back with int.Parse.
 */
using System;
using System.Collections.Generic;
using DraveRix.MiniJSON;

namespace DraveRix {
    public class RemoteFileInfo_Ver0_0_1
    {
        //资源类型
        public ResourceType Type;
        public string ID;
        //文件名
        public string FileName;
        //文件大小（单位：字节）
        public int Size;
        //文件MD5
        public string MD5;
        //文件哈希
        public string Hash;
        //文件下载地址
        public string URL;
        //文件时间戳（毫秒）
        public string TimeStamp;
        //文件唯一标识
        public string Uuid;

        /// <summary>
        /// Set only by Parse and never written by ToDict, so it is rebuilt on every parse rather
        /// than stored in the JSON.
        /// </summary>
        public SPNativeFileManager NativeFile;

        public RemoteFileInfo_Ver0_0_1()
        {

        }
        public Dictionary<string, object> ToDict()
        {


            Dictionary<string, object> dict = new Dictionary<string, object>();
            // Written with the origin spelling, which StringToType maps back to the same type when
            // Parse reads it.
            dict.Add("type", ResourceTypeHelper.TypeToString(Type, true));
            dict.Add("id", this.ID);
            dict.Add("fileName", this.FileName);
            dict.Add("size", Size.ToString());
            dict.Add("md5", this.MD5);
            dict.Add("hash", this.Hash);
            dict.Add("url", this.URL);
            dict.Add("timestamp", this.TimeStamp);
            dict.Add("uuid", Uuid);

            return dict;
        }
        public string ToJson()
        {
            Dictionary<string, object> dict = ToDict();

            return Json.Serialize(dict);
          
        }

        public void Parse(Dictionary<string, object> dict)
        {
            Type = ResourceTypeHelper.StringToType(dict["type"] as string);
            Uuid = dict["uuid"] as string;
            ID = dict["id"] as string;
            FileName = dict["fileName"] as string;
            // The size must be a JSON string such as "2048"; a numeric value casts to null, and
            // int.Parse then throws, as it does for non-digits.
            Size = int.Parse( dict["size"] as string);
            // md5 and hash may be absent and then become empty strings; every other key here is
            // required, and a missing one throws KeyNotFoundException.
            MD5 = dict.ContainsKey("md5") ? dict["md5"] as string : string.Empty;
            Hash = dict.ContainsKey("hash") ? dict["hash"] as string : string.Empty;
            URL = dict["url"] as string;
            TimeStamp = dict["timestamp"] as string;
            // Must stay last, because ToJson reads the fields assigned above; moving it up would
            // pass the JSON of a half-filled object.
            NativeFile = new SPNativeFileManager(ID, ToJson());
        }
        public void Parse(string json)
        {
            Dictionary<string, object> nodeDict = Json.Deserialize(json) as Dictionary<string,object>;
            Parse(nodeDict);
        }
    }
}
