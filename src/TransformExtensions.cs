using UnityEngine;

/// <summary>
/// Lookups in a transform's hierarchy, and up from it.
/// </summary>
public static class TransformExtensions
{
    /// <summary>
    /// The first descendant, depth first, named exactly name, inactive ones too; null if none.
    /// </summary>
    public static Transform FindTransformInChildren(this Transform transform, string name)
    {
        for (int i = 0, j = transform.childCount; i < j; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.name == name)
            {
                return child;
            }
            Transform result = child.FindTransformInChildren(name);
            if (result != null)
            {
                return result;
            }
        }
        return null;
    }

    /// <summary>
    /// As FindTransformInChildren, with the name compared ignoring case.
    /// </summary>
    public static Transform FindTransformInChildrenIgnoreCase(this Transform transform, string name)
    {
        for (int i = 0, j = transform.childCount; i < j; i++)
        {
            Transform child = transform.GetChild(i);
            if (string.Equals(child.name, name, System.StringComparison.OrdinalIgnoreCase))
            {
                return child;
            }
            Transform result = child.FindTransformInChildrenIgnoreCase(name);
            if (result != null)
            {
                return result;
            }
        }
        return null;
    }

    /// <summary>
    /// As FindTransformInChildren, but inactive descendants and what is under them are skipped.
    /// </summary>
    public static Transform FindNotInActive(this Transform transform, string name)
    {
        for (int i = 0, j = transform.childCount; i < j; i++)
        {
            Transform child = transform.GetChild(i);
            if (!child.gameObject.activeSelf)
            {
                continue;
            }
            if (child.name == name)
            {
                return child;
            }
            Transform result = child.FindNotInActive(name);
            if (result != null)
            {
                return result;
            }
        }
        return null;
    }

    /// <summary>
    /// The first T on the transform or its parents, inactive ones too; null if none.
    /// </summary>
    public static T GetComponentUpwards<T>(this Transform transform) where T : Component
    {
        for (Transform t = transform; t != null; t = t.parent)
        {
            T result = t.GetComponent<T>();
            if (result != null)
            {
                return result;
            }
        }
        return null;
    }

    /// <summary>
    /// The transform as a RectTransform (a UI element's), else null.
    /// </summary>
    public static RectTransform AsRectTransform(this Transform transform)
    {
        return transform as RectTransform;
    }
}
