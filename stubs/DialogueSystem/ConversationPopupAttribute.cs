// Stand-in for the Dialogue System's [ConversationPopup] inspector attribute (marks a conversation title field).
using System;

namespace PixelCrushers.DialogueSystem
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ConversationPopupAttribute : Attribute
    {
        public ConversationPopupAttribute(bool showReferenceDatabase = false)
        {
        }
    }
}
