// Stand-in for the Unity engine: Transform (hierarchy, position, rotation, scale) and RectTransform.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        private Transform parentTransform;
        private readonly List<Transform> children = new List<Transform>();
        private Vector3 localPos = Vector3.zero;
        private Quaternion localRot = Quaternion.identity;
        private Vector3 localScl = Vector3.one;

        internal Transform()
        {
        }

        // Moves parent, children and local values of another transform over (RectTransform replacing Transform).
        internal void TakeOver(Transform old)
        {
            localPos = old.localPos;
            localRot = old.localRot;
            localScl = old.localScl;
            parentTransform = old.parentTransform;
            if ((object)parentTransform != null)
            {
                int i = parentTransform.children.IndexOf(old);
                parentTransform.children[i] = this;
            }
            children.AddRange(old.children);
            foreach (Transform c in children)
                c.parentTransform = this;
            old.children.Clear();
            old.parentTransform = null;
        }

        internal List<Transform> ChildList()
        {
            return new List<Transform>(children);
        }

        internal IEnumerable<Transform> Descendants(bool includeSelf)
        {
            if (includeSelf)
                yield return this;
            foreach (Transform c in ChildList())
            {
                foreach (Transform d in c.Descendants(true))
                    yield return d;
            }
        }

        // --- hierarchy ---

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        internal Transform root
        {
            get
            {
                Transform t = this;
                while ((object)t.parentTransform != null)
                    t = t.parentTransform;
                return t;
            }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if ((object)p != null && p.destroyed)
                p = null;
            if (ReferenceEquals(p, parentTransform))
                return;
            for (Transform t = p; (object)t != null; t = t.parentTransform)
            {
                if (ReferenceEquals(t, this))
                    return;
            }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = LossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            SceneManagement.Scene oldScene = gameObject.scene;
            if ((object)parentTransform != null)
                parentTransform.children.Remove(this);
            parentTransform = p;
            if ((object)p != null)
                p.children.Add(this);
            gameObject.MoveToScene((object)p != null ? p.gameObject.scene : oldScene);
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 ps = (object)p != null ? p.LossyScale : Vector3.one;
                localScl = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
            }
            bool nowActive = gameObject.activeInHierarchy;
            if (wasActive != nowActive)
                PlayerLoop.HierarchyActivationChanged(gameObject, nowActive);
        }

        private static float Div(float a, float b)
        {
            return b == 0f ? a : a / b;
        }

        internal void SetParentForClone(Transform p)
        {
            parentTransform = p;
            p.children.Add(this);
        }

        internal void DetachFromParent()
        {
            if ((object)parentTransform != null)
                parentTransform.children.Remove(this);
            parentTransform = null;
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count)
                throw new System.ArgumentOutOfRangeException(nameof(index), "Transform child out of bounds");
            return children[index];
        }

        // A child by name, or a descendant by path ("a/b/c"); inactive ones too.
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                    continue;
                Transform next = null;
                foreach (Transform c in current.children)
                {
                    if (c.name == part)
                    {
                        next = c;
                        break;
                    }
                }
                if ((object)next == null)
                    return null;
                current = next;
            }
            return current;
        }

        /// <summary>
        /// Private here, unlike Unity's public SetSiblingIndex, so other code reaches sibling order
        /// only through SetAsFirstSibling and SetAsLastSibling.
        /// </summary>
        private void SetSiblingIndex(int index)
        {
            if ((object)parentTransform == null)
            {
                PlayerLoop.SetRootSiblingIndex(gameObject, index);
                return;
            }
            List<Transform> list = parentTransform.children;
            list.Remove(this);
            if (index > list.Count)
                index = list.Count;
            list.Insert(index, this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public IEnumerator GetEnumerator()
        {
            // Enumerates a copy of the child list taken when the loop starts, so reparenting
            // children inside the loop does not change which ones are visited; Unity's enumerator
            // reads each child by index from the live transform.
            return ChildList().GetEnumerator();
        }

        // --- local values ---

        public Vector3 localPosition
        {
            get { return localPos; }
            set { localPos = value; }
        }

        public Quaternion localRotation
        {
            get { return localRot; }
            set { localRot = value; }
        }

        public Vector3 localScale
        {
            get { return localScl; }
            set { localScl = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return localRot.eulerAngles; }
            set { localRot = Quaternion.Euler(value); }
        }

        // --- world values ---

        public Vector3 position
        {
            get { return (object)parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
            set { localPos = (object)parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return (object)parentTransform == null ? localRot : parentTransform.rotation * localRot; }
            set { localRot = (object)parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        internal Vector3 LossyScale
        {
            get { return (object)parentTransform == null ? localScl : Vector3.Scale(parentTransform.LossyScale, localScl); }
        }

        internal Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        internal Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        internal Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        private Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localRot * Vector3.Scale(localScl, p) + localPos;
            return (object)parentTransform == null ? v : parentTransform.TransformPoint(v);
        }

        private Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = (object)parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
            v = Quaternion.Inverse(localRot) * (v - localPos);
            return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
        }
    }

    // Anchored at its parent's centre with a centred pivot, as a new RectTransform is.
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Rect rect
        {
            get { return new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y); }
        }
    }
}
