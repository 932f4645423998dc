using System;
using UnityEngine;

public static class TransformUtils
{
    public static RectTransform GetRectTransform(this Component component)
    {
        return component.GetComponent<RectTransform>();
    }

    public static RectTransform GetRectTransform(this GameObject gameObject)
    {
        return gameObject.GetComponent<RectTransform>();
    }

    public static RectTransform rectTransform(this Component component)
    {
        return component.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Destroys every child; immediate destroys them at once instead of at the end of the frame.
    /// </summary>
    public static void DestroyChildren(this Transform parent, bool immediate = false)
    {
        DestroyChildren(parent, Array.Empty<Transform>(), immediate);
    }

    /// <summary>
    /// Destroys every child except the given one.
    /// </summary>
    public static void DestroyChildren(this Transform parent, Transform keep, bool immediate = false)
    {
        DestroyChildren(parent, new[] { keep }, immediate);
    }

    /// <summary>
    /// Destroys every child except the given ones.
    /// </summary>
    public static void DestroyChildren(this Transform parent, Transform[] keep, bool immediate = false)
    {
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            Transform child = parent.GetChild(i);
            if (Array.IndexOf(keep, child) >= 0)
            {
                continue;
            }
            if (immediate)
            {
                UnityEngine.Object.DestroyImmediate(child.gameObject);
            }
            else
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }
    }

    public static void SetLocalZ(this Transform transform, float z)
    {
        Vector3 position = transform.localPosition;
        transform.localPosition = new Vector3(position.x, position.y, z);
    }
}
