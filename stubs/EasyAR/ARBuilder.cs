// Stand-in for the EasyAR SDK: the AR builder that holds the scene's AR cameras, image trackers,
// camera devices and their users. No camera, tracker or cloud runs here; the player program plays
// the camera through EasyAR.Device.
using System.Collections.Generic;

namespace EasyAR
{
    public class ARBuilder
    {
        private static ARBuilder s_Instance;
        public static ARBuilder Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new ARBuilder();
                }
                return s_Instance;
            }
        }

        private readonly List<ImageTrackerBaseBehaviour> m_ImageTrackerBehaviours = new List<ImageTrackerBaseBehaviour>();
        private readonly List<ARCameraBaseBehaviour> m_ARCameraBehaviours = new List<ARCameraBaseBehaviour>();
        private readonly List<DeviceAbstractBehaviour> m_Devices = new List<DeviceAbstractBehaviour>();
        private readonly List<DeviceUserAbstractBehaviour> m_DeviceUsers = new List<DeviceUserAbstractBehaviour>();

        /// <summary>
        /// The image trackers of the scene (destroyed ones are dropped). The same list object is
        /// handed out on every read.
        /// </summary>
        public List<ImageTrackerBaseBehaviour> ImageTrackerBehaviours
        {
            get { return Live(m_ImageTrackerBehaviours); }
        }

        public List<ARCameraBaseBehaviour> ARCameraBehaviours
        {
            get { return Live(m_ARCameraBehaviours); }
        }

        internal List<DeviceAbstractBehaviour> Devices
        {
            get { return Live(m_Devices); }
        }

        internal List<DeviceUserAbstractBehaviour> DeviceUsers
        {
            get { return Live(m_DeviceUsers); }
        }

        // Destroyed behaviours are dropped; the same list object is handed out on every read.
        private static List<T> Live<T>(List<T> list) where T : UnityEngine.Object
        {
            list.RemoveAll(b => b == null);
            return list;
        }

        /// <summary>Starts the AR camera: opens and starts every camera device of the scene.</summary>
        public void Start()
        {
            foreach (DeviceAbstractBehaviour device in Devices.ToArray())
            {
                CameraDeviceBaseBehaviour camera = device as CameraDeviceBaseBehaviour;
                if (camera != null)
                {
                    camera.OpenAndStart();
                }
            }
        }

        // Behaviours register themselves when they are created, whatever Awake their subclass has.
        internal void Register(object behaviour)
        {
            if (behaviour is ImageTrackerBaseBehaviour)
            {
                m_ImageTrackerBehaviours.Add((ImageTrackerBaseBehaviour)behaviour);
            }
            if (behaviour is ARCameraBaseBehaviour)
            {
                m_ARCameraBehaviours.Add((ARCameraBaseBehaviour)behaviour);
            }
            if (behaviour is DeviceAbstractBehaviour)
            {
                m_Devices.Add((DeviceAbstractBehaviour)behaviour);
            }
            if (behaviour is DeviceUserAbstractBehaviour)
            {
                m_DeviceUsers.Add((DeviceUserAbstractBehaviour)behaviour);
            }
        }
    }
}
