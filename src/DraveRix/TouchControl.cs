using UnityEngine;

namespace DraveRix
{
    /// <summary>
    /// Moves the content by touch while turned on: one finger drags it; two fingers drag it, pinch
    /// to scale it or twist to turn it about its up axis, whichever they start doing first. Each
    /// kind of change happens only if the content allows it. CurGesture is the gesture in progress.
    /// </summary>
    public class TouchControl : MonoBehaviour
    {
        public enum GestureControl
        {
            NoTouch,        // No finger on the screen, or touch control is off.
            OneMove,        // One finger.
            TwoWait,        // Two fingers whose gesture is not decided yet.
            TwoMove,        // Two fingers moving the same way.
            TwoRotate,      // Two fingers turning.
            TwoScale,       // Two fingers pinching or spreading.
            OutOfControl    // More than two fingers: nothing is changed.
        }

        // How far two fingers must go before their gesture is decided: pixels for a move or a
        // change of their distance, degrees for a turn of the line between them.
        private const float Two_Move_Threshold = 20f;
        private const float Two_Scale_Threshold = 20f;
        private const float Two_Rotate_Threshold = 10f;

        public static GestureControl CurGesture { get; private set; }

        private Transform m_Target;
        private bool m_Draggable;
        private bool m_Scalable;
        private bool m_Rotatable;
        private bool m_IsARKitMode;

        private Vector2 m_TwoStartPos0;
        private Vector2 m_TwoStartPos1;

        /// <summary>
        /// In ARKit mode the content slides on the horizontal plane through it and turns about the
        /// world up axis; otherwise it slides parallel to the screen and turns about its own up
        /// axis.
        /// </summary>
        public void TurnOn(Transform target, bool draggable, bool scalable, bool rotatable, bool isARKitMode)
        {
            m_Target = target;
            m_Draggable = draggable;
            m_Scalable = scalable;
            m_Rotatable = rotatable;
            m_IsARKitMode = isARKitMode;
            CurGesture = GestureControl.NoTouch;
        }

        public void TurnOff()
        {
            m_Target = null;
            CurGesture = GestureControl.NoTouch;
        }

        void Update()
        {
            if (m_Target == null || Camera.main == null)
            {
                CurGesture = GestureControl.NoTouch;
                return;
            }

            switch (Input.touchCount)
            {
                case 0:
                    CurGesture = GestureControl.NoTouch;
                    break;
                case 1:
                    OneFinger(Input.GetTouch(0));
                    break;
                case 2:
                    TwoFingers(Input.GetTouch(0), Input.GetTouch(1));
                    break;
                default:
                    CurGesture = GestureControl.OutOfControl;
                    break;
            }
        }

        private void OneFinger(Touch touch)
        {
            CurGesture = GestureControl.OneMove;
            if (m_Draggable && touch.phase == TouchPhase.Moved)
            {
                Drag(touch.position - touch.deltaPosition, touch.position);
            }
        }

        private void TwoFingers(Touch touch0, Touch touch1)
        {
            Vector2 prevPos0 = touch0.position - touch0.deltaPosition;
            Vector2 prevPos1 = touch1.position - touch1.deltaPosition;

            if (CurGesture != GestureControl.TwoWait && CurGesture != GestureControl.TwoMove &&
                CurGesture != GestureControl.TwoRotate && CurGesture != GestureControl.TwoScale)
            {
                CurGesture = GestureControl.TwoWait;
                m_TwoStartPos0 = touch0.position;
                m_TwoStartPos1 = touch1.position;
                return;
            }

            if (CurGesture == GestureControl.TwoWait)
            {
                CurGesture = DecideTwoFingerGesture(touch0.position, touch1.position);
            }

            switch (CurGesture)
            {
                case GestureControl.TwoMove:
                    if (m_Draggable)
                    {
                        Drag((prevPos0 + prevPos1) * 0.5f, (touch0.position + touch1.position) * 0.5f);
                    }
                    break;

                case GestureControl.TwoScale:
                    float prevDistance = Vector2.Distance(prevPos0, prevPos1);
                    if (m_Scalable && prevDistance > 0f)
                    {
                        m_Target.localScale = m_Target.localScale * (Vector2.Distance(touch0.position, touch1.position) / prevDistance);
                    }
                    break;

                case GestureControl.TwoRotate:
                    if (m_Rotatable)
                    {
                        Rotate(ScreenAngle(prevPos1 - prevPos0, touch1.position - touch0.position));
                    }
                    break;
            }
        }

        private GestureControl DecideTwoFingerGesture(Vector2 pos0, Vector2 pos1)
        {
            Vector2 move0 = pos0 - m_TwoStartPos0;
            Vector2 move1 = pos1 - m_TwoStartPos1;
            float distanceChange = Vector2.Distance(pos0, pos1) - Vector2.Distance(m_TwoStartPos0, m_TwoStartPos1);
            float angleChange = ScreenAngle(m_TwoStartPos1 - m_TwoStartPos0, pos1 - pos0);

            if (Mathf.Abs(distanceChange) > Two_Scale_Threshold)
            {
                return GestureControl.TwoScale;
            }
            if (Mathf.Abs(angleChange) > Two_Rotate_Threshold)
            {
                return GestureControl.TwoRotate;
            }
            if (move0.magnitude > Two_Move_Threshold && move1.magnitude > Two_Move_Threshold && Vector2.Dot(move0, move1) > 0f)
            {
                return GestureControl.TwoMove;
            }
            return GestureControl.TwoWait;
        }

        /// <summary>
        /// Moves the content so that the point under fromScreenPos goes under toScreenPos.
        /// </summary>
        private void Drag(Vector2 fromScreenPos, Vector2 toScreenPos)
        {
            Camera cam = Camera.main;
            Vector3 planeNormal = m_IsARKitMode ? Vector3.up : -cam.transform.forward;
            Vector3 fromPoint;
            Vector3 toPoint;
            if (ScreenPointOnPlane(cam, fromScreenPos, planeNormal, out fromPoint) &&
                ScreenPointOnPlane(cam, toScreenPos, planeNormal, out toPoint))
            {
                m_Target.position = m_Target.position + (toPoint - fromPoint);
            }
        }

        /// <summary>
        /// Turns the content by screenAngle degrees as the viewer sees it, counter-clockwise for a
        /// positive angle.
        /// </summary>
        private void Rotate(float screenAngle)
        {
            Vector3 axis = m_IsARKitMode ? Vector3.up : m_Target.up;
            // A positive turn about an axis pointing at the viewer looks clockwise to them.
            float angle = Vector3.Dot(axis, Camera.main.transform.forward) < 0f ? -screenAngle : screenAngle;
            m_Target.rotation = Quaternion.AngleAxis(angle, axis) * m_Target.rotation;
        }

        /// <summary>
        /// Where the ray through the screen point meets the plane through the content; false when
        /// the ray runs along the plane or away from it.
        /// </summary>
        private bool ScreenPointOnPlane(Camera cam, Vector2 screenPos, Vector3 planeNormal, out Vector3 point)
        {
            Ray ray = cam.ScreenPointToRay(new Vector3(screenPos.x, screenPos.y, 0f));
            float denominator = Vector3.Dot(ray.direction, planeNormal);
            point = Vector3.zero;
            if (Mathf.Abs(denominator) < 1e-5f)
            {
                return false;
            }
            float distance = Vector3.Dot(m_Target.position - ray.origin, planeNormal) / denominator;
            if (distance < 0f)
            {
                return false;
            }
            point = ray.origin + ray.direction * distance;
            return true;
        }

        /// <summary>
        /// Signed angle in degrees from one screen vector to another, counter-clockwise positive.
        /// </summary>
        private static float ScreenAngle(Vector2 from, Vector2 to)
        {
            return Mathf.Atan2(from.x * to.y - from.y * to.x, Vector2.Dot(from, to)) * Mathf.Rad2Deg;
        }
    }
}
