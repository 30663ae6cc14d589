/*
 * Shows the governor's office, plays its intro conversation, then returns to base once a
 * conversation ends. Show(true) hooks the end listener and fades in; StartGovernor then starts the
 * conversation after a one-second wait. OnConversationEnd unhooks itself and waits two seconds
 * before ReturnToBase. ShowQuick hooks the same listener and shows the panel at once but starts no
 * conversation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PixelCrushers.DialogueSystem;

namespace Derelicts
{
	public class GovernorOfficeScreen : MonoBehaviour 
	{

		[ConversationName]
		public string introConversation;


		public void Show(bool show)
        {
            var system = DialogueManager.Instance.GetComponent<DialogueSystemEvents>();

            var panelFader = GetComponent<PanelFader>();

            if (show)
            {
                system.conversationEvents.onConversationEnd.AddListener(OnConversationEnd);
                panelFader.Show(true, StartGovernor);
            }
            else
            {
                panelFader.Show(false, null);
            }
        }

        public void ShowQuick()
        {
            var system = DialogueManager.Instance.GetComponent<DialogueSystemEvents>();
            // With no fade and no intro, the office closes on the next conversation end.
            system.conversationEvents.onConversationEnd.AddListener(OnConversationEnd);

            gameObject.SetActive(true);
            GetComponent<CanvasGroup>().alpha = 1.0f;
        }

		public void StartGovernor()
        {
            StartCoroutine(StartGovernorConversation());
        }

        private IEnumerator StartGovernorConversation()
        {
            yield return new WaitForSeconds(1.0f);

            DialogueManager.StartConversation(introConversation);
        }

		public void OnConversationEnd(Transform actor)
        {
            var system = DialogueManager.Instance.GetComponent<DialogueSystemEvents>();
            // Removing the listener makes it one-shot, so later conversations do not send the
            // player back to base again.
            system.conversationEvents.onConversationEnd.RemoveListener(OnConversationEnd);

            StartCoroutine(ExitOffice());
        }

        private IEnumerator ExitOffice()
        {
            yield return new WaitForSeconds(2.0f);
            BaseUIManager.Instance.ReturnToBase();
        }

	}
}
