/*
 * Shows the tutorial tips. Events.Tutorial raises OnTutorialEvent with a tip's id (only while the
 * "Game/Show Tutorial Tips" setting is on and outside arena mode); the tip is the BarkUITrigger on
 * the child named after that id, barked through the dialogue UI's bark UI. The callers raise their
 * ids again and again (every energy change, every return to the base hub), so each tip is shown
 * once: as BarkPanelTrigger does, a Lua variable "<id>_Shown" records it and travels with the
 * dialogue state in the save.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace Derelicts
{
    public class TutorialTips : MonoBehaviour
    {
        private void OnEnable()
        {
            Events.OnTutorialEvent += OnTutorialEvent;
        }

        private void OnDisable()
        {
            Events.OnTutorialEvent -= OnTutorialEvent;
        }

        private void OnTutorialEvent(string eventId)
        {
            string shownKey = eventId + "_Shown";
            if (DialogueLua.GetVariable(shownKey).AsBool)
            {
                return;
            }

            var tip = transform.Find(eventId);
            if (tip == null)
            {
                Debug.LogWarning("No tutorial tip for " + eventId);
                return;
            }

            tip.GetComponent<BarkUITrigger>().Bark();
            DialogueLua.SetVariable(shownKey, true);
        }
    }
}
