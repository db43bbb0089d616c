/*
 * Splits a string on one separator character, keeping empty entries, so "a,,b" gives three parts
 * with an empty middle.
 */
using System;
using UnityEngine;
using LandeVik;


namespace WelsaBex
{
	public static class Utils
	{
		public static string[] SeperateArgsWithComma(string str)
		{
			return str.Split(new char[1] { ',' });
		}

		public static string[] SeperateArgsWithColon(string str)
		{
			return str.Split(new char[1] { ':' });
		}

		public static string[] SeperateArgsWithAsterisk(string str)
		{
			return str.Split(new char[1] { '*' });
		}
	}
}
