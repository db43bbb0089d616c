namespace DraveRix
{
    /// <summary>
    /// This calss is used to check if AR series has been run before.
    /// </summary>
    public class LoadingRecord
    {
        /// <summary>
        /// InfoCache keys are built as prefix + ID, so ie IDs and app IDs use separate namespaces.
        /// </summary>
        public const string Save_IeID_Prefix = "CheckAppID_IeID";
        public const string Save_AppID_Prefix = "CheckAppID_AppID";

        /// <summary>
        /// Check if AR series with the ID parameter has bean run before.
        /// The ID parameter must be a valid ie id, if no ie id, use app id.
        /// </summary>
        public static bool SeriesBeenLoadedBefore(string ieID, string appID)
        {
            if (string.IsNullOrEmpty(ieID) && (string.IsNullOrEmpty(appID) || appID == "0"))
            {
                return false;
            }
            // A missing app ID or "0" means records are tracked per ie ID. Otherwise they are
            // tracked per app ID.
            if (string.IsNullOrEmpty(appID) || appID == "0")                           // ieid filter
            {
                if (string.IsNullOrEmpty(InfoCache.ReadInfo(FormatKey_IeID(ieID), true)))  // If first time to load this ie.
                {
                    InfoCache.SaveInfo(FormatKey_IeID(ieID), ieID, true);
                    return true;
                }
            }
            else                                                                           // appid filter
            {
                if (string.IsNullOrEmpty(InfoCache.ReadInfo(FormatKey_AppID(appID), true)))
                {
                    InfoCache.SaveInfo(FormatKey_AppID(appID), appID, true);
                    return true;
                }
            }

            return false;
        }

        private static string FormatKey_IeID(string ieID)
        {
            return Save_IeID_Prefix + ieID;
        }

        private static string FormatKey_AppID(string appID)
        {
            return Save_AppID_Prefix + appID;
        }
    }
}
