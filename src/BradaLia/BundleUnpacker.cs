/*
 * Turns packed bundle bytes back into the raw payload, either synchronously through Unpack or on a
 * worker thread through UnpackAsyn. Unpack parses the header, rejects bundles whose versions are
 * newer than CommonConfig's, and then decrypts. The header's minor version picks the decryption
 * scheme. The async path wraps the same Unpack call, copies its result into an
 * UnpackBundleRequest, and then marks that request done for polling.
 */
using UnityEngine;
using System.Threading;

namespace BradaLia
{
    public class BundleUnpacker
    {
        private static LandeVik.CommonConfig s_Config
        {
            get
            {
                if (LandeVik.CommonConfig.Config == null)
                {
                    LandeVik.CommonConfig.ReadConfig();
                }

                return LandeVik.CommonConfig.Config;
            }
        }

        public enum UnpackBundleResult
        {
            Succesed,
            Failed,
            Incompatible,
        }

        public class UnpackedBundle
        {
            public UnpackBundleResult Result;
            public byte[] BundleData;
        }

        /// <summary>
        /// Incompatible covers both an unreadable header and a bundle newer than the config. Failed
        /// means decryption threw or returned null.
        /// </summary>
        public static UnpackedBundle Unpack(byte[] data)
        {
            UnpackedBundle retVal = new UnpackedBundle();

            var info = ExtractHeaderInfo(data);

            if (info == null)
            {
                retVal.Result = UnpackBundleResult.Incompatible;
                return retVal;
            }
            
            byte[] bundle = DecryptBundleData(info);

            if (bundle == null)
            {
                retVal.Result = UnpackBundleResult.Failed;
                return retVal;
            }

            retVal.Result = UnpackBundleResult.Succesed;
            retVal.BundleData = bundle;
         
            return retVal;
        }

        private static BundleInfo ExtractHeaderInfo(byte [] data)
        {
            var info = BundleHeader.ExtractBundleHeader(data);
            return info != null && CheckBundleCompatible(info) ? info : null;
        }

        /// <summary>
        /// Each field is compared on its own, not as one ordered version. Example: with config
        /// 2.1.0, a bundle at 1.5.0 is rejected because 5 &gt; 1, even though its major version is
        /// lower.
        /// </summary>
        private static bool CheckBundleCompatible(BundleInfo info) 
        {
            if (info.MajorVersion > s_Config.MajorVersion)
            {
                return false;
            }
            if (info.MinorVersion > s_Config.MinorVersion)
            {
                return false;
            }
            if (info.ExtrasVersion > s_Config.ExtrasVersion)
            {
                return false;
            }

            return true;
        }

        private static byte[] DecryptBundleData(BundleInfo info)
        {
            try
            {
                // The minor version doubles as the scheme number, so minor 0 selects Triple DES
                // and minor 1 selects the bit scheme.
                return BundleCryptography.DecryptBundleData(info.BundleData, info.MinorVersion);
            }
            catch (System.Exception e)
            {
                Debug.Log("[Unity] Unpack bundle failed : " + e.ToString());
            }

            return null;
        }

        /// <summary>
        /// Result and BundleData are written before Done, so a caller polling IsDone reads them
        /// only after they are set.
        /// </summary>
        public class UnpackBundleRequest
        {
            public UnpackBundleResult Result;
            public byte[] BundleData;

            /// <summary>
            /// volatile so the flag set on the worker thread is seen by the thread that polls
            /// IsDone.
            /// </summary>
            private volatile bool m_IsDone;
            public bool IsDone { get { return m_IsDone; } }

            public void Done()
            {
                m_IsDone = true;
            }
        }

        /// <summary>
        /// Carries the input bytes and the request to the worker thread.
        /// </summary>
        private class ProcessState
        {
            public byte[] Data;
            public UnpackBundleRequest Request;

            public void Done()
            {
                if (Request != null)
                {
                    Request.Done();
                    // Clearing Request turns any second Done call into a no-op.
                    Request = null;
                }
            }
        }

        /// <summary>
        /// Returns straight away. Poll IsDone before reading Result or BundleData.
        /// </summary>
        public static UnpackBundleRequest UnpackAsyn(byte[] data)
        {
            var state = new ProcessState();
            state.Data = data;
            var request = state.Request = new UnpackBundleRequest();

            StartAsynUnpack(state);          

            return request;
        }

        private static void StartAsynUnpack(ProcessState state)
        {
            // Reading s_Config here loads the config on the calling thread before the worker
            // starts. If it is still null, the request completes synchronously as Failed.
            if (s_Config == null)
            {
                state.Request.Result = UnpackBundleResult.Failed;
                state.Done();
                return;
            }

            //AssetbundleManager API is not thread safe!
            Thread thread = new Thread(UnpackRunner);
            thread.Start(state);
        }
        
        private static void UnpackRunner(object args)
        {
            // The finally block runs on both the normal path and the exception path, so the
            // request is always marked done after its Result is set.
            var state = args as ProcessState;
            try  
	        {
                var ret = Unpack(state.Data);

                state.Request.Result = ret.Result;
                state.Request.BundleData = ret.BundleData;
                return ;
	        }
	        catch (System.Exception e)
	        {
                Debug.LogError("[Unity] Unpack bundle failed : " + e.ToString());
                state.Request.Result = UnpackBundleResult.Failed;
                return ;
	        }
	        finally
	        {
                state.Done();
	        }
        }

    }
}
