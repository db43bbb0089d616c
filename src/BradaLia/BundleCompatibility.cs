/*
 * Reports a bundle compatibility version, which is the unknown value zero here, and can push it
 * into CommonConfig as the major version.
 */
using System;
using System.Runtime;
using UnityEngine;
using LandeVik;


namespace BradaLia
{
	[BumpableVersion]
	public class BundleCompatibility
	{
		const uint Unknown_Version = 0;
		const uint Unity_4_6 = 2;
		const uint Unity_5 = 3;

		public static uint Version
		{
			get
			{
				return Unknown_Version;
			}
		}

		

		[BumpableVersion]
		public static void BumpVersionInCommonConfig()
		{
			CommonConfig.BumpMajorVersion(Version, false);
		}
	}
}
