// Stand-in for the EasyAR SDK: devices (the camera) and the behaviours that use a device (image
// tracker, cloud recognizer, QR code scanner). A user raises WorkStart once it has started and a
// device runs.
using System;
using UnityEngine;

namespace EasyAR
{
    public class DeviceAbstractBehaviour : MonoBehaviour
    {
        /// <summary>Raised when the device has been asked to start, with whether it started.</summary>
        public event Action<DeviceAbstractBehaviour, bool> DeviceStart;

        internal bool IsRunning { get; set; }

        public DeviceAbstractBehaviour()
        {
            ARBuilder.Instance.Register(this);
        }

        internal void RaiseDeviceStart(bool started)
        {
            if (DeviceStart != null)
            {
                DeviceStart(this, started);
            }
            if (started)
            {
                foreach (DeviceUserAbstractBehaviour user in ARBuilder.Instance.DeviceUsers.ToArray())
                {
                    user.OnDeviceRunning(this);
                }
            }
        }
    }

    public class DeviceUserAbstractBehaviour : MonoBehaviour
    {
        /// <summary>Raised when this user starts working on a running device.</summary>
        public event Action<DeviceUserAbstractBehaviour, DeviceAbstractBehaviour> WorkStart;

        private bool m_Started;

        public DeviceUserAbstractBehaviour()
        {
            ARBuilder.Instance.Register(this);
        }

        protected virtual void Start()
        {
            m_Started = true;
            foreach (DeviceAbstractBehaviour device in ARBuilder.Instance.Devices.ToArray())
            {
                if (device.IsRunning)
                {
                    OnDeviceRunning(device);
                }
            }
        }

        internal void OnDeviceRunning(DeviceAbstractBehaviour device)
        {
            if (m_Started && WorkStart != null)
            {
                WorkStart(this, device);
            }
        }
    }

    public class CameraDeviceBaseBehaviour : DeviceAbstractBehaviour
    {
        public enum DeviceType
        {
            Back,
            Front,
        }

        /// <summary>Which camera is used (Back at first); a change takes effect on the next OpenAndStart.</summary>
        public DeviceType CameraDeviceType { get; set; }

        /// <summary>Opens the camera of CameraDeviceType and starts it, unless it runs; raises DeviceStart.</summary>
        public void OpenAndStart()
        {
            if (!IsRunning)
            {
                IsRunning = true;
                RaiseDeviceStart(true);
            }
        }

        public void Close()
        {
            IsRunning = false;
        }
    }
}
