/*
 * Holds static settings, preference key names and thresholds, and works out at runtime which
 * environment the app runs in and which debug output is on.
 */
using LandeVik;
using UnityEngine;

namespace DraveRix
{
    public class Config
    {
        public enum AppEnvironment
        {
            Product,
            PreviewRelease,
            Test,
        }

        public static string SceneQueryAPIVer = "2_0_0";
        public static bool IsUseEncyptedSceneQueryAPI = true;

        public static string DevicePlatform = "Android";
        public static string LastLoadAppIDPrefKey = "lastLoadAppId";
        public static string LastLoadScenePrefKey = "lastLoadSceneId";
        public static string LastLoadLocationPrefKey = "lastLoadLocation";
        public static string LastLatitudePrefKey = "lastLatitude";
        public static string LastLongitudePrefKey = "lastLongitude";
        public static string VersionPrefKey = "version";

        public static int MaxiumProjectKeptInScene = 1;
        public static int MaximumAssetBundleKeepInMemeory = 2;
        public static float DataSetsDownloadStatusCheckingInterval = 5f;
        /// <summary>
        /// Evaluates to 5,242,880, five times 1024 squared.
        /// </summary>
        public static float SPPProjectSizeAlertThresh = 5.0f * 1024 * 1024;
        public static float SPPProjectDownloadSpeedCheckInterval = 5.0f;
        public static float SPPProjectDownloadSpeedLowThresh = 200.0f;

        public static AppEnvironment CurrentAppEnvironment
        {
            get
            {
                // Only newlines and spaces are trimmed, so " 2001\n" still maps to Test, while a
                // carriage return or tab would leave it unmatched and fall through to Product.
                char[] charsToTrim = { '\n', ' ' };
                // Queried from the native plugin on every read of the property, not cached.
                string channel = NativeUIPlugin.GetChannelName().TrimStart(charsToTrim).TrimEnd(charsToTrim);

                switch (channel)
                {
                    case Test_Channel_Name: return AppEnvironment.Test;
                    case Preview_Channel_Name: return AppEnvironment.PreviewRelease;
                    default: return AppEnvironment.Product;
                }
            }
        }

        public static CommonConfig CurrentBundleVersion
        {
            get
            {
                // Reads the config on the first access that finds it null; later reads reuse it.
                if (CommonConfig.Config == null)
                    CommonConfig.ReadConfig();

                return CommonConfig.Config;
            }
        }

        public static bool EnableDebugLog()
        {
            // Info logs are on only in development builds, while the two methods below always
            // enable warnings and errors.
            return UnityEngine.Debug.isDebugBuild;
        }

        public static bool EnableDebugWarning()
        {
            return true;
        }

        public static bool EnableDebugError()
        {
            return true;
        }

        /// <summary>
        /// Compared against the trimmed plugin channel in CurrentAppEnvironment.
        /// </summary>
        public const string Test_Channel_Name = "2001";
        public const string Preview_Channel_Name = "3001";
    }
}
