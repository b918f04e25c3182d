// Stand-in for the Unity engine (UnityEngine): Transform and RectTransform (world = parent position + parent scale x local; rotation is stored, never applied).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform myParent;
        internal readonly List<Transform> myChildren = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Vector3 position
        {
            get { return myParent == null ? localPosition : myParent.position + Vector3.Scale(myParent.lossyScale, localPosition); }
            set { localPosition = myParent == null ? value : Unscale(value - myParent.position, myParent.lossyScale); }
        }

        public Vector3 lossyScale { get { return myParent == null ? localScale : Vector3.Scale(myParent.lossyScale, localScale); } }

        public Transform parent
        {
            get { return myParent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform newParent) { SetParent(newParent, true); }

        // worldPositionStays keeps the world position and scale, as Unity's default.
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPos = position;
            Vector3 worldScale = lossyScale;
            if (myParent != null)
            {
                EngineHost.RemoveRef(myParent.myChildren, this);
            }
            myParent = newParent;
            if (newParent != null)
            {
                newParent.myChildren.Add(this);
            }
            if (worldPositionStays)
            {
                position = worldPos;
                localScale = newParent == null ? worldScale : Unscale(worldScale, newParent.lossyScale);
            }
            gameObject.AwakeTree();
        }

        // Divides componentwise; a zero scale leaves that component undivided.
        private static Vector3 Unscale(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x != 0f ? v.x / s.x : v.x, s.y != 0f ? v.y / s.y : v.y, s.z != 0f ? v.z / s.z : v.z);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }

        /// <summary>
        /// Here this is just localPosition's x and y, ignoring anchors, pivot and sizeDelta; in
        /// Unity it is the pivot's offset from the anchor reference point.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
    }
}
