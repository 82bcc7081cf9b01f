// Stand-in for Unity's Transform: a hierarchy of local poses, with world pose worked out along the parents.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each transform's local position, rotation and scale along with a parent link and a
    /// child list. World position, rotation and scale are worked out on every read by walking up
    /// through the parents. Every local change calls Touch, which stamps the transform.
    /// </summary>
    public class Transform : Component
    {
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        long stamp;
        static long clock;

        void Touch()
        {
            stamp = ++clock;
            Physics.Moved(this);
        }

        /// <summary>The stand-in's own: grows whenever this transform's or an ancestor's pose, scale or parent changes.</summary>
        internal long WorldStamp
        {
            get
            {
                long s = stamp;
                for (Transform p = parentT; p != null; p = p.parentT)
                    if (p.stamp > s) s = p.stamp;
                return s;
            }
        }

        public Vector3 localPosition { get { return lp; } set { lp = value; Touch(); } }
        public Quaternion localRotation { get { return lr; } set { lr = value; Touch(); } }
        public Vector3 localScale { get { return ls; } set { ls = value; Touch(); } }

        public Vector3 position
        {
            get { return parentT == null ? lp : parentT.TransformPoint(lp); }
            set { localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentT == null ? lr : parentT.rotation * lr; }
            set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }

        /// <summary>
        /// Scales are multiplied component by component, ignoring the parents' rotations. Unity
        /// derives lossyScale from the world matrix, so the two differ under a rotated,
        /// non-uniformly scaled parent.
        /// </summary>
        public Vector3 lossyScale => parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);

        public Transform parent
        {
            get { return parentT; }
            set { SetParent(value, true); }
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            Touch();
            if (!worldPositionStays) return;
            position = wp;
            rotation = wr;
            Vector3 s = p == null ? Vector3.one : p.lossyScale;
            localScale = new Vector3(ws.x / s.x, ws.y / s.y, ws.z / s.z);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            for (Transform t = this; t != null; t = t.parentT)
                p = t.lr * Vector3.Scale(t.ls, p) + t.lp;
            return p;
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentT != null) p = parentT.InverseTransformPoint(p);
            p = Quaternion.Inverse(lr) * (p - lp);
            return new Vector3(p.x / ls.x, p.y / ls.y, p.z / ls.z);
        }

        /// <summary>Turns by Euler(x, y, z) in local space.</summary>
        public void Rotate(float x, float y, float z) { localRotation = lr * Quaternion.Euler(x, y, z); }

        public void LookAt(Transform target) => LookAt(target.position);

        /// <summary>Points forward at the target with world up.</summary>
        public void LookAt(Vector3 target)
        {
            Vector3 d = target - position;
            if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, Vector3.up);
        }
    }
}
