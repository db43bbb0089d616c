/*
 * Builds the GameObject tree for an SPP project config, with one root GameObject per chapter and a
 * node behaviour on every node. Build stores the config, forgets earlier roots and starts OnBuild,
 * which accepts only version "1" or "0.0.1" and hands over to Build_Ver_0_0_1. That sets
 * IsBuilding, waits for OnBuild_Ver_0_0_1 and then reports the roots to the completed handler.
 * Nodes are created one after another, depth first, each waiting for its behaviour's Init
 * coroutine before the next starts. Clear and the Unity destroy call stop the running build and
 * call Dispose on the created node behaviours so they release their assets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DraveRix;
using UnityEngine;

namespace DraveRix
{
    /// <summary>
    /// A class for building veldetor node manifests into Unity GameObjects.
    /// <para>Features:</para>
    /// <para>1.Loading config and files into Unity.</para>
    /// <para>2.Create widgets and others like textures, movie textures, meshes in Unity.</para>
    /// <para>3.Cache objects and files that may be used later.</para>
    /// </summary>
    public class SPPBuilder : MonoBehaviour
    {
        /// <summary>
        /// This class is used by external events.
        /// </summary>
        public class SPPBuildCompletedEventArgs : EventArgs
        {
            /// <summary>
            /// False unless set: the unsupported-version path sends a default instance, so there
            /// IsSuccessed is false and RootGameObjects is null.
            /// </summary>
            public bool IsSuccessed;
            public GameObject[] RootGameObjects;
        }

        /// <summary>
        /// Exception thrown when video widget init failed.
        /// </summary>
        public class VideoInitFailedException : Exception
        { }

        /// <summary>
        /// Exception thrown when create asset bundle failed.
        /// </summary>
        public class CreateBundleFailedException : Exception
        { }

        /// <summary>
        /// Indicate whether the builder is  building a new SPP.
        /// </summary>
        public bool IsBuilding { get; private set; }

        /// <summary>
        /// Set by Build and read by OnBuild and OnBuild_Ver_0_0_1 when they run.
        /// </summary>
        private SPPConfig sppc;

        /// <summary>
        /// One entry per chapter, added as each chapter starts building, so it can hold a partly
        /// built set while a build runs.
        /// </summary>
        private List<GameObject> rootGameObjects = new List<GameObject>();
        
        /// <summary>
        /// Gets root nodes of the whole structure.
        /// </summary>
        public GameObject[] RootGameObjects
        {
            // Returns null rather than an empty array when nothing has been built; each read
            // copies the list into a new array.
            get { return rootGameObjects.Count == 0 ? null : rootGameObjects.ToArray(); }
        }

        /// <summary>
        /// Build the specified config.
        /// </summary>
        /// <param name="config">Config.</param>
        /// <param name="completedHandler">Completed handler.</param>
        public void Build(SPPConfig config, EventHandler<SPPBuildCompletedEventArgs> completedHandler)
        {
            // Earlier roots are only dropped from the list, not destroyed or disposed; call Clear
            // before Build to dispose their node behaviours.
            sppc = config;
            rootGameObjects.Clear();
            StartCoroutine(OnBuild(completedHandler));
        }

        /// <summary>
        /// Clear the container.
        /// </summary>
        public void Clear()
        {
            // Must run before the list is cleared, because OnDestroy walks rootGameObjects to find
            // the behaviours to dispose; the GameObjects themselves stay in place.
            OnDestroy();
            rootGameObjects.Clear();
        }

        private IEnumerator OnBuild(EventHandler<SPPBuildCompletedEventArgs> completedHandler)
        {
            switch (sppc.Version)
            {
                // All "1" is "0.0.1" in different platforms as eyegui cannot adapt to use "." as symbol.
                case "1":
                case "0.0.1":
                    StartCoroutine(Build_Ver_0_0_1(completedHandler));
                    break;
                // Any other version logs an error when debug errors are enabled and completes at
                // once with a default, failed result.
                default:
                    if (Config.EnableDebugError()) { Debug.LogError("Sppc version isn't supported : " + sppc.Version); }
                    completedHandler(this, new SPPBuildCompletedEventArgs());
                    break;
            }
            yield return 0;
        }

        private IEnumerator Build_Ver_0_0_1(EventHandler<SPPBuildCompletedEventArgs> completedHandler)
        {
            // If this class have be partly building, then complete the event manually.
            if (rootGameObjects.Count != 0 && !IsBuilding)
            {
                completedHandler(
                    this,
                    new SPPBuildCompletedEventArgs()
                    {
                        IsSuccessed = true,
                        RootGameObjects = rootGameObjects.ToArray()
                    });
            }
            // Marks the build as running before any node is created; it goes back to false only
            // after the handler has been called.
            IsBuilding = true;

            yield return StartCoroutine(OnBuild_Ver_0_0_1());

            completedHandler(
                this,
                new SPPBuildCompletedEventArgs()
                {
                    IsSuccessed = true,
                    RootGameObjects = rootGameObjects.ToArray()
                });
            IsBuilding = false;
        }

        private IEnumerator OnBuild_Ver_0_0_1()
        {
            foreach (SPPChapter_Ver0_0_1 chapter in sppc.Project_Ver0_0_1.Chapters)
            {
                // Each chapter becomes a root GameObject named after it; the root is recorded
                // before its Init runs, so RootGameObjects already includes it mid-build.
                GameObject rootNode = new GameObject(chapter.Name);
                rootGameObjects.Add(rootNode);
                SPPChapterBehaviour chapterNode = rootNode.AddComponent<SPPChapterBehaviour>();
                yield return StartCoroutine(chapterNode.Init(chapter));
                foreach (SPPNode_Ver0_0_1 node in chapter.Nodes)
                {
                    // Top-level nodes are parented under the chapter behaviour, and each finishes
                    // together with its whole subtree before the next begins.
                    yield return StartCoroutine(CreateNode(chapterNode, node));
                }
            }
        }
        
        private IEnumerator CreateNode(SPPNodeBehaviour parentNodeBehaviour, SPPNode_Ver0_0_1 node)
        {
            GameObject go = new GameObject(node.Name);
            go.transform.SetParent(parentNodeBehaviour.transform);

            // The z coordinate is negated before it is applied; for example (1, 2, 3) becomes
            // local position (1, 2, -3).
            Vector3 fixedPosition = node.Position;
            fixedPosition.z = -fixedPosition.z;
            go.transform.localPosition = fixedPosition;
            // The node rotation is multiplied on the right by the quaternion (0, 0, 1, 0), a half
            // turn about z, and on the left by Euler(180, 180, 0).
            Quaternion fixedRotation = Quaternion.Euler(180, 180, 0) * (node.Rotation * new Quaternion(0,0,1,0));
            go.transform.localRotation = fixedRotation;
            go.transform.localScale = node.Scale;

            // The first matching node type decides which creator runs; a node of none of these
            // types gets only the transform set above and no behaviour.
            if (node is SPPVideo_Ver0_0_1)
            {
                yield return StartCoroutine(CreateVideoWidget(parentNodeBehaviour,
                    go, node as SPPVideo_Ver0_0_1));
            }
            else if (node is SPPAssetBundle_Ver0_0_1)
            {
                yield return StartCoroutine(CreateBundleNode(parentNodeBehaviour,
                    go, node as SPPAssetBundle_Ver0_0_1));
            }
            else if (node is SPPImage_Ver0_0_1)
            {
                yield return StartCoroutine(CreateImageNode(parentNodeBehaviour,
                           go, node as SPPImage_Ver0_0_1));
            }
            else if (node is SPPAudio_Ver0_0_1)
            {
                yield return StartCoroutine(CreateAudioNode(parentNodeBehaviour,
                           go, node as SPPAudio_Ver0_0_1));
            }
            else if (node is SPPText_Ver0_0_1)
            {
                yield return StartCoroutine(CreateTextNode(parentNodeBehaviour,
                           go, node as SPPText_Ver0_0_1));
            }
            else if (node is SPPButton_Ver0_0_1)
            {
                yield return StartCoroutine(CreateButtonNode(parentNodeBehaviour,
                           go, node as SPPButton_Ver0_0_1));
            }
            else if (node is SPPModel_Ver0_0_1)
            {
                yield return StartCoroutine(CreateModelNode(parentNodeBehaviour,
                    go, node as SPPModel_Ver0_0_1));
            }
            // Sub nodes are built recursively under the behaviour that the matching branch added,
            // depth first and in list order.
            SPPNodeBehaviour curNode = go.GetComponent<SPPNodeBehaviour>();
            foreach (SPPNode_Ver0_0_1 subNode in node.SubNodes)
            {

                yield return StartCoroutine(CreateNode(curNode, subNode));
            }
        }

        private IEnumerator CreateButtonNode(SPPNodeBehaviour parentNode, GameObject targetGO, SPPButton_Ver0_0_1 button)
        {
            SPPButtonBehaviour buttonBehaviour = targetGO.AddComponent<SPPButtonBehaviour>();
            parentNode.SubNodes.Add(buttonBehaviour);
            // Background must be built before Text: each creator appends to
            // buttonBehaviour.SubNodes, so Init finds the image at index 0 and the text at index
            // 1. If Background is not an image node or Text is not a text node, the as casts pass
            // null.
            yield return StartCoroutine(CreateNode(buttonBehaviour, button.Background));
            yield return StartCoroutine(CreateNode(buttonBehaviour, button.Text));
            yield return StartCoroutine(buttonBehaviour.Init(button,
                buttonBehaviour.SubNodes[0] as SPPImageBehaviour, buttonBehaviour.SubNodes[1] as SPPTextBehaviour));
        }

        private IEnumerator CreateTextNode(SPPNodeBehaviour parentNode, GameObject targetGO, SPPText_Ver0_0_1 text)
        {
            SPPTextBehaviour textBehaviour = targetGO.AddComponent<SPPTextBehaviour>();
            // Text nodes get the built-in Arial font loaded from Unity resources.
            textBehaviour.PreloadFont = Resources.GetBuiltinResource<Font>("Arial.ttf");
            parentNode.SubNodes.Add(textBehaviour);
            yield return StartCoroutine(textBehaviour.Init(text));
        }
        
        private IEnumerator CreateVideoWidget(SPPNodeBehaviour parentNode, GameObject targetGO,
            SPPVideo_Ver0_0_1 video)
        {
            SPPVideoBehaviour videoBehaviour = targetGO.AddComponent<SPPVideoBehaviour>();
            parentNode.SubNodes.Add(videoBehaviour);
            // Video Init runs synchronously; a false result ends this coroutine with
            // VideoInitFailedException instead of a yield.
            if (!videoBehaviour.Init(video))
            {
                throw new VideoInitFailedException();
            }
            yield return 0;
        }
        
        private IEnumerator CreateBundleNode(SPPNodeBehaviour parentNode, GameObject targetGO,
            SPPAssetBundle_Ver0_0_1 bundle)
        {
            // As in every creator, the behaviour joins the parent's SubNodes before its Init runs,
            // so the parent's Show reaches it even if loading fails.
            SPPAssetBundleBehaviour bundleBehaviour = targetGO.AddComponent<SPPAssetBundleBehaviour>();
            parentNode.SubNodes.Add(bundleBehaviour);

            yield return StartCoroutine(bundleBehaviour.Init(this, bundle));
        }

        private IEnumerator CreateImageNode(SPPNodeBehaviour parentNode, GameObject targetGO, SPPImage_Ver0_0_1 image)
        {
            SPPImageBehaviour imageBehaviour = targetGO.AddComponent<SPPImageBehaviour>();
            parentNode.SubNodes.Add(imageBehaviour);
            yield return StartCoroutine(imageBehaviour.Init(image));
        }

        private IEnumerator CreateAudioNode(SPPNodeBehaviour parentNode, GameObject targetGO, SPPAudio_Ver0_0_1 audio)
        {
            SPPAudioBehaviour audioBehaviour = targetGO.AddComponent<SPPAudioBehaviour>();
            parentNode.SubNodes.Add(audioBehaviour);
            yield return StartCoroutine(audioBehaviour.Init(audio));
        }


        private IEnumerator CreateModelNode(SPPNodeBehaviour parentNode, GameObject targetGO, SPPModel_Ver0_0_1 model)
        {
            SPPModelBehaviour modelBehaviour = targetGO.AddComponent<SPPModelBehaviour>();
            parentNode.SubNodes.Add(modelBehaviour);
            yield return StartCoroutine(modelBehaviour.Init(model));
        }
        
        private void OnDestroy()
        {
            // Stops every coroutine of this builder, including a build in progress, then disposes
            // the node behaviours under each root. GetComponentsInChildren is called without
            // includeInactive, so only behaviours on active GameObjects are disposed.
            StopAllCoroutines();
            foreach (GameObject go in rootGameObjects)
            {
                SPPNodeBehaviour[] nodes = go.transform.GetComponentsInChildren<SPPNodeBehaviour>();
                for(int i = 0; i < nodes.Length; i++)
                {
                    nodes[i].Dispose();
                }
            }
        }
    }
}
