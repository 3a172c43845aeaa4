// Stand-in for Unity's Transform and RectTransform (hierarchy, plain positions, no real rotation math): not Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Positions and rotations are plain sums along the parent chain, so a parent's scale and
    /// rotation never move a child, unlike in Unity. SetParent keeps the world position by
    /// subtracting the parent's.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentField;
        [NonSerialized] internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        /// <summary>Rotations are kept as a sum of Euler angles.</summary>
        public Vector3 localEulerAngles { get; set; }

        public Vector3 position
        {
            get => parentField == null ? localPosition : parentField.position + localPosition;
            set => localPosition = parentField == null ? value : value - parentField.position;
        }
        public Vector3 eulerAngles
        {
            get => parentField == null ? localEulerAngles : parentField.eulerAngles + localEulerAngles;
            set => localEulerAngles = parentField == null ? value : value - parentField.eulerAngles;
        }
        public void Rotate(Vector3 eulers) => localEulerAngles += eulers;
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));

        public Transform parent { get => parentField; set => SetParent(value); }
        public Transform root => parentField == null ? this : parentField.root;

        public void SetParent(Transform parent) => SetParent(parent, true);
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parentField) return;
            var world = position;
            var scene = gameObject.scene;
            parentField?.children.Remove(this);
            parentField = parent;
            parent?.children.Add(this);
            if (parent == null) gameObject.sceneField = scene;
            if (worldPositionStays) position = world;
            Engine.Refresh(gameObject);
        }

        /// <summary>Direct child by name, or a path "a/b/c" of children.</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
                if ((t = t.children.FirstOrDefault(c => !c.destroyed && c.name == part)) == null) return null;
            return t;
        }

        public void SetSiblingIndex(int index)
        {
            // Root objects are never reordered here, unlike Unity, which reorders them within
            // their scene.
            if (parentField == null) return;
            parentField.children.Remove(this);
            parentField.children.Insert(Math.Max(0, Math.Min(index, parentField.children.Count)), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(.5f, .5f);
        public Vector2 anchorMax { get; set; } = new Vector2(.5f, .5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 pivot { get; set; } = new Vector2(.5f, .5f);

        /// <summary>Size from sizeDelta plus the anchors' share of the parent (the screen at the root).</summary>
        public Rect rect
        {
            get
            {
                var p = (parentField as RectTransform)?.rect.size ?? new Vector2(Screen.width, Screen.height);
                float w = sizeDelta.x + (anchorMax.x - anchorMin.x) * p.x, h = sizeDelta.y + (anchorMax.y - anchorMin.y) * p.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }
    }
}
