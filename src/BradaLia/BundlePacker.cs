/*
 * Packs raw bundle bytes for storage. It stamps the major, minor and extras versions from
 * CommonConfig into a 2_0 header, encrypts the payload with the current scheme, and concatenates
 * the two. Any exception along the way is logged and reported as a Failed result, not thrown.
 */
using System.Collections.Generic;
using UnityEngine;
using LandeVik;

namespace BradaLia
{
    public class BundlePacker
    {
        /// <summary>
        /// Loads CommonConfig on first use, so the caller need not read the config before packing.
        /// </summary>
        private static CommonConfig s_Config
        {
            get
            {
                if (CommonConfig.Config == null)
                {
                    CommonConfig.ReadConfig();
                }

                return CommonConfig.Config;
            }
        }

        public enum PackBundleResult
        {
            Successed,
            Failed
        }

        public class PackedBundle
        {
            public PackBundleResult Result;
            public byte[] BundleData;
        }

        /// <summary>
        /// On failure, BundleData stays null and Result is Failed.
        /// </summary>
        public static PackedBundle Pack(byte[] data)
        {
            var retVal = new PackedBundle();

            try
            {
                var info = CollectBundleInfo(data);
                retVal.BundleData = GenerateBundleData(info).BundleData;
                retVal.Result = PackBundleResult.Successed;
            }
            catch (System.Exception e)
            {
                Debug.LogError("[Unity] Pack bundle failed : " + e.ToString());
                retVal.Result = PackBundleResult.Failed;
            }

            return retVal;
        }

        private static BundleInfo CollectBundleInfo(byte[] data)
        {
            BundleInfo info = new BundleInfo();

            info.MajorVersion = s_Config.MajorVersion;
            info.MinorVersion = s_Config.MinorVersion;
            info.ExtrasVersion = s_Config.ExtrasVersion;
            info.BundleData = data;
            info.IsDataEncrypted = false;

            return info;
        }

        private static BundleInfo GenerateBundleData(BundleInfo info)
        {
            byte[] header = BundleHeader.GenerateBundleHeader(info);
            // If the scheme switch returns null, data.Length below throws. Pack catches that and
            // reports Failed.
            byte[] data = BundleCryptography.EncryptBundleData(info.BundleData);

            // The output is the 14-byte header followed by the ciphertext.
            info.BundleData = new byte[header.Length + data.Length];

            header.CopyTo(info.BundleData, 0);
            data.CopyTo(info.BundleData, header.Length);

            info.IsDataEncrypted = true;

            return info;
        }
    }
}
