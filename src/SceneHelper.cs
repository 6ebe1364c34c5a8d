using UnityEngine;

/// <summary>
/// Scene object helpers: copying an object and finding a component up the hierarchy.
/// </summary>
public static class SceneHelper
{
    /// <summary>
    /// A copy of original (its whole hierarchy) keeping original's name.
    /// </summary>
    public static T Duplicate<T>(T original) where T : Object
    {
        T copy = (T)Object.Instantiate(original);
        copy.name = original.name;
        return copy;
    }

    /// <summary>
    /// The first T on t or one of its ancestors, or null.
    /// </summary>
    public static T SearchUpwardsFor<T>(Transform t) where T : Component
    {
        for (; t != null; t = t.parent)
        {
            T found = t.GetComponent<T>();
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }
}
