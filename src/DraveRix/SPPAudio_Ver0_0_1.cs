/*
 * Audio node that reads autoplay and loop flags plus a resource group on top of the base node
 * fields, and writes them back in the same form.
 */
using System.Collections.Generic;
using DraveRix.MiniJSON;
using UnityEngine;

namespace DraveRix {
    public class SPPAudio_Ver0_0_1 : SPPNode_Ver0_0_1
    {
        //是否自动播放
        public bool IsAutoPlay;
        //是否循环播放
        public bool IsLoop;
        //资源组
        public ResourceGroup_Ver0_0_1 ResGroup = new ResourceGroup_Ver0_0_1();

        public SPPAudio_Ver0_0_1()
        {

        }

        protected override void ParseWithType(Dictionary<string, object> dict)
        {
            // The flags are the strings "1" or "0"; any other value, including a JSON number 1
            // (which casts to null), reads as false.
            IsAutoPlay = dict["autoPlay"] as string == "1";
            // Only "1" turns looping on, so a count such as "3" reads as false and is written back
            // as "0".
            IsLoop = dict["loopCount"] as string == "1";
            ResGroup.Parse(dict["resourceGroup"] as Dictionary<string, object>);
        }

        public override Dictionary<string, object> ToDict()
        {
            Dictionary<string, object> dict = base.ToDict();
            dict.Add("autoPlay", IsAutoPlay ? "1" : "0");
            dict.Add("loopCount", IsLoop ? "1" : "0");
            dict.Add("resourceGroup", ResGroup.ToDict());
            return dict;
        }
    }
}
