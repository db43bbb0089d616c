// Stand-in for the Unity player loop: the scene's objects, script messages (Awake, OnEnable, Start,
// FixedUpdate, Update, animation events, LateUpdate, OnPreRender, OnRenderImage, OnPostRender,
// OnDisable, OnDestroy), coroutines and end-of-frame destroys. The player program and the tests
// drive it frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class UnityPlayer
    {
        internal enum WaitKind
        {
            NextFrame,
            Seconds,
            EndOfFrame,
            Coroutine,
            Condition
        }

        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<Object> s_PendingDestroy = new List<Object>();
        private static readonly Dictionary<string, MethodInfo> s_MessageCache = new Dictionary<string, MethodInfo>();
        private static readonly Dictionary<Camera, RenderTexture[]> s_CameraTextures = new Dictionary<Camera, RenderTexture[]>();
        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        private static double s_LastFrameTime;

        /// <summary>Seconds since the player started, from the wall clock.</summary>
        internal static double RealTime
        {
            get { return s_Clock.Elapsed.TotalSeconds; }
        }

        // ---- frame loop ----

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            double now = RealTime;
            Time.BeginFrame((float)(now - s_LastFrameTime));
            s_LastFrameTime = now;

            List<MonoBehaviour> behaviours = LiveBehaviours();
            foreach (MonoBehaviour mb in behaviours)
            {
                RunStart(mb);
            }

            // FixedUpdate runs exactly once per frame in this stub, between the Start pass and
            // Update. Unity runs it zero or more times a frame to keep pace with its fixed
            // timestep, so code counting fixed steps sees a different number here.
            foreach (MonoBehaviour mb in LiveBehaviours())
            {
                if (Runnable(mb))
                {
                    RunStart(mb);
                    CallMessage(mb, "FixedUpdate");
                }
            }

            foreach (MonoBehaviour mb in LiveBehaviours())
            {
                if (Runnable(mb))
                {
                    RunStart(mb);
                    CallMessage(mb, "Update");
                }
            }

            ResumeCoroutines(WaitKind.NextFrame);

            foreach (Animation anim in FindSceneObjects(typeof(Animation)))
            {
                anim.SendDueEvents();
            }

            foreach (MonoBehaviour mb in LiveBehaviours())
            {
                if (Runnable(mb))
                {
                    CallMessage(mb, "LateUpdate");
                }
            }

            foreach (Camera cam in Camera.allCameras)
            {
                RenderCamera(cam);
            }

            ResumeCoroutines(WaitKind.EndOfFrame);
            // Delayed destroys happen here, after the camera pass and the end-of-frame coroutines.
            // Unity finishes such destroys after the update loop but before rendering. In this
            // stub, OnPreRender, OnRenderImage and OnPostRender still run on scripts that were
            // destroyed earlier in the frame.
            DestroyPending();
            Input.EndFrame();
        }

        /// <summary>Runs n frames, about one per 10 ms of wall time.</summary>
        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                PacedFrame();
            }
        }

        private static void PacedFrame()
        {
            double start = RealTime;
            Frame();
            int rest = (int)((0.010 - (RealTime - start)) * 1000.0);
            if (rest > 0)
            {
                Thread.Sleep(rest);
            }
        }

        /// <summary>
        /// Runs frames (about one per 10 ms of wall time) until cond is true or the timeout passes;
        /// returns whether cond became true.
        /// </summary>
        public static bool FramesUntil(Func<bool> cond, double timeoutSeconds)
        {
            double end = RealTime + timeoutSeconds;
            while (true)
            {
                if (cond())
                {
                    return true;
                }
                if (RealTime > end)
                {
                    return false;
                }
                PacedFrame();
            }
        }

        /// <summary>UnitySendMessage from the native side: a message to the active GameObject of that name.</summary>
        public static void SendMessage(string gameObjectName, string method, string arg)
        {
            GameObject go = GameObject.Find(gameObjectName);
            if (go == null)
            {
                Debug.LogError("SendMessage: object " + gameObjectName + " not found!");
                return;
            }
            go.SendMessage(method, arg, SendMessageOptions.RequireReceiver);
        }

        /// <summary>
        /// A tap on the collider of the active GameObject of that name: OnMouseDown, OnMouseUp,
        /// OnMouseUpAsButton. Returns false when there is no such object with a collider.
        /// </summary>
        public static bool Click(string gameObjectName)
        {
            foreach (GameObject go in SceneGameObjects())
            {
                if (go.name == gameObjectName && go.activeInHierarchy)
                {
                    Collider col = go.GetComponent<Collider>();
                    if (col != null && col.enabled)
                    {
                        // Unity sends these messages over separate frames as a pointer goes down
                        // and up over the collider, and sends OnMouseUpAsButton only when the
                        // release is over the same collider. In this stub, all three run in this
                        // one call, with no pointer position or raycast.
                        SendMessageTo(go, "OnMouseDown", null);
                        SendMessageTo(go, "OnMouseUp", null);
                        SendMessageTo(go, "OnMouseUpAsButton", null);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>Destroys every object of the scene at once and clears the loop's queues (between tests).</summary>
        public static void Reset()
        {
            foreach (GameObject go in new List<GameObject>(s_GameObjects))
            {
                if (go && go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            s_GameObjects.Clear();
            s_Coroutines.Clear();
            s_PendingDestroy.Clear();
            s_CameraTextures.Clear();
            Input.ResetInput();
        }

        // ---- scene registry ----

        internal static void Register(GameObject go)
        {
            s_GameObjects.Add(go);
        }

        internal static List<GameObject> SceneGameObjects()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in s_GameObjects)
            {
                if (!go.m_Destroyed && go.IsInScene)
                {
                    list.Add(go);
                }
            }
            return list;
        }

        internal static IEnumerable<Object> FindSceneObjects(Type type)
        {
            foreach (GameObject go in SceneGameObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (!c.m_Destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        private static List<MonoBehaviour> LiveBehaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in SceneGameObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.m_Components)
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb.m_Destroyed)
                    {
                        list.Add(mb);
                    }
                }
            }
            return list;
        }

        private static bool Runnable(MonoBehaviour mb)
        {
            return !mb.m_Destroyed && mb.enabled && mb.m_Awoken && mb.m_GameObject.activeInHierarchy;
        }

        private static void RunStart(MonoBehaviour mb)
        {
            if (!mb.m_Started && Runnable(mb))
            {
                mb.m_Started = true;
                CallMessage(mb, "Start");
            }
        }

        // ---- activation ----

        internal static void OnComponentAdded(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                ApplyState(mb, c.m_GameObject.activeInHierarchy);
            }
        }

        internal static void RefreshActivation(GameObject go)
        {
            if (go.m_Destroyed)
            {
                return;
            }
            bool active = go.activeInHierarchy;
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                {
                    ApplyState(mb, active && go.activeInHierarchy);
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                RefreshActivation(child.gameObject);
            }
        }

        internal static void RefreshBehaviour(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb != null && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
            {
                ApplyState(mb, true);
            }
        }

        private static void ApplyState(MonoBehaviour mb, bool goActive)
        {
            if (mb.m_Destroyed)
            {
                return;
            }
            if (goActive)
            {
                if (!mb.m_Awoken)
                {
                    mb.m_Awoken = true;
                    CallMessage(mb, "Awake");
                    if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy)
                    {
                        return;
                    }
                }
                if (mb.enabled && !mb.m_EnableCalled)
                {
                    mb.m_EnableCalled = true;
                    CallMessage(mb, "OnEnable");
                }
                else if (!mb.enabled && mb.m_EnableCalled)
                {
                    mb.m_EnableCalled = false;
                    CallMessage(mb, "OnDisable");
                }
            }
            else
            {
                if (mb.m_EnableCalled)
                {
                    mb.m_EnableCalled = false;
                    CallMessage(mb, "OnDisable");
                }
                // Deactivating a GameObject stops the coroutines of its scripts.
                StopCoroutines(mb, null);
            }
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj)
        {
            if (!s_PendingDestroy.Contains(obj))
            {
                s_PendingDestroy.Add(obj);
            }
        }

        private static void DestroyPending()
        {
            while (s_PendingDestroy.Count > 0)
            {
                Object[] pending = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object obj in pending)
                {
                    DestroyNow(obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            if (go != null)
            {
                go.transform.DetachFromParent();
                DestroyTree(go);
                return;
            }
            Component c = obj as Component;
            if (c != null)
            {
                TearDown(c);
                c.m_GameObject.m_Components.Remove(c);
                return;
            }
            obj.m_Destroyed = true;
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && mb.m_EnableCalled && !mb.m_Destroyed)
                {
                    mb.m_EnableCalled = false;
                    CallMessage(mb, "OnDisable");
                }
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                TearDown(c);
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                DestroyTree(child.gameObject);
            }
            go.m_Destroyed = true;
            s_GameObjects.Remove(go);
        }

        private static void TearDown(Component c)
        {
            if (c.m_Destroyed)
            {
                return;
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                if (mb.m_EnableCalled)
                {
                    mb.m_EnableCalled = false;
                    CallMessage(mb, "OnDisable");
                }
                StopCoroutines(mb, null);
                if (mb.m_Awoken)
                {
                    CallMessage(mb, "OnDestroy");
                }
            }
            c.m_Destroyed = true;
        }

        // ---- messages ----

        private static MethodInfo FindMethod(Type type, string name, Type[] parameters)
        {
            string key = type.AssemblyQualifiedName + "|" + name + "|" + parameters.Length;
            lock (s_MessageCache)
            {
                MethodInfo cached;
                if (s_MessageCache.TryGetValue(key, out cached))
                {
                    return cached;
                }
            }
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
            }
            lock (s_MessageCache)
            {
                s_MessageCache[key] = found;
            }
            return found;
        }

        /// <summary>Calls a script message without parameters; an IEnumerator result runs as a coroutine.</summary>
        internal static void CallMessage(MonoBehaviour mb, string name)
        {
            MethodInfo method = FindMethod(mb.GetType(), name, Type.EmptyTypes);
            if (method != null)
            {
                Invoke(mb, method, null);
            }
        }

        private static void Invoke(MonoBehaviour mb, MethodInfo method, object[] args)
        {
            try
            {
                object result = method.Invoke(mb, args);
                IEnumerator routine = result as IEnumerator;
                if (routine != null)
                {
                    StartCoroutine(mb, routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>The method a message of that name reaches: one parameter taking value, else none.</summary>
        private static MethodInfo FindMessageMethod(Type type, string name, object value)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                MethodInfo none = null;
                MethodInfo one = null;
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0)
                    {
                        none = m;
                    }
                    else if (ps.Length == 1 && Accepts(ps[0].ParameterType, value))
                    {
                        one = m;
                    }
                }
                if (value != null && one != null)
                {
                    return one;
                }
                if (none != null)
                {
                    return none;
                }
                if (one != null)
                {
                    return one;
                }
            }
            return null;
        }

        private static bool Accepts(Type parameterType, object value)
        {
            if (value == null)
            {
                return !parameterType.IsValueType || Nullable.GetUnderlyingType(parameterType) != null;
            }
            return parameterType.IsInstanceOfType(value);
        }

        /// <summary>Sends a message to every script of an active GameObject; true when one received it.</summary>
        internal static bool SendMessageTo(GameObject go, string methodName, object value)
        {
            if (go == null || !go.activeInHierarchy)
            {
                return false;
            }
            bool received = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed)
                {
                    continue;
                }
                MethodInfo method = FindMessageMethod(mb.GetType(), methodName, value);
                if (method == null)
                {
                    continue;
                }
                received = true;
                object[] args = method.GetParameters().Length == 0 ? null : new object[] { value };
                Invoke(mb, method, args);
            }
            return received;
        }

        // ---- cameras ----

        /// <summary>
        /// One camera's image-effect pass: OnPreRender on its scripts, the OnRenderImage chain from a
        /// frame texture to the camera's target (or a screen texture), then OnPostRender.
        /// </summary>
        private static void RenderCamera(Camera cam)
        {
            if (!cam.enabled || !cam.gameObject.activeInHierarchy)
            {
                return;
            }
            List<MonoBehaviour> scripts = new List<MonoBehaviour>();
            foreach (Component c in cam.gameObject.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && Runnable(mb))
                {
                    scripts.Add(mb);
                }
            }
            foreach (MonoBehaviour mb in scripts)
            {
                CallMessage(mb, "OnPreRender");
            }

            Type[] imageArgs = new Type[] { typeof(RenderTexture), typeof(RenderTexture) };
            List<KeyValuePair<MonoBehaviour, MethodInfo>> effects = new List<KeyValuePair<MonoBehaviour, MethodInfo>>();
            foreach (MonoBehaviour mb in scripts)
            {
                MethodInfo m = FindMethod(mb.GetType(), "OnRenderImage", imageArgs);
                if (m != null && Runnable(mb))
                {
                    effects.Add(new KeyValuePair<MonoBehaviour, MethodInfo>(mb, m));
                }
            }
            if (effects.Count > 0)
            {
                RenderTexture[] textures = CameraTextures(cam);
                RenderTexture final = cam.targetTexture != null ? cam.targetTexture : textures[2];
                RenderTexture source = textures[0];
                for (int i = 0; i < effects.Count; i++)
                {
                    RenderTexture dest = i == effects.Count - 1 ? final : (source == textures[0] ? textures[1] : textures[0]);
                    Invoke(effects[i].Key, effects[i].Value, new object[] { source, dest });
                    source = dest;
                }
            }

            foreach (MonoBehaviour mb in scripts)
            {
                if (Runnable(mb))
                {
                    CallMessage(mb, "OnPostRender");
                }
            }
        }

        private static RenderTexture[] CameraTextures(Camera cam)
        {
            RenderTexture[] textures;
            if (!s_CameraTextures.TryGetValue(cam, out textures) || textures[0].width != Screen.width || textures[0].height != Screen.height)
            {
                textures = new RenderTexture[3];
                for (int i = 0; i < 3; i++)
                {
                    textures[i] = new RenderTexture(Screen.width, Screen.height, 24);
                }
                s_CameraTextures[cam] = textures;
            }
            return textures;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                return null;
            }
            if (owner == null || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (owner == null ? "" : owner.name) + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.m_Owner = owner;
            co.m_Routine = routine;
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        /// <summary>Stops the owner's coroutines running that routine, or all of them when routine is null.</summary>
        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (ReferenceEquals(co.m_Owner, owner) && !co.m_Done && (routine == null || co.m_Routine == routine))
                {
                    co.m_Stopped = true;
                    co.m_Done = true;
                    s_Coroutines.Remove(co);
                }
            }
        }

        private static void Step(Coroutine co)
        {
            co.m_StepFrame = Time.frameCount;
            if (co.m_Owner.m_Destroyed || !co.m_Owner.m_GameObject.activeInHierarchy)
            {
                Finish(co);
                return;
            }
            bool more;
            try
            {
                more = co.m_Routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Finish(co);
                return;
            }
            if (!more || co.m_Stopped)
            {
                Finish(co);
                return;
            }
            SetWait(co, co.m_Routine.Current);
        }

        private static void Finish(Coroutine co)
        {
            co.m_Done = true;
            s_Coroutines.Remove(co);
        }

        private static void SetWait(Coroutine co, object current)
        {
            co.m_WaitOn = current as Coroutine;
            co.m_WaitFor = current as CustomYieldInstruction;
            if (current is WaitForSeconds)
            {
                co.m_WaitKind = WaitKind.Seconds;
                // Game seconds, as in Unity: Time.timeScale (as it is now) shortens or stretches the wait.
                co.m_ResumeAt = RealTime + ((WaitForSeconds)current).m_Seconds / Time.timeScale;
            }
            else if (current is WaitForEndOfFrame)
            {
                co.m_WaitKind = WaitKind.EndOfFrame;
            }
            else if (co.m_WaitOn != null)
            {
                co.m_WaitKind = WaitKind.Coroutine;
            }
            else if (co.m_WaitFor != null)
            {
                // WWW: waited for until it is done.
                co.m_WaitKind = WaitKind.Condition;
            }
            else
            {
                // null or a number: the next frame.
                co.m_WaitKind = WaitKind.NextFrame;
            }
        }

        private static bool Ready(Coroutine co)
        {
            switch (co.m_WaitKind)
            {
                // SetWait gives a NextFrame wait to null and to any yielded object it does not
                // recognise, and such a wait is always ready here. Unity resumes a yielded
                // WaitForFixedUpdate after the fixed step, whereas this stub resumes it in the
                // next frame's pass after Update, the same as null.
                case WaitKind.NextFrame:
                    return true;
                case WaitKind.Seconds:
                    // The wait is measured against the wall clock, with its end fixed at the
                    // moment of the yield. Unity measures WaitForSeconds in scaled game time, so a
                    // timeScale change during the wait, including a pause at 0, alters the wait
                    // there but not here.
                    return RealTime >= co.m_ResumeAt;
                case WaitKind.Coroutine:
                    return co.m_WaitOn.m_Done && !co.m_WaitOn.m_Stopped;
                case WaitKind.Condition:
                    return !co.m_WaitFor.keepWaiting;
                default:
                    return false;
            }
        }

        private static void ResumeCoroutines(WaitKind phase)
        {
            int frame = Time.frameCount;
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done)
                {
                    continue;
                }
                bool due;
                if (phase == WaitKind.EndOfFrame)
                {
                    due = co.m_WaitKind == WaitKind.EndOfFrame;
                }
                else
                {
                    due = co.m_WaitKind != WaitKind.EndOfFrame && co.m_StepFrame < frame && Ready(co);
                }
                if (due)
                {
                    Step(co);
                }
            }
        }
    }
}
