// Stand-in for Unity's Transform and RectTransform (UnityEngine), written for this project's build and tests.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
    internal Transform _parent;
    internal List<Transform> _children = new();

    public Vector3 localPosition { get; set; }
    public Vector3 localScale { get; set; } = Vector3.one;
    public Vector3 forward { get; set; } = Vector3.forward;
    public int childCount => _children.Count;
    public Transform GetChild(int index) => _children[index];
    public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

    /// <summary>
    /// Only the parent's position is added, ignoring parent rotation and scale: with a parent at
    /// (1,0,0) scaled by 2 and a local position of (1,0,0), this gives (2,0,0) where Unity gives
    /// (3,0,0).
    /// </summary>
    public Vector3 position
    {
        get => (_parent != null ? _parent.position : Vector3.zero) + localPosition;
        set => localPosition = value - (_parent != null ? _parent.position : Vector3.zero);
    }

    public Transform parent { get => _parent; set => SetParent(value); }

    public void SetParent(Transform parent, bool worldPositionStays = true)
    {
        if (ReferenceEquals(parent, _parent)) return;
        bool was = gameObject.activeInHierarchy;
        var world = position;
        _parent?._children.Remove(this);
        _parent = parent;
        parent?._children.Add(this);
        if (worldPositionStays) position = world;
        gameObject.ActiveChanged(was);
    }

    /// <summary>
    /// A root transform always reports 0 here; in Unity it gives its position among the scene's
    /// root objects.
    /// </summary>
    public int GetSiblingIndex() => _parent != null ? _parent._children.IndexOf(this) : 0;

    public void SetSiblingIndex(int index)
    {
        if (_parent == null) return;
        var list = _parent._children;
        list.Remove(this);
        list.Insert(System.Math.Clamp(index, 0, list.Count), this);
    }

    public bool IsChildOf(Transform parent)
    {
        for (var t = this; t != null; t = t._parent)
            if (ReferenceEquals(t, parent)) return true;
        return false;
    }
}

public class RectTransform : Transform
{
    public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
    public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
    public Vector2 pivot { get; set; } = new(0.5f, 0.5f);
    public Vector2 sizeDelta { get; set; } = new(100f, 100f);
    public Vector2 anchoredPosition { get; set; }

    public Vector2 offsetMin
    {
        get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
        set
        {
            var max = offsetMax;
            sizeDelta = max - value;
            anchoredPosition = value + Vector2.Scale(sizeDelta, pivot);
        }
    }

    public Vector2 offsetMax
    {
        get => offsetMin + sizeDelta;
        set
        {
            var min = offsetMin;
            sizeDelta = value - min;
            anchoredPosition = min + Vector2.Scale(sizeDelta, pivot);
        }
    }

    // Corners in screen pixels: 0 bottom-left, 1 top-left, 2 top-right, 3 bottom-right.
    public void GetWorldCorners(Vector3[] corners)
    {
        var (min, size) = ScreenRect();
        corners[0] = min;
        corners[1] = new Vector2(min.x, min.y + size.y);
        corners[2] = min + size;
        corners[3] = new Vector2(min.x + size.x, min.y);
    }

    (Vector2 min, Vector2 size) ScreenRect()
    {
        if (GetComponent<Canvas>() != null || _parent is not RectTransform p)
            return (Vector2.zero, new Vector2(Screen.width, Screen.height));
        var canvas = GetComponentInParent<Canvas>(true);
        float scale = canvas != null ? canvas.scaleFactor : 1f;
        var (pmin, psize) = p.ScreenRect();
        var aMin = pmin + Vector2.Scale(psize, anchorMin);
        var span = Vector2.Scale(psize, anchorMax - anchorMin);
        var size = span + sizeDelta * scale;
        var pivotAt = aMin + Vector2.Scale(span, pivot) + anchoredPosition * scale;
        return (pivotAt - Vector2.Scale(size, pivot), size);
    }
}
