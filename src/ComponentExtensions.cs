using UnityEngine;

/// <summary>
/// In the global namespace, so every script sees it whatever it imports.
/// </summary>
public static class ComponentExtensions
{
    /// <summary>
    /// The component's transform as a RectTransform, or null when its object is not a UI object.
    /// </summary>
    public static RectTransform rectTransform(this Component component)
    {
        return component.transform as RectTransform;
    }
}
