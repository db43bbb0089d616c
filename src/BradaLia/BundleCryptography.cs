/*
 * Picks the cipher for bundle payloads. Packing uses only the scheme named by
 * Current_Crypto_Process_Version, while unpacking takes the scheme number from its caller, so
 * bundles packed under an older scheme stay readable. Both schemes read their keys from
 * BundleCryptoConfig, and a scheme number that matches neither case returns null instead of
 * throwing.
 */
using UnityEngine;
using System.Security.Cryptography;

using LandeVik;

namespace BradaLia
{
    [BumpableVersion]
    internal class BundleCryptography
    {
        /// <summary>
        /// The numeric values matter: the unpacker passes a bundle header's minor version in as
        /// this enum, so renumbering would send existing bundles to the wrong cipher.
        /// </summary>
        internal enum CryptoProcess : uint
        {
            TripleDESCrypto = 0,
            NaiveBitCrypto = 1,
        }
        
        /// <summary>
        /// Holds 1, the bit scheme. This same number is handed to CommonConfig's minor-version bump
        /// below.
        /// </summary>
        private static readonly uint Current_Crypto_Process_Version = (uint)CryptoProcess.NaiveBitCrypto;

        internal static byte[] EncryptBundleData(byte[] data)
        {
            switch((CryptoProcess)Current_Crypto_Process_Version)
            {
                case CryptoProcess.TripleDESCrypto :
                    return DataCryptography.TripleDESEncryptData(data,
                        BundleCryptoConfig.Triple_DES_Crypto_Key_Ver1_0_0,
                        BundleCryptoConfig.Triple_DES_Crypto_IV_Ver1_0_0);
               
                case CryptoProcess.NaiveBitCrypto:
                    return DataCryptography.NaiveBitEncryptData(data,
                        BundleCryptoConfig.Naive_Bit_Crypto_Key_Ver2_0_0);

                default:
                    return null;
            }
        }

        /// <summary>
        /// crytoProcess is cast straight to the enum, so a value such as 7 reaches default and
        /// returns null.
        /// </summary>
        internal static byte[] DecryptBundleData(byte[] data,uint crytoProcess)
        {
            switch ((CryptoProcess)crytoProcess)
            {
                case CryptoProcess.TripleDESCrypto:
                    return DataCryptography.TripleDESDecryptData(data,
                        BundleCryptoConfig.Triple_DES_Crypto_Key_Ver1_0_0,
                        BundleCryptoConfig.Triple_DES_Crypto_IV_Ver1_0_0);

                case CryptoProcess.NaiveBitCrypto:
                    return DataCryptography.NaiveBitEncryptData(data,
                        BundleCryptoConfig.Naive_Bit_Crypto_Key_Ver2_0_0);

                default:
                    return null;
            }
        }

        [BumpableVersion]
        public static void BumpVersionInCommonConfig()
        {
            // Passes the current scheme number as the argument. The unpacker later treats a
            // bundle's minor version as the scheme number to decrypt with.
            CommonConfig.BumpMinorVersion(Current_Crypto_Process_Version, false);
        }
    }
}
