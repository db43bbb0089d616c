/*
 * Picks a resolution key string for video playback from the current screen dimensions.
 */
namespace DraveRix
{
	using UnityEngine;


	public class OptimalVideoResPicker
	{
		public static string LowRes = "lowRes";
		
		public static string HighRes = "highRes";
		
		public static string LowOrHigh()
		{
			
			string picked = LowRes;
			
			// Both limits must hold: a 640x1136 screen exceeds the height limit and gets HighRes.
			if(Screen.height <= 960 && Screen.width <= 640)
			{
				picked = LowRes;
			}
			else
			{
				picked = HighRes;
			}
			
			return picked;
		}
	}
}
