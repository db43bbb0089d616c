/*
 * Asset bundle node. After the base node fields are read, it parses its resource group, picks the
 * entry for the current platform key and reads that entry's first config item into an SPPABConfig.
 * A missing resource group object and a missing platform entry both surface as
 * BundleInvalidException.
 */
using System;
using System.Collections.Generic;
using DraveRix.MiniJSON;
using UnityEngine;

namespace DraveRix {
    //AssetBundle节点
    public class SPPAssetBundle_Ver0_0_1 : SPPNode_Ver0_0_1
    {
        //资源组
        public ResourceGroup_Ver0_0_1 ResGroup = new ResourceGroup_Ver0_0_1();
        //AssetBundle配置信息
        public SPPABConfig ABConfig;

        public SPPAssetBundle_Ver0_0_1()
        {

        }

        protected override void ParseWithType(Dictionary<string, object> dict)
        {
            try
            {
                // SPPNode.Parse calls this after the common fields are set and before any subnodes
                // are parsed.
                ResGroup.Parse(dict["resourceGroup"] as Dictionary<string, object>);
            }
            catch (ResourceInvalidException e)
            {
                // The underlying error is logged only when debug errors are enabled; the caller
                // receives only the bundle exception.
                if (Config.EnableDebugError()){
                    Debug.LogError(e.ToString());
                }
                throw new BundleInvalidException();
            }
            catch (Exception)
            {
                // Any other exception, such as a missing "resourceGroup" key, is rethrown
                // unchanged with its stack trace.
                throw;
            }
            ResourceInfo_Ver0_0_1 info = ResGroup.GetResourceInfo(Utils.GetAssetBundlePlatformKey());
            if (info == null)
            {
                throw new BundleInvalidException();
            }
            if (info.Config != null)
            {
                ABConfig = new SPPABConfig();
                // Only the first config element is used. When the entry has no config, ABConfig
                // stays null.
                ABConfig.Parse((info.Config as List<object>)[0] as Dictionary<string, object>);
            }
        }

        public override Dictionary<string, object> ToDict()
        {
            Dictionary<string, object> dict = base.ToDict();
            // ABConfig is not written; it is rebuilt from the platform entry's config on the next
            // parse.
            dict.Add("resourceGroup", ResGroup.ToDict());
            return dict;
        }
    }
}
