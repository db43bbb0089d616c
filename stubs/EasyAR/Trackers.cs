// Stand-in for the EasyAR SDK: the AR camera (which reports found/lost targets and decoded codes),
// the image tracker, the cloud recognizer and the QR code scanner. What the camera "sees" is told by
// the player through EasyAR.Device.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace EasyAR
{
    public class ARCameraBaseBehaviour : MonoBehaviour
    {
        public event Action<ARCameraBaseBehaviour, TargetAbstractBehaviour, Target> TargetFound;
        public event Action<ARCameraBaseBehaviour, TargetAbstractBehaviour, Target> TargetLost;
        /// <summary>Text decoded from a code in front of the camera while a scanner scans.</summary>
        public event Action<ARCameraBaseBehaviour, string> TextMessage;

        /// <summary>Whether the camera image is drawn as the background.</summary>
        public bool RenderReality { get; set; } = true;

        public ARCameraBaseBehaviour()
        {
            ARBuilder.Instance.Register(this);
        }

        internal void RaiseTargetFound(TargetAbstractBehaviour behaviour, Target target)
        {
            if (TargetFound != null)
            {
                TargetFound(this, behaviour, target);
            }
        }

        internal void RaiseTargetLost(TargetAbstractBehaviour behaviour, Target target)
        {
            if (TargetLost != null)
            {
                TargetLost(this, behaviour, target);
            }
        }

        internal void RaiseTextMessage(string text)
        {
            if (TextMessage != null)
            {
                TextMessage(this, text);
            }
        }
    }

    public class ImageTrackerBaseBehaviour : DeviceUserAbstractBehaviour
    {
        private readonly List<ImageTargetBaseBehaviour> m_Loaded = new List<ImageTargetBaseBehaviour>();

        internal bool IsTracking { get; private set; }

        /// <summary>The targets loaded into this tracker (destroyed ones dropped).</summary>
        internal List<ImageTargetBaseBehaviour> LoadedTargets
        {
            get
            {
                m_Loaded.RemoveAll(t => t == null);
                return m_Loaded;
            }
        }

        public bool StartTrack()
        {
            IsTracking = true;
            return true;
        }

        /// <summary>Stops tracking; targets found so far count as not found any more.</summary>
        public bool StopTrack()
        {
            IsTracking = false;
            foreach (ImageTargetBaseBehaviour target in LoadedTargets)
            {
                target.IsFound = false;
            }
            return true;
        }

        /// <summary>
        /// Loads the target's image (the file named in SetupWithImage) and raises the target's
        /// TargetLoad with whether it loaded: it does when the file exists and is not empty.
        /// </summary>
        public bool LoadImageTargetBehaviour(ImageTargetBaseBehaviour behaviour)
        {
            bool status = File.Exists(behaviour.ImagePath) && new FileInfo(behaviour.ImagePath).Length > 0;
            if (status && !m_Loaded.Contains(behaviour))
            {
                m_Loaded.Add(behaviour);
            }
            behaviour.RaiseTargetLoad(this, status);
            return status;
        }

        internal void Unload(ImageTargetBaseBehaviour behaviour)
        {
            if (m_Loaded.Remove(behaviour))
            {
                behaviour.RaiseTargetUnload(this, true);
            }
        }
    }

    public class CloudRecognizerBaseBehaviour : DeviceUserAbstractBehaviour
    {
        public enum Status
        {
            Detected,
        }

        public string Server;
        public string Key;
        public string Secret;

        /// <summary>Raised for each answer of the cloud, with the targets it recognised.</summary>
        public event Action<CloudRecognizerBaseBehaviour, Status, List<ImageTarget>> CloudUpdate;

        internal bool IsDetecting { get; private set; }

        public bool StartDetect()
        {
            IsDetecting = true;
            return true;
        }

        public bool StopDetect()
        {
            IsDetecting = false;
            return true;
        }

        internal void RaiseCloudUpdate(Status status, List<ImageTarget> targets)
        {
            if (CloudUpdate != null)
            {
                CloudUpdate(this, status, targets);
            }
        }
    }

    public class QRCodeScannerBaseBehaviour : DeviceUserAbstractBehaviour
    {
        internal bool IsScanning { get; private set; }

        /// <summary>Starts decoding codes; decoded text reaches the AR cameras' TextMessage.</summary>
        public bool StartScan()
        {
            IsScanning = true;
            return true;
        }

        public bool StopScan()
        {
            IsScanning = false;
            return true;
        }
    }
}
