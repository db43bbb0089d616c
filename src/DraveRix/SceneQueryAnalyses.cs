/*
 * Turns a scene query response into an ARDeviceSceneConfig. The bytes are decoded to text by
 * Utils, then parsed as JSON. An errorCode of "0" is required before the first of deviceScene,
 * cloudScene or scene present is parsed. Parse failures show a matching UI message, and a
 * successful parse raises SceneConfigCompleteEvent before the config is returned.
 */
using DraveRix.MiniJSON;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DraveRix
{
	public class SceneQueryAnalyses
	{
		public static Action<ARDeviceSceneConfig> SceneConfigCompleteEvent;

		public static string AnalysesConfigData(byte[] bytes)
		{
			return Utils.DecryptNaiveBitEncryptedResponse (bytes);
		}

		public static ARDeviceSceneConfig ParseSceneConfig(string configJson, out string errorCode)
		{
			Dictionary<string, object> dict = Json.Deserialize(configJson) as Dictionary<string ,object>;
			if (null == dict)
            {
				if (Config.EnableDebugError())
					Debug.LogError("[Unity] Scene config json deserialize failed");

				// A null errorCode tells callers the JSON itself was unreadable, as opposed to an
				// error code sent in the response.
				errorCode = null;
				return null;
			}

			// The key is read outside the try, so it must be present; the value is compared as its
			// string form.
			errorCode = dict["errorCode"].ToString();

			if (errorCode != "0")
			{
				if (Config.EnableDebugError())
						Debug.LogError("[Unity] Invalid scene config : " + errorCode);

				return null;
			}

			ARDeviceSceneConfig config = new ARDeviceSceneConfig();
			try
            {
                // If none of the three keys is present, the config is returned and announced
                // without being parsed.
                if(dict.ContainsKey("deviceScene"))
                {
                    config.Parse(dict["deviceScene"] as Dictionary<string, object>);
                }
                else if(dict.ContainsKey("cloudScene"))
                {
                    config.Parse(dict["cloudScene"] as Dictionary<string, object>);
                }
                else if(dict.ContainsKey("scene"))
                {
                    config.Parse(dict["scene"] as Dictionary<string, object>);
                }
			}
			catch(Exception e)
			{
				if (Config.EnableDebugError())
					Debug.LogError("[Unity] Deserialize device scene config error: " + e.ToString ());

				// Only the three listed exception types show a message; any other failure is just
				// logged and returns null.
				HandleParseException(e);
				return null;
			}

			if (SceneConfigCompleteEvent != null)
				SceneConfigCompleteEvent (config);
			return config;
		}

		static void HandleParseException(Exception ex)
		{
			if (ex is BundleInvalidException)
				NativeUIPlugin.ShowMessage(UIMessage.CantFindValidBundleRes);
			else if (ex is VideoInvalidException)
				NativeUIPlugin.ShowMessage(UIMessage.CantFindValidVideoResC);
			else if (ex is ResourceInvalidException)
				NativeUIPlugin.ShowMessage(UIMessage.CantFindValidRes);
		}
	}
}
