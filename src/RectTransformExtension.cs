/*
 * Lets a RectTransform report its own size in UI reference units, as UIHelpers.GetRectTransformSize
 * measures it.
 */
using UnityEngine;

namespace Derelicts
{
    public static class RectTransformExtension
    {
        public static Vector2 GetRectTransformSize(this RectTransform rt)
        {
            return UIHelpers.GetRectTransformSize(rt);
        }
    }
}
