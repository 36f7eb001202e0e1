// Stand-in for the Unity engine's Transform, RectTransform and RectTransformUtility: the hierarchy,
// a position and facing, and the UI rect layout (anchors, pivot, offsets, size) as the engine keeps it.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> Children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Vector3 forward { get; set; } = new Vector3(0f, 0f, 1f);
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            parent?.Children.Remove(this);
            parent = newParent;
            newParent?.Children.Add(this);
            if (worldPositionStays) position = world;
        }

        public Transform Find(string childName)
        {
            foreach (Transform child in Children)
                if (child.name == childName) return child;
            return null;
        }

        /// <summary>True for the transform itself and for anything below it.</summary>
        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.parent)
                if (t == other) return true;
            return false;
        }

        public Transform GetChild(int index) => Children[index];
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public int GetSiblingIndex() => parent == null ? 0 : parent.Children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (parent == null) return;
            parent.Children.Remove(this);
            parent.Children.Insert(Mathf.Clamp(index, 0, parent.Children.Count), this);
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < Children.Count; i++) yield return Children[i];
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        /// <summary>Lower-left corner relative to the lower-left anchor; setting it keeps the other corner.</summary>
        public Vector2 offsetMin
        {
            get => anchoredPosition - sizeDelta * pivot;
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += d * (Vector2.one - pivot);
            }
        }

        /// <summary>Upper-right corner relative to the upper-right anchor; setting it keeps the other corner.</summary>
        public Vector2 offsetMax
        {
            get => anchoredPosition + sizeDelta * (Vector2.one - pivot);
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += d * pivot;
            }
        }

        /// <summary>The rect around the pivot: the parent's size between the anchors plus sizeDelta; a root covers the screen.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = parent is RectTransform p
                    ? p.rect.size * (anchorMax - anchorMin) + sizeDelta
                    : new Vector2(Screen.width, Screen.height);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>Where the pivot lies on the screen, and the scale the rect is drawn at.</summary>
        internal Vector2 ScreenPivot(out Vector2 scale)
        {
            Vector2 own = new Vector2(localScale.x, localScale.y);
            if (!(parent is RectTransform p))
            {
                scale = own;
                return new Vector2(Screen.width, Screen.height) * pivot;
            }
            Vector2 origin = p.ScreenPivot(out Vector2 parentScale);
            Rect r = p.rect;
            Vector2 local = new Vector2(r.x, r.y) + r.size * (anchorMin + (anchorMax - anchorMin) * pivot) + anchoredPosition;
            scale = parentScale * own;
            return origin + parentScale * local;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>Screen-space overlay canvases only (no camera): the point relative to the rect's pivot.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector2 pivot = rect.ScreenPivot(out Vector2 scale);
            localPoint = (screenPoint - pivot) / scale;
            return true;
        }
    }
}
