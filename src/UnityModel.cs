using System;
using System.Collections.Generic;
using System.Threading;

using UnityEngine;

using TinyJSON;

/// <summary>
/// 运行时导入的提供类
/// </summary>
public class UnityModel
{

        /// <summary>
        /// Runs every step on the calling thread: it unpacks the package, parses model.json,
        /// applies its quality settings, builds the hierarchy and then links skinned renderers to
        /// their bones. Because it creates GameObjects, it must run on Unity's main thread.
        /// </summary>
        public static GameObject import (string packageName)
        {
            string unpackPath = Packager.unpack (packageName);

            Variant jso = TinyJSON.JSON.Load (Utils.readText (unpackPath, "model.json"));
            Meta meta = Meta.fromJson (jso ["meta"]);
            Debug.Log (meta.createdAt);

            UnityQualitySettings.fromJson (jso ["qualitySettings"]);

            // Each entry pairs a skinned renderer with its own JSON, and attachBones reads that
            // JSON's "bones" list.
            var smrs = new Dictionary<Variant, SkinnedMeshRenderer> ();
            var go = UnityComponent.fromJson (jso ["hierarchy"], unpackPath, ref smrs);
            // Bones are resolved only after the whole hierarchy exists, since a renderer may refer
            // to transforms built later; a bone not found leaves no tree in the scene.
            try {
                attachBones (go, smrs);
            } catch {
                GameObject.Destroy (go);
                throw;
            }

            return go;
        }

        /// <summary>
        /// Bone paths come from UnityTransform.getPath and start with the root's name. The first
        /// segment is dropped without being compared to root's name, and the rest is found below
        /// root: "Body/Spine/Head" gives index 4 and Find("Spine/Head"). A path with no slash
        /// matches only the root itself.
        /// </summary>
        private static void attachBones(GameObject root, Dictionary<Variant, SkinnedMeshRenderer> smrs)
        {
            foreach (var kv in smrs) {
                Variant jso = kv.Key;
                SkinnedMeshRenderer smr = kv.Value;

                List<Transform> ts = new List<Transform> ();
                foreach (Variant bone in (ProxyArray)jso ["bones"]) {
                    Transform t = null;
                    string name = bone ["path"].Make<string> ();
                    int index = name.IndexOf ('/');
                    if (index >= 0) {
                        string path = name.Substring(index+1);
                        t = root.transform.Find (path);
                    } else {
                        if (root.name == name) {
                            t = root.transform;
                        }
                    }

                    if (t == null) {
                        // A single missing bone aborts the whole attach, while renderers handled
                        // before it keep the bones already set.
                        throw new Exception (string.Format ("Not found bone at '{0}' when attach to {1}.", name, root.name));
                    }

                    ts.Add (t);
                }
                // Bone order follows the JSON list, which must line up with the mesh's bone
                // weights and bind poses.
                smr.bones = ts.ToArray ();
            }
        }

        /// <summary>
        /// This is the handle returned by importAsync: poll isDone, then read unityModelGameObject,
        /// which stays null if the import failed.
        /// </summary>
        public class UnityModelAsyncRequest {

            public GameObject unityModelGameObject;

            public bool isDone {
                get;
                private set;
            }

            public void Done() {
                isDone = true;
            }
        }

        /// <summary>
        /// Carries one import from the worker thread, which fills unpackPath, jso and meta, to the
        /// main-thread step, which reads them and completes request.
        /// </summary>
        private class ProcessState
        {
            public string packageFileName;

            public string unpackPath;
            public Variant jso;
            public Meta meta;

            public UnityModelAsyncRequest request;

            /// <summary>
            /// Safe to call more than once; the request is cleared after its first use.
            /// </summary>
            public void Done() {

                if (request != null) {
                    request.Done ();
                    request = null;
                }
            }
        }

        /// <summary>
        /// Returns at once, and the request completes later on either success or failure. The
        /// invoker instance is created here on the calling thread, before the worker that calls
        /// UnityInvoker.Invoke is started.
        /// </summary>
        public static UnityModelAsyncRequest importAsync (string packageFileName)
        {
            var state = new ProcessState ();
            state.packageFileName = packageFileName;
            BradaLia.UnityInvoker.CreateInvokerInstance ();

            var request = new UnityModelAsyncRequest ();
            state.request = request;

            startAsyncImport (state);

            return request;
        }

        private static void startAsyncImport(ProcessState state)
        {
            Thread thread = new Thread (new ParameterizedThreadStart (readPackageDataRunner));
            thread.Start (state);
        }

        // 运行在一个单独的线程中, 所以不要调用 Unity 的 API
        private static void readPackageDataRunner(object args) {

            ProcessState state = args as ProcessState;
            try {
                // If any step here fails, the fields set after it stay null.
                state.unpackPath = Packager.unpack (state.packageFileName);

                state.jso = TinyJSON.JSON.Load (Utils.readText (state.unpackPath, "model.json"));
                state.meta = Meta.fromJson (state.jso ["meta"]);
                return;

            } catch (System.Exception e) {
                Debug.LogError (string.Format ("import package failed : {0}", e.ToString()));
                return;

            } finally {
                // This runs whether or not reading succeeded, so the request always completes.
                // When jso is left null, the main-thread step throws at its first lookup, logs the
                // error and marks the request done with no object.
                BradaLia.UnityInvoker.Invoke (startCreateGameObject, state);
            }
        }

        // Unity 3D 主线程中跑
        private static void startCreateGameObject(object args) {

            ProcessState state = args as ProcessState;
            GameObject go = null;
            
            try {

                UnityQualitySettings.fromJson (state.jso ["qualitySettings"]);

                var smrs = new Dictionary<Variant, SkinnedMeshRenderer> ();
                go = UnityComponent.fromJson (state.jso ["hierarchy"], state.unpackPath, ref smrs);
                attachBones (go, smrs);

                // The model is handed over inactive, and the caller activates it.
                go.SetActive (false);

                state.request.unityModelGameObject = go;
                return;

            } catch (Exception e) {
                Debug.LogError (string.Format ("import unity model failed : {0}", e.ToString()));
                // A tree built before the failure (e.g. a bone not found) is not left in the scene.
                if (go != null) {
                    GameObject.Destroy (go);
                }
            } finally {
                // Marks the request done after success or failure, and only after any object has
                // been stored on it.
                state.Done ();
            }
        }
}
