/*
 * Empty PropertyAttribute that lets a PropertyDrawer pick out tagged fields.
 */
using UnityEngine;

public class ConversationNameAttribute : PropertyAttribute {
}
