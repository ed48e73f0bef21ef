// Stand-in for the Unity engine (Transform, RectTransform): the hierarchy with local and world
// position, rotation and scale, and the uGUI rect layout; not Unity's source.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        [SerializeField] private Vector3 m_LocalPosition = Vector3.zero;
        [SerializeField] private Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] private Vector3 m_LocalScale = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public Transform root => parentTransform == null ? this : parentTransform.root;

        public int childCount => children.Count;

        /// <summary>
        /// Walks a copy of the child list, so a child reparented during a foreach is not skipped.
        /// In Unity the enumerator reads the live child indices, so a loop can miss children when
        /// one moves away mid-loop.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public virtual Vector3 localPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set => m_LocalRotation = value;
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        public Vector3 localEulerAngles
        {
            get => m_LocalRotation.eulerAngles;
            set => m_LocalRotation = Quaternion.Euler(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Vector3 right => rotation * Vector3.right;

        public Vector3 up => rotation * Vector3.up;

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var local = Quaternion.Inverse(rotation) * (point - position);
            var scale = lossyScale;
            return new Vector3(Divide(local.x, scale.x), Divide(local.y, scale.y), Divide(local.z, scale.z));
        }

        private static float Divide(float value, float by) => by == 0f ? 0f : value / by;

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentTransform) return;
            var worldPosition = position;
            var worldRotation = rotation;
            var worldScale = lossyScale;
            var before = Engine.ActiveStates(gameObject);
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                var parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }
            Engine.ApplyActivation(before);
        }

        public Transform Find(string path)
        {
            var node = this;
            foreach (var part in path.Split('/'))
            {
                node = node.children.FirstOrDefault(c => c.name == part);
                if (node == null) return null;
            }
            return node;
        }

        /// <summary>Unity turns a Transform into a RectTransform when one is added.</summary>
        internal static RectTransform ReplaceWithRectTransform(GameObject owner)
        {
            var old = owner.transform;
            var rect = new RectTransform
            {
                gameObjectRef = owner,
                parentTransform = old.parentTransform,
                m_LocalPosition = old.m_LocalPosition,
                m_LocalRotation = old.m_LocalRotation,
                m_LocalScale = old.m_LocalScale,
            };
            rect.children.AddRange(old.children);
            foreach (var child in rect.children) child.parentTransform = rect;
            if (old.parentTransform != null)
            {
                var siblings = old.parentTransform.children;
                siblings[siblings.IndexOf(old)] = rect;
            }
            owner.components[0] = rect;
            return rect;
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical,
        }

        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchoredPosition = Vector2.zero;
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin
        {
            get => m_AnchorMin;
            set => m_AnchorMin = value;
        }

        public Vector2 anchorMax
        {
            get => m_AnchorMax;
            set => m_AnchorMax = value;
        }

        public Vector2 pivot
        {
            get => m_Pivot;
            set => m_Pivot = value;
        }

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set => m_SizeDelta = value;
        }

        public Vector2 anchoredPosition
        {
            get => m_AnchoredPosition;
            set => m_AnchoredPosition = value;
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                var offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                var offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        /// <summary>The size of the parent rect, or the screen for a rect without one.</summary>
        private Vector2 ParentSize => parentTransform is RectTransform parentRect
            ? parentRect.rect.size
            : new Vector2(Screen.width, Screen.height);

        /// <summary>A canvas under no other canvas covers the screen; any other rect follows its anchors.</summary>
        public Rect rect
        {
            get
            {
                // The root-canvas case always gives the full screen size here. Unity sizes a
                // world-space canvas from its own rect. It also divides a screen-space canvas by
                // the scale factor that a CanvasScaler sets, which this stub never applies.
                var size = GetComponent<Canvas>() != null && (parentTransform == null || parentTransform.GetComponentInParent<Canvas>() == null)
                    ? new Vector2(Screen.width, Screen.height)
                    : Vector2.Scale(ParentSize, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                var parentRect = parentTransform as RectTransform;
                if (parentRect == null) return base.localPosition;
                var parentArea = parentRect.rect;
                var anchorPoint = parentArea.min + Vector2.Scale(parentArea.size, (anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot)));
                var z = base.localPosition.z;
                return new Vector3(anchorPoint.x + anchoredPosition.x, anchorPoint.y + anchoredPosition.y, z);
            }
            set
            {
                var parentRect = parentTransform as RectTransform;
                base.localPosition = value;
                if (parentRect == null) return;
                var parentArea = parentRect.rect;
                var anchorPoint = parentArea.min + Vector2.Scale(parentArea.size, (anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot)));
                anchoredPosition = new Vector2(value.x - anchorPoint.x, value.y - anchorPoint.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var parentSize = ParentSize;
            var delta = sizeDelta;
            int i = (int)axis;
            delta[i] = size - parentSize[i] * (anchorMax[i] - anchorMin[i]);
            sizeDelta = delta;
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var area = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(area.xMin, area.yMin));
            fourCornersArray[1] = TransformPoint(new Vector3(area.xMin, area.yMax));
            fourCornersArray[2] = TransformPoint(new Vector3(area.xMax, area.yMax));
            fourCornersArray[3] = TransformPoint(new Vector3(area.xMax, area.yMin));
        }
    }
}
