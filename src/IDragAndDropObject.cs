/*
 * A draggable item exposes an icon sprite and a Use call returning a bool.
 */
using UnityEngine;

namespace Derelicts
{
    public interface IDragAndDropObject
    {
        Sprite Icon { get; }
        bool Use();
    }
}
