using System;
using System.Collections;
using System.Collections.Generic;
using DraveRix.MiniJSON;

namespace DraveRix
{
    /// <summary>
    /// AR device data set config.
    /// </summary>
    public class ARDeviceDataSetConfig
    {
        public string ID;
        public string IeID;
        public string Title;
        public string IeTimestamp;
        public bool WatermarkDisable;
        public ResourceGroup_Ver0_0_1 DataSetGroup;
        public string DataSetJson;
        /// <summary>
        /// Marker names must be unique: AddTargetConfig throws on a duplicate key.
        /// </summary>
        private Dictionary<string, SPPConfig> ARTargetConfigs = new Dictionary<string, SPPConfig>();

        /// <summary>
        /// Gets the data set info. It's used for download.
        /// </summary>
        /// <returns>The data set info.</returns>
        public ResourceGroup_Ver0_0_1 GetDataSetInfo()
        {
            return DataSetGroup;
        }

        /// <summary>
        /// Gets the target count.
        /// </summary>
        /// <returns>The target count.</returns>
        public int GetTargetCount()
        {
            return ARTargetConfigs.Count;
        }

        /// <summary>
        /// Gets the mame of all targets.
        /// </summary>
        /// <returns>The mame of all targets.</returns>
        public ICollection GetAllTargetNames()
        {
            return ARTargetConfigs.Keys;
        }

        /// <summary>
        /// Adds the target config.
        /// </summary>
        /// <param name="markerName">Marker name.</param>
        /// <param name="config">Config.</param>
        public void AddTargetConfig(string markerName, SPPConfig config)
        {
            ARTargetConfigs.Add(markerName, config);
        }

        /// <summary>
        /// Gets the target config.
        /// </summary>
        /// <returns>The target config.</returns>
        /// <param name="markerName">Marker name.</param>
        public SPPConfig GetTargetConfig(string markerName)
        {
            if (ARTargetConfigs.ContainsKey(markerName))
            {
                return ARTargetConfigs[markerName];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Parse specified dict.
        /// </summary>
        /// <param name="dataSetConfigDict">Data set config dict.</param>
        public void Parse(Dictionary<string, object> dataSetConfigDict)
        {
            // These four keys are required; a missing one throws KeyNotFoundException.
            ID = dataSetConfigDict["id"].ToString();
            IeID = dataSetConfigDict["ieId"].ToString();
            Title = dataSetConfigDict["title"].ToString();
            IeTimestamp = dataSetConfigDict["ieTimestamp"].ToString();

            if (dataSetConfigDict.ContainsKey("watermarkDisable"))
            {
                // Only "1" turns the flag on; any other value means false.
                WatermarkDisable = dataSetConfigDict["watermarkDisable"].ToString() == "1" ? true : false;
            }
            else
            {
                WatermarkDisable = false;
            }

            if (dataSetConfigDict.ContainsKey("datasetGroup"))
            {
                Dictionary<string, object> gdict = dataSetConfigDict["datasetGroup"] as Dictionary<string, object>;
                DataSetGroup = new ResourceGroup_Ver0_0_1();
                DataSetGroup.Parse(gdict);
            }
            else
            {
                DataSetGroup = null;
            }

            if (dataSetConfigDict.ContainsKey("datasetJson"))
            {
                DataSetJson = dataSetConfigDict["datasetJson"] as string; ;
            }
            else
            {
                DataSetJson = null;
            }

            // arTargetConfigs is required. Parsing adds to the existing targets, so parsing the
            // same instance twice throws on duplicates.
            Dictionary<string, object> targetConfigs = dataSetConfigDict["arTargetConfigs"] as Dictionary<string, object>;

            foreach (string key in targetConfigs.Keys)
            {
                Dictionary<string, object> targetConfigDict = targetConfigs[key] as Dictionary<string, object>;
                this.AddTargetConfig(key, SPPConfig.Parse(targetConfigDict));
            }
        }

        /// <summary>
        /// Parse the specified json.
        /// </summary>
        /// <returns>The parse.</returns>
        /// <param name="json">Json.</param>
        public void Parse(string json)
        {
            Dictionary<string, object> dataSetConfigDict = Json.Deserialize(json) as Dictionary<string, object>;
            this.Parse(dataSetConfigDict);
        }

        /// <summary>
        /// To the dict.
        /// </summary>
        /// <returns>The dict.</returns>
        public Dictionary<string, object> ToDict()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("id", ID);
            dict.Add("ieId", IeID);
            dict.Add("title", Title);
            dict.Add("ieTimestamp", IeTimestamp);
            // Written as "1" or "0" so that Parse can read it back.
            dict.Add("watermarkDisable", WatermarkDisable ? "1" : "0");

            if (DataSetGroup != null)
            {
                Dictionary<string, object> gDict = DataSetGroup.ToDict();
                dict.Add("datasetGroup", gDict);
            }

            if (DataSetJson != null)
            {
                dict.Add("datasetJson", DataSetJson);
            }

            Dictionary<string, object> targetConfigs = new Dictionary<string, object>();
            foreach (string targetName in this.GetAllTargetNames())
            {
                targetConfigs.Add(targetName, this.GetTargetConfig(targetName).ToDict());
            }
            dict.Add("arTargetConfigs", targetConfigs);

            return dict;
        }

        /// <summary>
        /// To the json.
        /// </summary>
        /// <returns>The json.</returns>
        public string ToJson()
        {
            return Json.Serialize(this.ToDict());
        }
    }

    /// <summary>
    /// AR device scene config.
    /// </summary>
    public class ARDeviceSceneConfig
    {
        public string Version;
        public string TimeStamp;
        public List<ARDeviceDataSetConfig> ARDataSetConfigs = new List<ARDeviceDataSetConfig>();

        /// <summary>
        /// Parse the specified dict.
        /// </summary>
        /// <param name="dict">Dict.</param>
        public void Parse(Dictionary<string, object> dict)
        {
            Version = dict["version"] as string;
            TimeStamp = dict["timestamp"] as string;
            // Datasets are appended, so parsing again duplicates entries.
            List<object> datasetList = dict["datasets"] as List<object>;

            foreach (object dataSetObject in datasetList)
            {
                ARDeviceDataSetConfig dataSet = new ARDeviceDataSetConfig();
                dataSet.Parse(dataSetObject as Dictionary<string, object>);
                ARDataSetConfigs.Add(dataSet);
            }
        }

        /// <summary>
        /// Parse the specified json.
        /// </summary>
        /// <returns>The parse.</returns>
        /// <param name="json">Json.</param>
        public void Parse(string json)
        {
            Dictionary<string, object> dict = Json.Deserialize(json) as Dictionary<string, object>;
            Parse(dict);
        }

        /// <summary>
        /// To the dict.
        /// </summary>
        /// <returns>The dict.</returns>
        public Dictionary<string, object> ToDict()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("version", Version);
            dict.Add("timestamp", TimeStamp);
            List<object> dataSetList = new List<object>();
            foreach (ARDeviceDataSetConfig dataSet in ARDataSetConfigs)
            {
                dataSetList.Add(dataSet.ToDict());
            }
            dict.Add("datasets", dataSetList);
            return dict;
        }

        /// <summary>
        /// To the json.
        /// </summary>
        /// <returns>The json.</returns>
        public string ToJson()
        {
            return Json.Serialize(this.ToDict());
        }

        /// <summary>
        /// Gets the SPP config.
        /// </summary>
        /// <returns>The SPP config.</returns>
        /// <param name="dataSetInfo">Data set info.</param>
        /// <param name="markerName">Marker name.</param>
        public SPPConfig GetSPPConfig(ResourceInfo_Ver0_0_1 dataSetInfo, string markerName)
        {
            foreach (ARDeviceDataSetConfig dataSet in ARDataSetConfigs)
            {
                // Matches by resource ID and returns from the first matching dataset, even if it
                // has no config for that marker. A dataset with no DataSetGroup is skipped.
                if (dataSet.GetDataSetInfo() != null && dataSet.GetDataSetInfo().ID == dataSetInfo.ID)
                {
                    // Now, the data set do contains the sppc
                    return dataSet.GetTargetConfig(markerName);
                }
            }
            return null;
        }
    }
}
