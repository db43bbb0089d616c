// Stand-in for the Unity ARKit plugin (namespace UnityEngine.XR.iOS): the ARKit camera, plane and
// hit-test behaviours and the session interface. There is no ARKit here: the behaviours hold what
// they are given and track nothing.
namespace UnityEngine.XR.iOS
{
    /// <summary>The behaviour that draws the ARKit camera image.</summary>
    public class UnityARCameraBehaviour : MonoBehaviour
    {
    }

    /// <summary>The behaviour that runs the ARKit session for the scene camera.</summary>
    public class UnityARCameraManager : MonoBehaviour
    {
    }

    /// <summary>Shows ARKit's point cloud as particles.</summary>
    public class PointCloudParticle : MonoBehaviour
    {
    }

    /// <summary>Places a copy of the plane prefab on each plane ARKit detects.</summary>
    public class UnityARGeneratePlane : MonoBehaviour
    {
        private GameObject m_PlanePrefab;

        public void SetPlanePrefab(GameObject prefab)
        {
            m_PlanePrefab = prefab;
        }
    }

    /// <summary>Moves its object to where a touch hits a detected plane.</summary>
    public class UnityARHitTest : MonoBehaviour
    {
    }

    /// <summary>The native ARKit session.</summary>
    public class UnityARSessionNativeInterface
    {
    }
}
