/*
 * Marks a string field or list of strings as card IDs, for the inspector to offer a card picker.
 */
using UnityEngine;

namespace Derelicts
{
    public class CardPropertyAttribute : PropertyAttribute
    {
    }
}
