/*
 * Describes a video node together with its full-screen settings, chroma-key transparency settings
 * and a group of candidate video files. Parsing reads the dictionary form and then validates it:
 * it throws VideoInvalidException when the resource group is invalid or no playable video can be
 * chosen. ToDict writes the fields back as strings, writing width and height only when both were
 * set.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace DraveRix
{
    public class SPPFullScreenInfo
    {
        public int Enable;
        public int Delay;

        /// <summary>
        /// delay is read only when enable is above zero. Otherwise Delay keeps its earlier value, 0
        /// on a new instance, although ToDict always writes it.
        /// </summary>
        public void Parse(Dictionary<string, object> dict)
        {
            Enable = int.Parse(dict["enable"] as string);

            if (Enable > 0)
            {
                Delay = int.Parse(dict["delay"] as string);
            }
        }

        public void Parse(string json)
        {
            var dict = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
            Parse(dict);
        }

        public Dictionary<string, object> ToDict()
        {
            var dict = new Dictionary<string, object>();
            dict.Add("enable", Enable.ToString());
            dict.Add("delay", Delay.ToString());
            return dict;
        }

        public string ToJson()
        {
            var dict = ToDict();
            return MiniJSON.Json.Serialize(dict);
        }
    }

    public class SPPTransparentInfo
    {
        public int Type;
        public int ChromaR;
        public int ChromaG;
        public int ChromaB;
        public float Thresh1;
        public float Thresh2;

        public void Parse(Dictionary<string, object> dict)
        {
            Type = int.Parse(dict["type"] as string);

            // Only type 2 carries chroma and threshold values. Other types leave them at their
            // defaults.
            if(Type == 2)
            {
                ChromaR = int.Parse(dict["chromaR"] as string);
                ChromaG = int.Parse(dict["chromaG"] as string);
                ChromaB = int.Parse(dict["chromaB"] as string);
                Thresh1 = float.Parse(dict["thresh1"] as string, CultureInfo.InvariantCulture);
                Thresh2 = float.Parse(dict["thresh2"] as string, CultureInfo.InvariantCulture);
            }
        }

        public void Parse(string json)
        {
            var dict = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
            Parse(dict);
        }

        public Dictionary<string, object> ToDict()
        {
            var dict = new Dictionary<string, object>();
            dict.Add("type", Type.ToString());
            dict.Add("chromaR", ChromaR.ToString());
            dict.Add("chromaG", ChromaG.ToString());
            dict.Add("chromaB", ChromaB.ToString());
            dict.Add("thresh1", Thresh1.ToString(CultureInfo.InvariantCulture));
            dict.Add("thresh2", Thresh2.ToString(CultureInfo.InvariantCulture));
            return dict;
        }

        public string ToJson()
        {
            var dict = ToDict();
            return MiniJSON.Json.Serialize(dict);
        }
    }

    public class SPPVideo_Ver0_0_1 : SPPNode_Ver0_0_1
    {
        public string ID;
        public bool AutoPlay;
        public int AutoScale;
        public bool Loop = false;

        /// <summary>
        /// -1 means "not given". Parse overwrites both only when both keys exist, and ToDict omits
        /// both unless both are at least 0.
        /// </summary>
        public float Width = -1;
        public float Height = -1;
        public SPPFullScreenInfo FullScreenInfo = new SPPFullScreenInfo();
        public SPPTransparentInfo TransparentInfo = new SPPTransparentInfo();
        public ResourceGroup_Ver0_0_1 ResGroup = new ResourceGroup_Ver0_0_1();

        /// <summary>
        /// Tries the entry named by OptimalVideoResPicker first. If the group has none under that
        /// key, it falls back to the first usable video.
        /// </summary>
        public ResourceInfo_Ver0_0_1 GetOptimalVideoResInfo()
        {
            string key = OptimalVideoResPicker.LowOrHigh();
            var info = ResGroup.GetResourceInfo(key);
            if (info == null)
            {
                info = JustPickAVideo();
            }
            return info;
        }

        /// <summary>
        /// Returns the first entry whose Type is Video, in GetAllResourceKeys order, skipping
        /// "origin". Returns null if none qualifies.
        /// </summary>
        private ResourceInfo_Ver0_0_1 JustPickAVideo()
        {
            foreach(string key in ResGroup.GetAllResourceKeys())
            {
                if (key == "origin") continue;

                var info = ResGroup.GetResourceInfo(key);
                if (info.Type == ResourceType.Video)
                {
                    return info;
                }
            }
            return null;
        }

        protected override void ParseWithType(Dictionary<string, object> dict)
        {
            if (dict.ContainsKey("id"))
                ID = dict["id"] as string;

            AutoScale = (int)(float.Parse(dict["autoScale"] as string, CultureInfo.InvariantCulture));
            AutoPlay = (dict["autoPlay"] as string) == "1";
            // Only the exact string "1" turns looping on, so a loopCount of "3" gives false.
            Loop = (dict["loopCount"] as string) == "1";

            if (dict.ContainsKey("width") && dict.ContainsKey("height"))
            {
                Width = float.Parse(dict["width"] as string, CultureInfo.InvariantCulture);
                Height = float.Parse(dict["height"] as string, CultureInfo.InvariantCulture);
            }

            // Both sub-objects are required. A missing key throws KeyNotFoundException before the
            // resource group is read.
            FullScreenInfo.Parse(dict["fullScreenInfo"] as Dictionary<string, object>);
            TransparentInfo.Parse(dict["transparentInfo"] as Dictionary<string, object>);

            // A ResourceInvalidException is logged only when debug errors are enabled, then
            // replaced with VideoInvalidException. Any other exception propagates unchanged.
            try
            {
                ResGroup.Parse(dict["resourceGroup"] as Dictionary<string, object>);
            }
            catch(ResourceInvalidException e)
            {
				if (Config.EnableDebugError())
				{
					Debug.LogError(e.ToString());
				}
                throw new VideoInvalidException();
            }
            catch
            {
                throw;
            }
            // Rejects a group that parsed but holds no selectable video.
            if (GetOptimalVideoResInfo() == null)
            {
                throw new VideoInvalidException();
            }
        }

        public override Dictionary<string, object> ToDict()
        {
            Dictionary<string, object> retDict = base.ToDict();
            retDict.Add("id", ID);
            retDict.Add("autoPlay", (AutoPlay ? "1" : "0"));
            retDict.Add("autoScale", AutoScale.ToString());
            retDict.Add("loopCount", (Loop ? "1" : "0"));
            if(Width >=0 && Height >=0)
            {
                retDict.Add("width", Width.ToString(CultureInfo.InvariantCulture));
                retDict.Add("height", Height.ToString(CultureInfo.InvariantCulture));
            }
            retDict.Add("fullScreenInfo", FullScreenInfo.ToDict());
            retDict.Add("transparentInfo", TransparentInfo.ToDict());
            retDict.Add("resourceGroup", ResGroup.ToDict());
            return retDict;
        }
    }
}
