/*
 * Provides a singleton component that reports the device's network reachability by reading Unity's
 * Application.internetReachability. The first access to Instance creates the component on a new
 * GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DraveRix
{
	public class NativeNetworkReachability : MonoBehaviour
	{
		private static NativeNetworkReachability instance;
		private static string NetworkStatusKey = "NetworkStatus";
		
	    public static NativeNetworkReachability Instance
		{
			get
			{
				
				// Only this getter assigns the static field, so the first call builds the
				// GameObject and later calls reuse it.
				if (instance == null)
				{
					
					GameObject obj = new GameObject("NativeNetworkReachability");
					instance = obj.AddComponent<NativeNetworkReachability>();
				}
				
				return instance;
			}
	        
	    }

		public void PerformTest (string url)
		{
		}
		
		public void Start ()
		{
			PerformTest ("www.baidu.com");
		}
		
		public void OnDestory()
		{
			
		}
		
		public NetworkReachability GetCurrentNetworkStatus()
		{
			return Application.internetReachability;
		}
    }
}
