using UnityEngine;

public static class GameObjectExtensions
{
    /// <summary>
    /// Sets the layer of the object and of every child below it.
    /// </summary>
    public static void SetLayerRecursively(this GameObject gameObject, int layer)
    {
        gameObject.layer = layer;
        foreach (Transform child in gameObject.transform)
        {
            child.gameObject.SetLayerRecursively(layer);
        }
    }
}
