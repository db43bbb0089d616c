/*
 * Loads a JSON text resource, splits its dotted version string into three numbers, and exposes
 * them through a static Config. Config stays null until ReadConfig runs. The bump method re-reads
 * the file and pushes the middle number into CommonConfig as the extras version.
 */
using System.Collections.Generic;
using UnityEngine;
using LandeVik;
using DraveRix.MiniJSON;


namespace WelsaBex
{
	[BumpableVersion]
	public class MiddlewareConfig
	{
		const string Config_Path = "MiddlewareConfig";
		const string Version_Key = "middlewareVersion";



		public uint ConfigVersion { get; private set; }
		public uint MiddlewareVersion { get; private set; }
		public uint IdentificationVersion { get; private set; }



		public static MiddlewareConfig Config { get; private set; }

		public static void ReadConfig()
		{
			Config = Parse(GetConfigDict());
		}

		static Dictionary<string, object> GetConfigDict()
		{
			// If the resource is missing or isn't text, jsonTxt is null and reading .text throws.
			TextAsset jsonTxt = Resources.Load(Config_Path) as TextAsset;
			Dictionary<string, object> dict = Json.Deserialize(jsonTxt.text) as Dictionary<string, object>;
			return dict;
		}

		static MiddlewareConfig Parse(Dictionary<string, object> dict)
		{
			MiddlewareConfig config = new MiddlewareConfig();
			config.GetVersions(dict);
			return config;
		}

		void GetVersions(Dictionary<string, object> dict)
		{
			// For example, "2.5.17" gives 2, 5 and 17. With fewer than three parts this throws,
			// extra parts are ignored, and non-numeric parts throw FormatException.
			string[] versions = (dict[Version_Key] as string).Split('.');
			ConfigVersion = uint.Parse(versions[0]);
			MiddlewareVersion = uint.Parse(versions[1]);
			IdentificationVersion = uint.Parse(versions[2]);
		}

		[BumpableVersion]
		public static void BumpVersionInCommonConfig()
		{
			ReadConfig();
			CommonConfig.BumpExtrasVersion(Config.MiddlewareVersion, false);
		}
	}
}
