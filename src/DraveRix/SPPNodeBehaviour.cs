using System;
using System.Collections.Generic;
using UnityEngine;

namespace DraveRix
{
    /// <summary>
    /// Veldetor node behaviour.
    /// The class represents a GameObject which was created by builder.
    /// It has sub nodes as the same way as SPPNode.
    /// </summary>
    public class SPPNodeBehaviour : MonoBehaviour
    {
        /// <summary>
        /// React to pressed event when a collider is attached.
        /// </summary>
        public event EventHandler MouseDown;
        /// <summary>
        /// React to released event when a collider is attached.
        /// </summary>
        public event EventHandler MouseUp;
        /// <summary>
        /// React to specific pressed&released event when a collider is attached.
        /// </summary>
        public event EventHandler MouseClick;

        /// <summary>
        /// Indicate whether this node has finished initialization.
        /// </summary>
        public bool InitSuccessed
        {
            get { return isInitSuccessed; }
        }

        protected bool isPreparing;

        protected bool isInitSuccessed;

        /// <summary>
        /// All sub nodes of this node.
        /// </summary>
        public List<SPPNodeBehaviour> SubNodes = new List<SPPNodeBehaviour>();

        /// <summary>
        /// Show the node.
        /// </summary>
        /// <param name="active">If set to <c>true</c> active.</param>
        public virtual bool Show(bool active)
        {
            // Subnodes are also GameObject children, so the cascade reaches both the GameObject
            // and any extra behaviour logic.
            gameObject.SetActive(active);
            foreach (SPPNodeBehaviour node in SubNodes)
            {
                node.Show(active);
            }
            return true;
        }

        private void OnMouseDown()
        {
            if (MouseDown != null)
            {
                MouseDown(this, null);
            }
        }

        private void OnMouseUp()
        {
            if (MouseUp != null)
            {
                MouseUp(this, null);
            }
        }

        /// <summary>
        /// Unity raises this only when press and release happen on the same collider.
        /// </summary>
        private void OnMouseUpAsButton()
        {
            if (MouseClick != null)
            {
                MouseClick(this, null);
            }
        }

        /// <summary>
        /// Derived behaviours use this to release their shared assets; the base node holds none.
        /// </summary>
        public virtual void Dispose()
        { }
    }
}
