// Stand-in for the EasyAR SDK: targets (what the camera can recognise) and the behaviours that carry
// them in the scene. An image target is set up from an image file; the tracker that loads it reads
// that file. Found/lost come from the player through EasyAR.Device.
using System;
using System.Threading;
using UnityEngine;

namespace EasyAR
{
    public enum StorageType
    {
        /// <summary>The path is an absolute file path.</summary>
        Absolute,
    }

    public abstract class Target
    {
        private static int s_NextId;

        protected Target(string name)
        {
            Id = Interlocked.Increment(ref s_NextId);
            Name = name;
        }

        public int Id { get; private set; }

        public string Name { get; private set; }
    }

    public class ImageTarget : Target, IDisposable
    {
        internal ImageTarget(string name, string metaData)
            : base(name)
        {
            MetaData = metaData;
        }

        /// <summary>The target's meta data as the cloud stores it (Base64 text).</summary>
        public string MetaData { get; private set; }

        /// <summary>Nothing to free: the target holds no native data here.</summary>
        public void Dispose()
        {
        }
    }

    public class TargetAbstractBehaviour : MonoBehaviour
    {
        public event Action<TargetAbstractBehaviour> TargetFound;
        public event Action<TargetAbstractBehaviour> TargetLost;

        /// <summary>Set by the caller; src turns it off and shows its content itself.</summary>
        public bool GameObjectActiveControl = true;

        internal bool IsFound { get; set; }

        internal void RaiseTargetFound()
        {
            IsFound = true;
            if (TargetFound != null)
            {
                TargetFound(this);
            }
        }

        internal void RaiseTargetLost()
        {
            IsFound = false;
            if (TargetLost != null)
            {
                TargetLost(this);
            }
        }
    }

    public class ImageTargetBaseBehaviour : TargetAbstractBehaviour
    {
        public event Action<ImageTargetBaseBehaviour, ImageTrackerBaseBehaviour, bool> TargetLoad;
        public event Action<ImageTargetBaseBehaviour, ImageTrackerBaseBehaviour, bool> TargetUnload;

        /// <summary>Set by the caller; src turns it off and loads the target into the trackers itself.</summary>
        public bool ActiveTargetOnStart = true;

        /// <summary>The target made by SetupWithImage; null before.</summary>
        public ImageTarget Target { get; private set; }

        public Vector2 Size { get; private set; }

        internal string ImagePath { get; private set; }

        /// <summary>
        /// Sets the target up from an image file. The file itself is read when a tracker loads the
        /// target. False when no path is given.
        /// </summary>
        public bool SetupWithImage(string path, StorageType storageType, string name, Vector2 size)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            // Absolute is the only storage: the path is used as given.
            ImagePath = path;
            Size = size;
            Target = new ImageTarget(name, null);
            return true;
        }

        protected virtual void Awake()
        {
        }

        /// <summary>Unloads the target from every tracker that holds it.</summary>
        protected virtual void OnDestroy()
        {
            foreach (ImageTrackerBaseBehaviour tracker in ARBuilder.Instance.ImageTrackerBehaviours.ToArray())
            {
                tracker.Unload(this);
            }
            IsFound = false;
        }

        internal void RaiseTargetLoad(ImageTrackerBaseBehaviour tracker, bool status)
        {
            if (TargetLoad != null)
            {
                TargetLoad(this, tracker, status);
            }
        }

        internal void RaiseTargetUnload(ImageTrackerBaseBehaviour tracker, bool status)
        {
            if (TargetUnload != null)
            {
                TargetUnload(this, tracker, status);
            }
        }
    }
}
