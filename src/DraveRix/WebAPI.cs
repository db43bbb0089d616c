/*
 * Builds web service request URLs as plain strings. The scene, Ie and Ie-update queries pick their
 * host from Config.CurrentAppEnvironment (production, preview release or test) and throw for any
 * other value. The certification and video widget URLs use fixed hosts whatever the environment.
 * No method escapes its arguments, so callers must pass values that are already valid in a query
 * string.
 */
using System;

namespace DraveRix
{
    public class WebAPI
    {
        /// <summary>
        /// Query order: scene id, location, Config.SceneQueryAPIVer as version, the current bundle
        /// version, device platform and then the caller's app version. Only the host changes
        /// between environments.
        /// </summary>
        public static string ComposeSceneQueryURL(string sceneID, string location, string appVersion)
        {
            switch (Config.CurrentAppEnvironment)
            {
                case Config.AppEnvironment.Product:
                    return string.Format("http://console.arservice.example/service/YOUR_SERVICE_ID/request?sceneId={0}&location={1}&version={2}&bundleVersion={3}&devicePlatform={4}&appVersion={5}", sceneID, location, Config.SceneQueryAPIVer, Config.CurrentBundleVersion.Version, Config.DevicePlatform, appVersion);
                case Config.AppEnvironment.PreviewRelease:
                    return string.Format("http://cpr.arservice.example/service/YOUR_SERVICE_ID/request?sceneId={0}&location={1}&version={2}&bundleVersion={3}&devicePlatform={4}&appVersion={5}", sceneID, location, Config.SceneQueryAPIVer, Config.CurrentBundleVersion.Version, Config.DevicePlatform, appVersion);
                case Config.AppEnvironment.Test:
                    return string.Format("http://ct.arservice.example/service/YOUR_SERVICE_ID/request?sceneId={0}&location={1}&version={2}&bundleVersion={3}&devicePlatform={4}&appVersion={5}", sceneID, location, Config.SceneQueryAPIVer, Config.CurrentBundleVersion.Version, Config.DevicePlatform, appVersion);
                default:
                    // An environment other than the three handled ones throws, with the
                    // environment's name as the message.
                    throw new System.Exception(Config.CurrentAppEnvironment.ToString());
            }
        }

        /// <summary>
        /// Only the id and the current bundle version go into the query.
        /// </summary>
        public static string ComposeIeQueryURL(string ieID, string appVersion)
        {
            switch (Config.CurrentAppEnvironment)
            {
                case Config.AppEnvironment.Product:
                    return string.Format("http://console.arservice.example/service/YOUR_SERVICE_ID/requestIe?id={0}&bundleVersion={1}", ieID, Config.CurrentBundleVersion.Version);
                case Config.AppEnvironment.PreviewRelease:
                    return string.Format("http://cpr.arservice.example/service/YOUR_SERVICE_ID/requestIe?id={0}&bundleVersion={1}", ieID, Config.CurrentBundleVersion.Version);
                case Config.AppEnvironment.Test:
                    return string.Format("http://ct.arservice.example/service/YOUR_SERVICE_ID/requestIe?id={0}&bundleVersion={1}", ieID, Config.CurrentBundleVersion.Version);
                default:
                    throw new System.Exception(Config.CurrentAppEnvironment.ToString());
            }
        }

        /// <summary>
        /// The Ie id is the only query value.
        /// </summary>
        public static string ComposeCheckIeUpdate(string ieID)
        {
            switch (Config.CurrentAppEnvironment)
            {
                case Config.AppEnvironment.Product:
                    return string.Format("http://console.arservice.example/service/YOUR_SERVICE_ID/CheckIeUpdateDebug?ieId={0}", ieID);
                case Config.AppEnvironment.PreviewRelease:
                    return string.Format("http://cpr.arservice.example/service/YOUR_SERVICE_ID/CheckIeUpdateDebug?ieId={0}", ieID);
                case Config.AppEnvironment.Test:
                    return string.Format("http://ct.arservice.example/service/YOUR_SERVICE_ID/CheckIeUpdateDebug?ieId={0}", ieID);
                default:
                    throw new System.Exception(Config.CurrentAppEnvironment.ToString());
            }
        }

        /// <summary>
        /// The environment is not consulted, so the user service host is used every time. Note the
        /// order: certifyCode fills code, and appID fills authAppId.
        /// </summary>
        public static string ComposeProductCertifyURL(string appID, string certifyCode, string deviceID)
        {
            string url = string.Format("http://user.arservice.example/mobile/product-verify-v2?code={0}&authAppId={1}&deviceId={2}",
                                       certifyCode, appID, deviceID);
            return url;
        }

        public static string ComposeVideoWidgetQueryURL()
        {
            // string.Format with no arguments and no braces returns the text unchanged.
            string url = string.Format("http://console.arservice.example/service/index.php/VeldeTorToolApi/queryVideoWidget");
            return url;
        }
    }
}
