/*
 * Shows ies whose content comes from model packages and asset bundles and checks the built nodes,
 * the shared asset managers' loading and releasing, and what happens with broken files. Show sends
 * ShowARWithIeID and waits for the build-completed callback with True. ClearThenDestroy checks
 * through Request and Release that an asset is released once when its nodes are cleared, not again
 * when they are destroyed. The untracked fact drives touch and gyro through Player.Program
 * commands. The export fact builds a skinned rig in code, writes it with the toDict helpers into
 * model.json, zips it as .spm and imports it back for comparison. Facts that show content end with
 * DismissAR and two frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.Json;
using cn.easyar.veldetor.plugin;
using DraveRix;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>J21 (model and asset-bundle nodes), J22 (untracking mode), J36 (model export pieces).</summary>
    [Collection("Scene")]
    public class ModelBundleTests
    {
        public ModelBundleTests()
        {
            // xUnit builds a new instance for each fact, so World.Start runs before every one.
            World.Start();
        }

        private static void Show(string ieId)
        {
            // The mark makes WaitFor match only calls made after this send.
            int mark = World.Mark();
            World.Send("ShowARWithIeID", ieId);
            // The returned call must end in True, so a failed build fails here.
            Assert.Equal("unityBuildCompletedCallBack(" + ieId + ", True)", World.WaitFor(mark, "unityBuildCompletedCallBack(" + ieId));
        }

        [Fact]
        public void J21_ModelAndBundleNodesAreBuiltAndReleasedAndBrokenOnesFailAlone()
        {
            // ie 1030: a model exported by src's own toDict/toArray, imported into a tree.
            Show("1030");
            Transform model = GameObject.Find("model1030").transform.GetChild(0);
            Assert.Equal("Body", model.GetChild(0).name);
            Mesh mesh = model.GetChild(0).GetComponent<MeshFilter>().mesh;
            Assert.Equal(4, mesh.vertices.Length);
            Assert.Equal(2, mesh.subMeshCount);
            // The second submesh of the imported model holds the indices 0, 3, 2.
            Assert.Equal(new[] { 0, 3, 2 }, mesh.GetIndices(1));
            Material[] materials = model.GetChild(0).GetComponent<MeshRenderer>().materials;
            Assert.Equal(2, materials.Length);
            Assert.Equal(new Color(1f, 0.8f, 0.2f, 1f), materials[0].color);
            Assert.Equal(2, materials[0].mainTexture.width);
            string modelPath = UIPlugin.getFilePath("103012");
            GameObject origin = null;
            // The model is already loaded by the shown node, so the callback has run by the time
            // Release returns; releasing this one request leaves the model held by the node.
            AssetModelManager.Instance.Request(modelPath, a => origin = ((AssetModelManager.ModelReadyCallbackArgs)a).ModelRoot);
            AssetModelManager.Instance.Release(modelPath, null);
            Assert.NotNull(origin);

            // ie 1031: one bundle placed twice; each copy has its root and its template resources,
            // ready only once all are loaded (the caption comes first, the picture after).
            // Showing it hides 1030, whose model stays loaded.
            int mark = World.Mark();
            World.Send("ShowARWithIeID", "1031");
            bool early = false;
            // Checks every frame until the build completes; early turns true if any frame reported
            // resources ready before the picture was in.
            UnityPlayer.FramesUntil(() =>
            {
                GameObject left = GameObject.Find("left1031");
                SPPAssetBundleBehaviour bundle = left == null ? null : left.GetComponent<SPPAssetBundleBehaviour>();
                early |= bundle != null && bundle.ResourcesReady && !bundle.ImageResDict.ContainsKey("picture");
                return World.CallsSince(mark).Contains("unityBuildCompletedCallBack(1031, True)");
            }, 20);
            // The frame loop's result is ignored above; this and the next assertion check the
            // outcome.
            Assert.False(early);
            Assert.Contains("unityBuildCompletedCallBack(1031, True)", World.CallsSince(mark));
            // GameObject.Find does not return inactive objects, which is how hiding 1030 shows
            // here.
            Assert.Null(GameObject.Find("model1030"));
            foreach (string name in new[] { "left1031", "right1031" })
            {
                SPPAssetBundleBehaviour node = GameObject.Find(name).GetComponent<SPPAssetBundleBehaviour>();
                Assert.NotNull(node.BundleRoot);
                TemplateResourcesManager template = node.BundleRoot.GetComponentInChildren<TemplateResourcesManager>();
                Assert.True(UnityPlayer.FramesUntil(() => template.IsReady(), 5));
                Assert.Equal("Bundle caption", template.GetTextResources()["caption"][0]);
                Assert.True(template.GetImageResources()["picture"][0].width > 0);
            }
            string bundlePath = UIPlugin.getFilePath("103122");
            GameObject rootPrefab = null;
            // Taken the same way as the model above, to see later whether the bundle was released.
            AssetBundleManager.Instance.Request(bundlePath, a => rootPrefab = ((AssetBundleManager.BundleReadyCallbackArgs)a).RootPrefab);
            AssetBundleManager.Instance.Release(bundlePath, null);
            Assert.NotNull(rootPrefab);

            // Two contents stay at most, so showing the broken ies 1032 and 1033 tears down 1030
            // and 1031. 1032's model package lacks model.json and 1033's bundle is packed for a
            // newer version: each node of theirs (two per ie, sharing the file) fails alone.
            Show("1032");
            // A failed model node gets no children.
            Assert.Equal(0, GameObject.Find("first1032").transform.childCount);
            Assert.Equal(0, GameObject.Find("second1032").transform.childCount);
            // The model was destroyed once 1030 was torn down; Unity's == compares a destroyed
            // object equal to null.
            Assert.True(origin == null);
            Show("1033");
            Assert.Null(GameObject.Find("first1033").GetComponent<SPPAssetBundleBehaviour>().BundleRoot);
            Assert.Null(GameObject.Find("second1033").GetComponent<SPPAssetBundleBehaviour>().BundleRoot);
            Assert.True(rootPrefab == null);
            World.Send("DismissAR");
            UnityPlayer.Frames(2);
        }

        [Fact]
        public void J21_ClearedNodesReleaseTheirAssetsOnceAndAnUnreadableBundleFails()
        {
            ClearThenDestroy("1030", AssetModelManager.Instance, "103012", a => ((AssetModelManager.ModelReadyCallbackArgs)a).ModelRoot);
            ClearThenDestroy("1031", AssetBundleManager.Instance, "103122", a => ((AssetBundleManager.BundleReadyCallbackArgs)a).RootPrefab);
            World.Send("DismissAR");
            UnityPlayer.Frames(2);

            // A bundle file that cannot be read fails its load, and so does a later request.
            string missing = Path.Combine(Path.GetTempPath(), "missing-" + Guid.NewGuid().ToString("N") + ".easyarbundle");
            int failed = 0;
            // Each callback adds one when its load fails; both requests must fail.
            AssetBundleManager.Instance.Request(missing, a => failed += a.IsSuccessed ? 0 : 1);
            AssetBundleManager.Instance.Request(missing, a => failed += a.IsSuccessed ? 0 : 1);
            // One Release for each Request keeps the manager's accounting balanced.
            AssetBundleManager.Instance.Release(missing, null);
            AssetBundleManager.Instance.Release(missing, null);
            Assert.Equal(2, failed);
        }

        /// <summary>
        /// Shows the ie, holds a reference to its loaded asset, clears the builder, and checks that
        /// the asset is gone after one frame. It then requests the asset again and destroys the
        /// roots, checking that this destruction does not release the asset a second time.
        /// </summary>
        private static void ClearThenDestroy(string ieId, AssetsManagerBase manager, string fileId, Func<AssetsManagerBase.AssetReadyCallbackArgs, GameObject> asset)
        {
            Show(ieId);
            string path = UIPlugin.getFilePath(fileId);
            ImageTargetController controller = GameObject.Find(ieId).GetComponent<ImageTargetController>();
            SPPBuilder builder = controller.GetComponent<SPPBuilder>();
            GameObject[] roots = builder.RootGameObjects;
            GameObject held = null;
            // Request followed by Release only reads the loaded asset; the nodes still hold it.
            manager.Request(path, a => held = asset(a));
            manager.Release(path, null);
            // Clear disposes the nodes under the roots, as the controller does with a build it
            // throws away: their asset is released at once.
            builder.Clear();
            UnityPlayer.Frames(1);
            // One frame lets the deferred destroy run, so == null detects the released asset.
            Assert.True(held == null);
            // Requested again, it is not released a second time when the nodes are destroyed.
            manager.Request(path, a => held = asset(a));
            // The new request loads the asset again over up to five seconds and keeps it until the
            // Release below.
            Assert.True(UnityPlayer.FramesUntil(() => held != null, 5));
            foreach (GameObject root in roots)
            {
                UnityEngine.Object.Destroy(root);
            }
            UnityPlayer.Frames(2);
            // Still loaded, because destroying the cleared nodes released nothing.
            Assert.True(held != null);
            manager.Release(path, null);
            // Removes the ie's content so the next call to Show starts clean.
            controller.DestroyContent();
        }

        [Fact]
        public void J22_UntrackedContentFollowsTouchAndGyroAndResetPutsItBack()
        {
            Show("1030");
            Transform content = GameObject.Find("model1030").GetComponentInParent<ImageTargetController>().transform;
            Transform cam = Camera.main.transform;
            // The camera moves in front of the content, then touch is turned on.
            UnityPlayer.Frames(200);
            // The content's position in camera space; positive z means it is in front of the
            // camera.
            Vector3 seen = cam.InverseTransformPoint(content.position);
            Vector3 scale = content.localScale;
            Assert.True(seen.z > 0f);

            Vector3 position = content.position;
            // A one-finger drag of 100 pixels must move the content.
            Touch("Began 500,900", "Moved 600,900", "Ended 600,900");
            Assert.True(Vector3.Distance(position, content.position) > 0.01f);

            // The two fingers move from 200 to 300 to 400 pixels apart, so the content must grow
            // by more than half.
            Touch("Began 400,900 600,900", "Moved 350,900 650,900", "Moved 300,900 700,900", "Ended 300,900 700,900");
            Assert.True(content.localScale.x > scale.x * 1.5f);

            Quaternion rotation = content.rotation;
            // The fingers stay 200 pixels apart while their line turns from 0° to 30° (173.2, 100)
            // to 60° (100, 173.2): a pure rotation of 60°, of which more than 20° must show.
            Touch("Began 400,900 600,900", "Moved 413.4,850 586.6,950", "Moved 450,813.4 550,986.6", "Ended 450,813.4 550,986.6");
            Assert.True(Quaternion.Angle(rotation, content.rotation) > 20f);

            // Three fingers are no gesture: nothing moves.
            position = content.position;
            Touch("Began 100,100 300,300 500,500", "Moved 200,100 400,300 600,500", "Ended 200,100 400,300 600,500");
            Assert.Equal(position, content.position);

            Quaternion look = cam.rotation;
            // A gyro reading of 30 must turn the camera by more than 20°; it is set back to zero
            // afterwards.
            Player.Program.Run("@gyro 0 30 0");
            UnityPlayer.Frames(2);
            Assert.True(Quaternion.Angle(look, cam.rotation) > 20f);
            Player.Program.Run("@gyro 0 0 0");

            // Reset must restore the scale, give the content its identity rotation and return it
            // to within 0.01 of where the camera first saw it.
            World.Send("ResetContent");
            UnityPlayer.Frames(2);
            Assert.Equal(scale, content.localScale);
            Assert.True(Quaternion.Angle(Quaternion.identity, content.localRotation) < 0.1f);
            Assert.True(Vector3.Distance(seen, cam.InverseTransformPoint(content.position)) < 0.01f);
            World.Send("DismissAR");
            UnityPlayer.Frames(2);
        }

        /// <summary>
        /// Each step is a touch phase followed by one or more x,y finger positions. Every step gets
        /// its own frame, and one extra frame lets the last step be handled before the caller
        /// checks.
        /// </summary>
        private static void Touch(params string[] steps)
        {
            foreach (string step in steps)
            {
                Player.Program.Run("@touch " + step);
                UnityPlayer.Frames(1);
            }
            UnityPlayer.Frames(1);
        }

        [Fact]
        public void J36_ExportedModelPiecesImportToTheSameValues()
        {
            // A unique directory under the temp path; the package is written beside it as the same
            // name plus .spm.
            string dir = Path.Combine(Path.GetTempPath(), "spm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Kept so the global quality setting is restored in finally.
            BlendWeights blendWeights = QualitySettings.blendWeights;
            List<GameObject> created = new List<GameObject>();
            try
            {
                GameObject root = new GameObject("Rig");
                created.Add(root);
                GameObject hips = new GameObject("Hips");
                hips.transform.SetParent(root.transform);
                hips.transform.localPosition = new Vector3(0f, 1f, 0f);
                GameObject skin = new GameObject("Skin");
                skin.transform.SetParent(root.transform);

                Mesh mesh = new Mesh();
                mesh.vertices = new[] { new Vector3(0f, 0f, 0f), new Vector3(1f, 0f, 0f), new Vector3(0f, 1f, 0f), new Vector3(1f, 1f, 0.5f) };
                mesh.normals = new[] { Vector3.back, Vector3.back, Vector3.back, Vector3.up };
                mesh.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
                mesh.colors = new[] { Color.red, Color.green, Color.blue, Color.white };
                // Each weight splits between bones 0 and 1: 0.25 gives 0.25 and 0.75.
                mesh.boneWeights = new[] { Weight(0.25f), Weight(0.5f), Weight(0.75f), Weight(1f) };
                mesh.bindposes = new[] { Matrix4x4.TRS(new Vector3(0f, -1f, 0.5f), Quaternion.Euler(10f, 20f, 30f), Vector3.one) };
                mesh.subMeshCount = 2;
                mesh.SetIndices(new[] { 0, 2, 1 }, MeshTopology.Triangles, 0);
                // The second submesh uses lines, to check that topology survives the round trip as
                // well as indices.
                mesh.SetIndices(new[] { 1, 2, 3, 0 }, MeshTopology.Lines, 1);
                Texture2D texture = new Texture2D(3, 2);
                texture.name = "skin";
                texture.wrapMode = TextureWrapMode.Clamp;
                Material material = new Material(Shader.Find("Legacy Shaders/Diffuse"));
                material.SetColor("_Color", new Color(0.5f, 0.25f, 1f, 1f));
                material.SetTexture("_MainTex", texture);
                material.SetTextureOffset("_MainTex", new Vector2(0.5f, 0f));
                material.SetTextureScale("_MainTex", new Vector2(2f, 3f));
                SkinnedMeshRenderer smr = skin.AddComponent<SkinnedMeshRenderer>();
                smr.sharedMesh = mesh;
                smr.sharedMaterials = new[] { material, new Material(Shader.Find("Unlit/Color")) };
                smr.quality = SkinQuality.Bone2;
                smr.bones = new[] { hips.transform };
                // Set before export so the written quality settings hold FourBones.
                QualitySettings.blendWeights = BlendWeights.FourBones;

                Dictionary<string, object> skinDict = Node(skin.transform);
                // The renderer is written with the package directory, where its parts are stored
                // beside model.json.
                skinDict["components"] = new List<object> { UnitySkinnedMeshRenderer.toDict(smr, dir) };
                Dictionary<string, object> rootDict = Node(root.transform);
                rootDict["children"] = new List<object> { Node(hips.transform), skinDict };
                Dictionary<string, object> model = new Dictionary<string, object>
                {
                    { "meta", new Dictionary<string, object> { { "createdAt", "2017-07-14" } } },
                    { "qualitySettings", UnityQualitySettings.toDict() },
                    { "hierarchy", rootDict },
                };
                // Serializing as object writes the runtime types of the nested dictionaries and
                // lists.
                File.WriteAllText(Path.Combine(dir, "model.json"), JsonSerializer.Serialize<object>(model));
                string package = dir + ".spm";
                ZipFile.CreateFromDirectory(dir, package);
                // Changed before import, so the FourBones checked below must come from the
                // package.
                QualitySettings.blendWeights = BlendWeights.OneBone;

                GameObject imported = UnityModel.import(package);
                created.Add(imported);
                Assert.Equal(BlendWeights.FourBones, QualitySettings.blendWeights);
                Assert.Equal(new Vector3(0f, 1f, 0f), imported.transform.Find("Hips").localPosition);
                SkinnedMeshRenderer read = imported.transform.Find("Skin").GetComponent<SkinnedMeshRenderer>();
                Assert.Equal(new[] { imported.transform.Find("Hips") }, read.bones);
                Assert.Equal(SkinQuality.Bone2, read.quality);
                Mesh back = read.sharedMesh;
                Assert.Equal(mesh.vertices, back.vertices);
                Assert.Equal(mesh.normals, back.normals);
                Assert.Equal(mesh.uv, back.uv);
                Assert.Equal(mesh.colors, back.colors);
                Assert.Equal(mesh.boneWeights, back.boneWeights);
                Assert.Equal(mesh.bindposes, back.bindposes);
                Assert.Equal(2, back.subMeshCount);
                Assert.Equal(MeshTopology.Lines, back.GetTopology(1));
                Assert.Equal(new[] { 1, 2, 3, 0 }, back.GetIndices(1));
                Material first = read.materials[0];
                Assert.Equal("Legacy Shaders/Diffuse", first.shader.name);
                Assert.Equal(new Color(0.5f, 0.25f, 1f, 1f), first.color);
                Assert.Equal(3, first.mainTexture.width);
                Assert.Equal("skin", first.mainTexture.name);
                Assert.Equal(TextureWrapMode.Clamp, first.mainTexture.wrapMode);
                Assert.Equal(new Vector2(0.5f, 0f), first.GetTextureOffset("_MainTex"));
                Assert.Equal(new Vector2(2f, 3f), first.GetTextureScale("_MainTex"));
                // The second material had no colour or texture: those keys are left out and skipped.
                Assert.Null(read.materials[1].mainTexture);
                Assert.Equal("Unlit/Color", read.materials[1].shader.name);

                Keyframe key = new Keyframe { time = 0.5f, value = 2f, inTangent = -1f, outTangent = 1f };
                // The keyframe is written with System.Text.Json and read back with TinyJSON, then
                // compared field by field.
                Keyframe keyBack = UnityKeyframe.fromJson(TinyJSON.JSON.Load(JsonSerializer.Serialize<object>(UnityKeyframe.toDict(key))));
                Assert.Equal(new[] { key.time, key.value, key.inTangent, key.outTangent }, new[] { keyBack.time, keyBack.value, keyBack.inTangent, keyBack.outTangent });
                Matrix4x4 matrix = mesh.bindposes[0];
                Assert.Equal(matrix, UnityMatrix4x4.fromJson(TinyJSON.JSON.Load(JsonSerializer.Serialize<object>(UnityMatrix4x4.toDict(matrix)))));
            }
            finally
            {
                QualitySettings.blendWeights = blendWeights;
                foreach (GameObject go in created)
                {
                    UnityEngine.Object.Destroy(go);
                }
                Directory.Delete(dir, true);
                // Import may unpack the package into a sibling directory; it is removed when
                // present.
                if (Directory.Exists(dir + "_unpack"))
                {
                    Directory.Delete(dir + "_unpack", true);
                }
                File.Delete(dir + ".spm");
            }
        }

        private static BoneWeight Weight(float w)
        {
            // Bone 0 takes weight w and bone 1 takes the rest.
            return new BoneWeight { boneIndex0 = 0, weight0 = w, boneIndex1 = 1, weight1 = 1f - w };
        }

        private static Dictionary<string, object> Node(Transform t)
        {
            // Every node starts with no children and no components; callers replace those entries
            // where needed.
            return new Dictionary<string, object>
            {
                { "name", t.name },
                { "children", new List<object>() },
                { "localPosition", UnityVector3.toDict(t.localPosition) },
                { "localRotation", UnityQuaternion.toDict(t.localRotation) },
                { "localScale", UnityVector3.toDict(t.localScale) },
            };
        }
    }
}
