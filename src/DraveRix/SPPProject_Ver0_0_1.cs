/*
 * Converts a project description between the loosely typed dictionary produced by JSON parsing and
 * typed fields. Every scalar travels as a string: booleans as "1" or "0", numbers as text in the
 * invariant culture. Parse treats the first six keys as required and gives each later key a
 * default when it is absent. ToDict writes every key back, so a parsed project round-trips.
 * Chapters are delegated to SPPChapter_Ver0_0_1 in both directions, keeping their order.
 */
using System.Collections.Generic;
using System.Globalization;

namespace DraveRix
{
    public class SPPProject_Ver0_0_1
    {
        public string Name;
        public bool TargetLostDisplay;
        public MarkerOrientation MarkerOrientation;
        public bool ExtendedTracking;
        public int PoseFilter;
        public bool QRCodeGenEnable;
        public bool CustomUIEnable;
        public bool AssetBundleCenterOnScreenEnable;
        public int MarkerScreenProportionType;
        public float MarkerScreenProportionValue;
        public List<SPPChapter_Ver0_0_1> Chapters = new List<SPPChapter_Ver0_0_1>();

        public bool AuthEnable;
        public string AuthAppID;

        public bool TrackingDisable;
        public bool GyroDisable;

		public bool InteractionDraggable;
		public bool InteractionScalable;
		public bool InteractionRotatable;

        public bool IsDebug;

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for any missing required key. These
        /// are name, targetLostDisplay, markerOrientation, extendedTracking, poseFilter and
        /// qrCodeGenEnable.
        /// </summary>
        public static SPPProject_Ver0_0_1 Parse(Dictionary<string, object> dict)
        {
            SPPProject_Ver0_0_1 retProj = new SPPProject_Ver0_0_1();
            // The "as string" casts give null for non-string values. A null compared to "1" is
            // false, but float.Parse on null throws.
            retProj.Name = dict["name"] as string;
            retProj.TargetLostDisplay = (dict["targetLostDisplay"] as string) == "1";
            // Parsed as a float, then truncated, so "2", "2.0" and "2.7" all give orientation 2.
            retProj.MarkerOrientation = (MarkerOrientation)(int)(float.Parse(dict["markerOrientation"] as string, CultureInfo.InvariantCulture));
            retProj.ExtendedTracking = (dict["extendedTracking"] as string) == "1";
            retProj.PoseFilter = (int)(float.Parse(dict["poseFilter"] as string, CultureInfo.InvariantCulture));
            retProj.QRCodeGenEnable = (dict["qrCodeGenEnable"] as string) == "1";
            // Absent optional flags default to false. An absent proportion type defaults to 1 and
            // an absent value to 1.0.
            retProj.CustomUIEnable = (dict.ContainsKey("customUiEnable") ? (dict["customUiEnable"] as string) == "1" : false);
            retProj.AssetBundleCenterOnScreenEnable = (dict.ContainsKey("assetBundleCenterOnScreenEnable") ? (dict["assetBundleCenterOnScreenEnable"] as string) == "1" : false);
            retProj.MarkerScreenProportionType = (dict.ContainsKey("markerScreenProportionType") ? (int)(float.Parse(dict["markerScreenProportionType"] as string, CultureInfo.InvariantCulture)) : 1);
            retProj.MarkerScreenProportionValue = (dict.ContainsKey("markerScreenProportionValue") ? float.Parse(dict["markerScreenProportionValue"] as string, CultureInfo.InvariantCulture) : 1.0f);

            retProj.AuthEnable = (dict.ContainsKey("authEnable") ? (dict["authEnable"] as string) == "1" : false);
            retProj.AuthAppID = (dict.ContainsKey("authAppId") ? (dict["authAppId"] as string) : string.Empty);

            retProj.TrackingDisable = (dict.ContainsKey("trackingDisable") ? (dict["trackingDisable"] as string) == "1" : false);
            retProj.GyroDisable = (dict.ContainsKey("gyroDisable") ? (dict["gyroDisable"] as string) == "1" : false);

			// Once "interaction" is present, all three sub-keys are required.
			if (dict.ContainsKey("interaction"))
			{
				Dictionary<string, object> interactionDict = dict["interaction"] as Dictionary<string, object>;
				retProj.InteractionDraggable = (interactionDict["draggable"] as string) == "1";
				retProj.InteractionScalable = (interactionDict["scalable"] as string) == "1";
				retProj.InteractionRotatable = (interactionDict["rotatable"] as string) == "1";
			}
			else
			{
				// Without an interaction block, dragging, scaling and rotating are all allowed.
				retProj.InteractionDraggable = true;
				retProj.InteractionScalable = true;
				retProj.InteractionRotatable = true;
			}

            if(dict.ContainsKey("isDebug"))
            {
                retProj.IsDebug = (dict["isDebug"] as string) == "1";
            }
            else
            {
                retProj.IsDebug = false;
            }

            if (dict.ContainsKey("chapters"))
            {
                List<object> chapterList = dict["chapters"] as List<object>;
                // Each list element is cast to a dictionary by the foreach, so a non-object
                // element throws InvalidCastException.
                foreach (Dictionary<string, object> cDict in chapterList)
                {
                    retProj.Chapters.Add(SPPChapter_Ver0_0_1.Parse(cDict));
                }
            }

            return retProj;
        }

        /// <summary>
        /// Always writes every key, including the optional ones Parse would default.
        /// </summary>
        public Dictionary<string, object> ToDict()
        {
            Dictionary<string, object> retProj = new Dictionary<string, object>();
            retProj.Add("name", Name);
            retProj.Add("targetLostDisplay", (TargetLostDisplay ? "1" : "0"));
            // Written as a whole-number string, which Parse's float route reads back unchanged.
            retProj.Add("markerOrientation", ((int)MarkerOrientation).ToString());
            retProj.Add("extendedTracking", (ExtendedTracking ? "1" : "0"));
            retProj.Add("poseFilter", PoseFilter.ToString());
            retProj.Add("qrCodeGenEnable", (QRCodeGenEnable ? "1" : "0"));
            retProj.Add("customUiEnable", (CustomUIEnable ? "1" : "0"));
            retProj.Add("assetBundleCenterOnScreenEnable", (AssetBundleCenterOnScreenEnable ? "1" : "0"));
            retProj.Add("markerScreenProportionType", MarkerScreenProportionType.ToString());
            retProj.Add("markerScreenProportionValue", MarkerScreenProportionValue.ToString(CultureInfo.InvariantCulture));
            retProj.Add("authEnable", (AuthEnable ? "1" : "0"));
            retProj.Add("authAppId", AuthAppID);
            retProj.Add("trackingDisable", (TrackingDisable ? "1" : "0"));
            retProj.Add("gyroDisable", (GyroDisable ? "1" : "0"));

			Dictionary<string, object> interactionDict = new Dictionary<string, object>();
			interactionDict.Add("draggable", (InteractionDraggable ? "1" : "0"));
			interactionDict.Add("scalable", (InteractionScalable ? "1" : "0"));
			interactionDict.Add("rotatable", (InteractionRotatable ? "1" : "0"));
			retProj.Add("interaction", interactionDict);

            retProj.Add("isDebug", (IsDebug ? "1" : "0"));

            List<Dictionary<string, object>> chapterList = new List<Dictionary<string, object>>();
            foreach (SPPChapter_Ver0_0_1 chapter in Chapters)
            {
                chapterList.Add(chapter.ToDict());
            }
            retProj.Add("chapters", chapterList);
            return retProj;
        }
    }

}
