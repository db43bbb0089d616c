/*
 * Checks the bundle packer and unpacker against each other, and sets the tests up to work on a
 * temporary copy of the data folder's Resources files. A module initializer makes that copy before
 * any test code runs and deletes it when the process exits. The bundle tests join the CommonConfig
 * collection because one of them reads CommonConfig.Config.MajorVersion. One test round-trips a
 * small JSON bundle both synchronously and through the polled worker-thread request. The other
 * edits header bytes, truncates input and builds an older triple-DES bundle by reflection, and
 * expects Incompatible, Failed or Succesed for each case.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using BradaLia;
using LandeVik;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Points Application.dataPath at a private copy of src's Resources folders before any test
    /// runs, so a version bump (which rewrites LandeVik/Resources/CommonConfig.txt under dataPath)
    /// never touches the checkout.
    /// </summary>
    internal static class TestDataPath
    {
        public static string Root { get; private set; }

        [ModuleInitializer]
        internal static void Init()
        {
            // Read before UNITY_DATA_PATH is set below, so this is still the checkout's data
            // folder that the copy comes from.
            string source = Application.dataPath;
            // The "N" format gives 32 hex digits with no hyphens, so each test run gets a folder
            // of its own under the temp directory.
            Root = Path.Combine(Path.GetTempPath(), "unity-data-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            foreach (string dir in Directory.GetDirectories(source, "Resources", SearchOption.AllDirectories))
            {
                foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                {
                    // Keeping each file's path relative to the data folder means Root has the same
                    // layout as the source, e.g. LandeVik/Resources/CommonConfig.txt.
                    string target = Path.Combine(Root, Path.GetRelativePath(source, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
            }
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Root);
            // Deletes the copy recursively when the process ends, including any files a version
            // bump wrote there.
            AppDomain.CurrentDomain.ProcessExit += (sender, args) => Directory.Delete(Root, true);
        }
    }

    /// <summary>Tests that read or bump CommonConfig run one at a time.</summary>
    [CollectionDefinition("CommonConfig", DisableParallelization = true)]
    public class CommonConfigCollection
    {
    }

    [Collection("CommonConfig")]
    public class BundleTests
    {
        /// <summary>
        /// A small JSON document whose "BundleRoot" name is the plain text that must not show up in
        /// the packed bytes.
        /// </summary>
        private static readonly byte[] Asset_Bundle = Encoding.UTF8.GetBytes("{\"name\":\"BundleRoot\",\"components\":[],\"children\":[]}");

        [Fact]
        public void J33_PackedBundleUnpacksToTheSameBytes()
        {
            BundlePacker.PackedBundle packed = BundlePacker.Pack(Asset_Bundle);
            Assert.Equal(BundlePacker.PackBundleResult.Successed, packed.Result);
            // Packing adds exactly 14 bytes to the input's length; the later test treats those
            // first 14 bytes as the header.
            Assert.Equal(Asset_Bundle.Length + 14, packed.BundleData.Length);
            Assert.DoesNotContain("BundleRoot", Encoding.UTF8.GetString(packed.BundleData));

            BundleUnpacker.UnpackedBundle unpacked = BundleUnpacker.Unpack(packed.BundleData);
            Assert.Equal(BundleUnpacker.UnpackBundleResult.Succesed, unpacked.Result);
            Assert.Equal(Asset_Bundle, unpacked.BundleData);

            // AssetBundleManager's way: on a worker thread, polled until done.
            BundleUnpacker.UnpackBundleRequest request = BundleUnpacker.UnpackAsyn(packed.BundleData);
            Stopwatch watch = Stopwatch.StartNew();
            // The loop stops after 10 seconds so a request that never finishes fails the
            // assertions below instead of hanging the run.
            while (!request.IsDone && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                Thread.Sleep(5);
            }
            Assert.Equal(BundleUnpacker.UnpackBundleResult.Succesed, request.Result);
            Assert.Equal(Asset_Bundle, request.BundleData);
        }

        [Fact]
        public void J33_NewerOrCorruptBundleIsRefused()
        {
            byte[] newer = BundlePacker.Pack(Asset_Bundle).BundleData;
            // Byte 8 of the header carries the major version; one above the running version must
            // be refused as Incompatible.
            newer[8] = (byte)(CommonConfig.Config.MajorVersion + 1);
            Assert.Equal(BundleUnpacker.UnpackBundleResult.Incompatible, BundleUnpacker.Unpack(newer).Result);

            // Ten bytes is shorter than the 14-byte header, and such input is reported as
            // Incompatible, not Failed.
            byte[] truncated = new byte[10];
            Array.Copy(BundlePacker.Pack(Asset_Bundle).BundleData, truncated, truncated.Length);
            Assert.Equal(BundleUnpacker.UnpackBundleResult.Incompatible, BundleUnpacker.Unpack(truncated).Result);

            // A header naming the older triple-DES cipher and no payload after it.
            byte[] corrupt = new byte[14];
            Array.Copy(BundlePacker.Pack(Asset_Bundle).BundleData, corrupt, corrupt.Length);
            corrupt[9] = 0;
            // The header itself is accepted, so an empty payload after it gives Failed, which
            // keeps Failed apart from Incompatible.
            Assert.Equal(BundleUnpacker.UnpackBundleResult.Failed, BundleUnpacker.Unpack(corrupt).Result);

            // An older triple-DES bundle comes back whole, and cut inside its last block it fails.
            byte[] payload = new byte[1000];
            // A fixed seed makes the 1000-byte payload the same on every run.
            new Random(1).NextBytes(payload);
            Type keys = typeof(DataCryptography).Assembly.GetType("BradaLia.BundleCryptoConfig");
            // The encrypt method is private and static, and the key type is looked up by name, so
            // both are reached through reflection.
            byte[] cipher = (byte[])typeof(DataCryptography).GetMethod("TripleDESEncryptData", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[]
            {
                payload, keys.GetField("Triple_DES_Crypto_Key_Ver1_0_0").GetValue(null), keys.GetField("Triple_DES_Crypto_IV_Ver1_0_0").GetValue(null)
            });
            // The 14-byte header with cipher byte 0 is followed by the ciphertext, which gives a
            // complete bundle in the older format.
            byte[] older = new byte[corrupt.Length + cipher.Length];
            corrupt.CopyTo(older, 0);
            cipher.CopyTo(older, corrupt.Length);
            BundleUnpacker.UnpackedBundle whole = BundleUnpacker.Unpack(older);
            Assert.Equal(BundleUnpacker.UnpackBundleResult.Succesed, whole.Result);
            Assert.Equal(payload, whole.BundleData);
            Array.Resize(ref older, older.Length - 3);
            // A cut bundle must give Failed rather than a shortened payload.
            Assert.Equal(BundleUnpacker.UnpackBundleResult.Failed, BundleUnpacker.Unpack(older).Result);
        }
    }
}
