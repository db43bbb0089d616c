using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BradaLia;
using DraveRix;
using LandeVik;
using WelsaBex;
using Xunit;

namespace Tests
{
    public class DataCheckTests
    {
        /// <summary>
        /// Fixed ASCII input. The MD5 and Qiniu digests below are hard-coded against these exact
        /// bytes, so changing the text breaks every check in this class.
        /// </summary>
        private static readonly byte[] Known_Data = Encoding.ASCII.GetBytes("The quick brown fox jumps over the lazy dog");

        /// <summary>
        /// Polls an asynchronous check every 5 ms for at most 10 seconds, so a request that never
        /// finishes fails the test instead of hanging it.
        /// </summary>
        private static DataCheck.CheckResult Wait(DataCheck.CheckRequest request)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!request.IsDone && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                Thread.Sleep(5);
            }
            // Result is returned only after IsDone has been seen. A timeout becomes a failed
            // assertion, not an unfinished result.
            Assert.True(request.IsDone);
            return request.Result;
        }

        [Fact]
        public void J20_DownloadedFileMatchesItsMd5AndQiniuHash()
        {
            // A new GUID-named file on each run keeps parallel or leftover runs from sharing one
            // path.
            string path = Path.Combine(Path.GetTempPath(), "datacheck-" + Guid.NewGuid().ToString("N"));
            File.WriteAllBytes(path, Known_Data);
            try
            {
                // Both digests describe the same bytes. Getting Same from each shows that the file
                // route agrees with the known data for both hash types.
                Assert.Equal(DataCheck.CheckResult.Same, Wait(DataCheck.CheckAsync(path, "9e107d9d372bb6826bd81d3542a419d6", DataCheck.CheckType.MD5)));
                Assert.Equal(DataCheck.CheckResult.Same, Wait(DataCheck.CheckAsync(path, "Fi_U4cZ6LSj87YSe4bt25zkbk-sS", DataCheck.CheckType.QiniuHash)));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void J20_CorruptDataFailsTheCheck()
        {
            // The shared static array is cloned so the other tests still see the original bytes.
            // Flipping the lowest bit of the first byte is a one-bit change, and both digests must
            // reject it.
            byte[] corrupt = (byte[])Known_Data.Clone();
            corrupt[0] ^= 1;
            // The byte overload is checked both asynchronously and through the synchronous Check,
            // so both entry points must report Different.
            Assert.Equal(DataCheck.CheckResult.Different, Wait(DataCheck.CheckAsync(corrupt, "9e107d9d372bb6826bd81d3542a419d6", DataCheck.CheckType.MD5)));
            Assert.Equal(DataCheck.CheckResult.Different, DataCheck.Check(corrupt, "Fi_U4cZ6LSj87YSe4bt25zkbk-sS", DataCheck.CheckType.QiniuHash));
            // A file that is not there is answered, and not as Same.
            string missing = Path.Combine(Path.GetTempPath(), "datacheck-missing-" + Guid.NewGuid().ToString("N"));
            // A file that cannot be read gives Unknown, which is kept apart from Different, a
            // digest mismatch.
            Assert.Equal(DataCheck.CheckResult.Unknown, Wait(DataCheck.CheckAsync(missing, "9e107d9d372bb6826bd81d3542a419d6", DataCheck.CheckType.MD5)));
        }
    }

    public class SceneAnswerTests
    {
        /// <summary>The server's encoding of an answer: the inverse of SceneQueryAnalyses.AnalysesConfigData.</summary>
        private static byte[] EncodeAsServer(string json)
        {
            // Every byte of the UTF-8 text is bit-inverted; for example '{' (0x7B) becomes 0x84.
            // Inverting twice restores the input, and AnalysesConfigData is expected to undo
            // exactly this step.
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = (byte)~bytes[i];
            }
            return bytes;
        }

        /// <summary>
        /// The resource group used as the button's background. Its "template" entry holds one file,
        /// whose name is read back in the assertions below.
        /// </summary>
        private const string Image_Group = @"{""type"":""image"",""id"":""3003"",""timestamp"":""1500000001000"",""resources"":{""template"":{""type"":""image"",""id"":""3004"",""timestamp"":""1500000001000"",""files"":[{""type"":""image"",""uuid"":""u-4002"",""id"":""4002"",""fileName"":""image-1001.png"",""size"":""1234"",""md5"":""9e107d9d372bb6826bd81d3542a419d6"",""hash"":"""",""url"":""http://res.example/files/image-1001.png"",""timestamp"":""1500000001000""}]}}}";

        /// <summary>
        /// All values are strings here. For example, "watermarkDisable":"1" must parse as true,
        /// "markerOrientation":"1" as XY and "subType":"3" as TelButton.
        /// </summary>
        private const string Scene_Answer = @"{""errorCode"":""0"",""deviceScene"":{""version"":""2_0_0"",""timestamp"":""1500000001000"",""datasets"":[{
            ""id"":""2001"",""ieId"":""1001"",""title"":""Sample picture"",""ieTimestamp"":""1500000001000"",""watermarkDisable"":""1"",
            ""datasetGroup"":{""type"":""easyarDataset"",""id"":""3001"",""timestamp"":""1500000001000"",""resources"":{""easyarDataset"":{""type"":""easyarDataset"",""id"":""3002"",""timestamp"":""1500000001000"",""files"":[]}}},
            ""arTargetConfigs"":{""marker-1001"":{""version"":""0.0.1"",""project"":{""name"":""Sample picture"",""targetLostDisplay"":""0"",""markerOrientation"":""1"",""extendedTracking"":""0"",""poseFilter"":""0"",""qrCodeGenEnable"":""0"",""authEnable"":""0"",""trackingDisable"":""0"",""gyroDisable"":""0"",
                ""interaction"":{""draggable"":""1"",""scalable"":""1"",""rotatable"":""1""},
                ""chapters"":[{""name"":""chapter-1"",""nodes"":[{""type"":""button"",""name"":""call"",""position"":[""0"",""0"",""0""],""quaternion"":[""0"",""0"",""0"",""1""],""scale"":[""1"",""1"",""1""],
                    ""subType"":""3"",""tel"":""10086"",
                    ""background"":{""type"":""image"",""name"":""bg"",""position"":[""0"",""0"",""0""],""quaternion"":[""0"",""0"",""0"",""1""],""scale"":[""1"",""1"",""1""],""resourceGroup"":" + Image_Group + @"},
                    ""text"":{""type"":""text"",""name"":""label"",""position"":[""0"",""0"",""0.1""],""quaternion"":[""0"",""0"",""0"",""1""],""scale"":[""1"",""1"",""1""],""text"":""Call us"",""color"":""#FF0000"",""size"":""24""}}]}]}}}}]}}";

        [Fact]
        public void J1_EncodedSceneAnswerParsesToItsTargetsAndContent()
        {
            string json = SceneQueryAnalyses.AnalysesConfigData(EncodeAsServer(Scene_Answer));
            string errorCode;
            ARDeviceSceneConfig scene = SceneQueryAnalyses.ParseSceneConfig(json, out errorCode);

            Assert.Equal("0", errorCode);
            Assert.NotNull(scene);
            ARDeviceDataSetConfig dataset = Assert.Single(scene.ARDataSetConfigs);
            Assert.Equal("1001", dataset.IeID);
            Assert.True(dataset.WatermarkDisable);
            Assert.Equal("3001", dataset.DataSetGroup.ID);
            Assert.NotNull(dataset.DataSetGroup.GetResourceInfo("easyarDataset"));

            SPPConfig spp = dataset.GetTargetConfig("marker-1001");
            Assert.NotNull(spp);
            Assert.Equal(MarkerOrientation.XY, spp.Project_Ver0_0_1.MarkerOrientation);
            SPPButton_Ver0_0_1 button = Assert.IsType<SPPButton_Ver0_0_1>(spp.Project_Ver0_0_1.Chapters[0].Nodes[0]);
            Assert.Equal(SPPButton_Ver0_0_1.BtnSubtype.TelButton, button.SubType);
            Assert.Equal("10086", button.Tel);
            Assert.Equal("image-1001.png", button.Background.ResGroup.GetResourceInfo("template").Files[0].FileName);
            Assert.Equal("Call us", button.Text.Text);

            // A lookup steps over a dataset parsed without its optional group.
            ARDeviceSceneConfig mixed = new ARDeviceSceneConfig();
            // A dataset built with no arguments has no DataSetGroup. GetSPPConfig has to pass over
            // it and return the very object parsed from the second dataset.
            mixed.ARDataSetConfigs.Add(new ARDeviceDataSetConfig());
            mixed.ARDataSetConfigs.Add(dataset);
            Assert.Same(spp, mixed.GetSPPConfig(new ResourceInfo_Ver0_0_1 { ID = "3001" }, "marker-1001"));

            // What the app caches is what it parsed.
            ARDeviceSceneConfig again = new ARDeviceSceneConfig();
            // Round trip: serialize, parse, serialize again. The two texts must match, so nothing
            // the parser reads is dropped from the cached form.
            again.Parse(scene.ToJson());
            Assert.Equal(scene.ToJson(), again.ToJson());
        }

        [Fact]
        public void J1_UnknownCodeAnswerGivesItsErrorCodeAndNoScene()
        {
            // A non-zero errorCode comes with no deviceScene. The parser then returns null but
            // still passes the code out.
            string json = SceneQueryAnalyses.AnalysesConfigData(EncodeAsServer(@"{""errorCode"":""20001"",""errorMessage"":""scene not found: 999999""}"));
            string errorCode;
            Assert.Null(SceneQueryAnalyses.ParseSceneConfig(json, out errorCode));
            Assert.Equal("20001", errorCode);
        }
    }

    /// <summary>
    /// In xUnit, tests in one collection never run in parallel. This keeps rewrites of
    /// CommonConfig.txt from overlapping.
    /// </summary>
    [Collection("CommonConfig")]
    public class VersionBumpTests
    {
        private static readonly string Config_File = Path.Combine(UnityEngine.Application.dataPath, "LandeVik", "Resources", "CommonConfig.txt");

        [Fact]
        public void J34_ConfigIsReadAndBumped()
        {
            // Guards that the file rewritten below lies under the test data root before anything
            // is written to it.
            Assert.StartsWith(TestDataPath.Root, Config_File);
            // The bumps below write to the file. The saved text is put back in finally.
            string original = File.ReadAllText(Config_File);
            try
            {
                CommonConfig.ReadConfig();
                uint extras = CommonConfig.Config.ExtrasVersion;
                // Version has the form "Ver{major}_{minor}_{extras}"; for example, major 2, minor
                // 1 and extras 5 give "Ver2_1_5".
                Assert.Equal(1u, CommonConfig.Config.MinorVersion);
                Assert.Equal(string.Format("Ver{0}_{1}_{2}", CommonConfig.Config.MajorVersion, 1, extras), CommonConfig.Config.Version);

                // Bumping by two leaves extras + 1 as a lower value to try afterwards.
                Assert.True(CommonConfig.BumpExtrasVersion(extras + 2));
                // The file is re-read after each bump so that the assertion checks what was
                // written, not the value held in memory.
                CommonConfig.ReadConfig();
                Assert.Equal(extras + 2, CommonConfig.Config.ExtrasVersion);

                // A lower version is no bump, unless forced.
                Assert.False(CommonConfig.BumpExtrasVersion(extras + 1));
                CommonConfig.ReadConfig();
                Assert.Equal(extras + 2, CommonConfig.Config.ExtrasVersion);

                // A config of the older cipher (minor 0): BumpVersion runs every [BumpableVersion] method.
                Assert.True(CommonConfig.BumpMinorVersion(0, true));
                CommonConfig.BumpVersion();
                CommonConfig.ReadConfig();
                Assert.Equal(1u, CommonConfig.Config.MinorVersion);
                // After BumpVersion, the extras version must have caught up with the middleware
                // version.
                Assert.True(CommonConfig.Config.ExtrasVersion >= MiddlewareConfig.Config.MiddlewareVersion);
            }
            finally
            {
                // Restoring the text and re-reading it leaves both the file and the in-memory
                // config as they were for later tests.
                File.WriteAllText(Config_File, original);
                CommonConfig.ReadConfig();
            }
        }
    }

    public class CmdArgsTests
    {
        [Fact]
        public void J35_OptionsOfTheCommandLineAreFound()
        {
            // This process's own command line: the first option followed by a value.
            string[] args = Environment.GetCommandLineArgs();
            // Starting at 1 skips the program path in args[0]. Stopping at Length - 2 ensures
            // args[i + 1] exists, and Math.Max keeps the count non-negative for short command
            // lines. If no option is followed by a value, First throws and the test fails.
            int index = Enumerable.Range(1, Math.Max(0, args.Length - 2))
                .First(i => args[i].StartsWith("-") && args[i].Length > 1 && !args[i + 1].StartsWith("-"));

            Assert.True(CmdArgs.ExistOption(args[index]));
            // A count of 1 asks for exactly the one value that follows the option.
            Assert.Equal(new List<string> { args[index + 1] }, CmdArgs.GetOptionArgs(args[index], 1));

            // An option that was not given.
            Assert.False(CmdArgs.ExistOption("--no-such-option"));
            // An absent option gives null, not an empty list.
            Assert.Null(CmdArgs.GetOptionArgs("--no-such-option"));
        }
    }
}
