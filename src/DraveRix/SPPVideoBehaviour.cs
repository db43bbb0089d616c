/*
 * Sets up a video node's player and opens it the first time the node is shown. Init either builds
 * a quad of the node's width and height with a new SPVideoPlayer, or, when either size is
 * negative, instantiates the "VideoPlayer" prefab from Resources at zero scale. It then returns
 * the player's own Init result.
 */
using DraveRix;
using UnityEngine;

namespace DraveRix
{
    /// <summary>
    /// Veldetor video behaviour.
    /// </summary>
    public class SPPVideoBehaviour : SPPNodeBehaviour
    {
        private bool isOpened;
        private SPVideoPlayer player;
        
        private SPVideoPlayer Player
        {
            set
            {
                player = value;
            }
            get
            {
                return player;
            }
        }

        public bool Init(SPPVideo_Ver0_0_1 sppVideo)
        {
            GameObject player = null;
            // Zero counts as a valid size here; only a negative width or height takes the prefab
            // path.
            if (sppVideo.Width >= 0 && sppVideo.Height >= 0)
            {
                player = new GameObject("VideoPlayer");
                player.transform.SetParent(transform);
                player.transform.localScale = Vector3.one;
                player.transform.localRotation = Quaternion.identity;
                player.transform.localPosition = Vector3.zero;
                player.AddComponent<MeshFilter>().mesh = Utils.GetQuadMesh(sppVideo.Width, sppVideo.Height, Utils.QuadMeshXYZ.XY, true);
                player.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Texture"));
                this.player = player.AddComponent<SPVideoPlayer>();
            }
            else
            {
                player = Instantiate(Resources.Load("VideoPlayer")) as GameObject;
                player.transform.SetParent(transform);
                player.transform.localScale = Vector3.zero;
                player.transform.localRotation = Quaternion.identity;
                player.transform.localPosition = Vector3.zero;
                Player = player.GetComponent<SPVideoPlayer>();
            }
            return Player.Init(sppVideo);
        }

        public override bool Show(bool active)
        {
            base.Show(active);
            // The player is closed and reopened once, on the first activation; later shows leave
            // it as it is and hiding never closes it.
            if (active && !isOpened)
            {
                Player.Close();
                Player.Open();
                isOpened = true;
            }
            return true;
        }
    }
}
