using UnityEngine;

/// <summary>
/// Sets the render layer of an object and all its descendants.
/// </summary>
public static class LayerHelper
{
    public static void SetLayerRecursively(this GameObject go, int layer)
    {
        go.layer = layer;
        foreach (Transform child in go.transform)
        {
            SetLayerRecursively(child.gameObject, layer);
        }
    }

    public static void SetLayerRecursively(Component c, int layer)
    {
        SetLayerRecursively(c.gameObject, layer);
    }
}
