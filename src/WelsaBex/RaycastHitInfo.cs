/*
 * Casts one physics ray, either from the mouse through the main camera or from a given origin and
 * direction, and exposes the stored RaycastHit through read-only properties. BuildRayHitInfo must
 * be called to refresh the result. Each property returns a fixed fallback whenever the stored hit
 * has no collider, which is also the state before the first call.
 */
using UnityEngine;
using System;

namespace WelsaBex
{
    public class RaycastHitInfo:VeldeTorSerializeBaseV2
    {
        /// <summary>
        /// These ray settings are kept out of serialization; origin and direction matter only when
        /// RayFromMouse is false.
        /// </summary>
        [NonSerialized]
        public Vector3 RayOriginPoint = new Vector3();//射线起点
        [NonSerialized]
        public Vector3 RayDirection = new Vector3(); //射线方向
        [NonSerialized]
        public bool RayFromMouse = true; //射线是否来源于鼠标

        /// <summary>
        /// Filled only by BuildRayHitInfo; a non-null collider is what every property treats as a
        /// hit.
        /// </summary>
        private RaycastHit m_HitInfo;

        public RaycastHitInfo()
        {

        }

        /// <summary>
        /// if it's -1,means no hit info, hit mesh 's hit triangle count info
        /// </summary>
        public int HitTriangleIndex
        {
            get
            {
                if(m_HitInfo.collider != null)
                {
                    return m_HitInfo.triangleIndex;
                }
                return -1;
            }
        }

        public Vector3 HitPoint
        {
            get
            {
                if (m_HitInfo.collider != null)
                {
                    return m_HitInfo.point;
                }
                return Vector3.zero ;
            }
        }

        public Transform HitTranform
        {
            get
            {
                if (m_HitInfo.collider != null)
                {
                    return m_HitInfo.transform;
                }
                return null;
            }
        }

        public GameObject HitGameObject
        {
            get
            {
                if (m_HitInfo.collider != null)
                {
                    // Taken from the reported hit transform rather than from HitCollider.
                    return m_HitInfo.transform.gameObject;
                }
                return null;
            }
        }

        public Vector3 BaryCentricCoordinate
        {
            get
            {
                if (m_HitInfo.collider != null)
                {
                    return m_HitInfo.barycentricCoordinate;
                }

                return Vector3.zero;
            }
        }

        public Collider HitCollider
        {
            get
            {
                if (m_HitInfo.collider != null)
                {
                    return m_HitInfo.collider;
                }
                return null;
            }
        }
        /// <summary>
        /// if it's -1,means no hit info
        /// </summary>
        public float HitDistance
        {
            get
            {
                if (m_HitInfo.collider != null)
                {
                    return m_HitInfo.distance;
                }
                return -1;
            }
        }

        /// <summary>
        /// if (0,0)means no hit info 
        /// </summary>
        public Vector2 HitLightmapCoord
        {
            get
            {
                if (m_HitInfo.collider != null)
                {
                    return m_HitInfo.lightmapCoord;
                }
                return Vector2.zero;
            }

        }

        /// <summary>
        /// if (-1,-1,-1),means no hit info
        /// </summary>
        public Vector3 HitNormal
        {
            get
            {
                if (m_HitInfo.collider != null)
                {
                    return m_HitInfo.normal;
                }
                // A real normal has length 1, while this fallback has length about 1.73, so it
                // cannot be mistaken for one.
                return new Vector3(-1,-1,-1);
            }
        }

        public Rigidbody HitRigidbody
        {
            get
            {
                if (m_HitInfo.collider != null)
                {
                    return m_HitInfo.rigidbody;
                }
                return null;
            }
        }
       
        public Vector2 HitTextureCoord
        {
            get
            {
                if (m_HitInfo.collider != null)
                {
                    return m_HitInfo.textureCoord;
                }
                return Vector2.zero;
            }
        }

        public Vector2 HitTextureCoord2
        {
            get
            {
                if (m_HitInfo.collider != null)
                {
                    return m_HitInfo.textureCoord2;
                }
                return Vector2.zero;
            }
        }

        /// <summary>
        /// With RayFromMouse, the ray starts at the main camera and passes through the current
        /// mouse position; otherwise RayOriginPoint and RayDirection are used. No distance or layer
        /// mask is given, so the cast has unlimited range against the default raycast layers.
        /// </summary>
        public void BuildRayHitInfo()
        {
            Ray ray;
            if (RayFromMouse)
            {
                ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            }
            else
            {
                ray = new Ray(RayOriginPoint, RayDirection);
            }
            // The boolean result is discarded, so a hit is judged only from the collider stored in
            // m_HitInfo.
            Physics.Raycast(ray, out m_HitInfo);
        }
    }
    
}
