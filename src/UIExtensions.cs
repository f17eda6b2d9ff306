/*
 * Returns a component's transform as a RectTransform; the cast throws on a plain Transform.
 */
using UnityEngine;

public static class UIExtensions
{
    public static RectTransform rectTransform(this Component component)
    {
        return (RectTransform)component.transform;
    }
}
