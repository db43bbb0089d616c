/*
 * Model node whose only data beyond the base node fields is a resource group, parsed after those
 * fields and added to the base dictionary when written.
 */
using System.Collections.Generic;
using DraveRix.MiniJSON;
using UnityEngine;

namespace DraveRix {
    public class SPPModel_Ver0_0_1 : SPPNode_Ver0_0_1
    {
        public ResourceGroup_Ver0_0_1 ResGroup = new ResourceGroup_Ver0_0_1();

        public SPPModel_Ver0_0_1()
        {

        }

        protected override void ParseWithType(Dictionary<string, object> dict)
        {
            // "resourceGroup" is required; a missing key throws KeyNotFoundException.
            ResGroup.Parse(dict["resourceGroup"] as Dictionary<string, object>);
        }

        public override Dictionary<string, object> ToDict()
        {
            Dictionary<string, object> dict = base.ToDict();
            dict.Add("resourceGroup", ResGroup.ToDict());
            return dict;
        }
    }
}
