// Stand-in for the Dialogue System's DialogueManager: the static front of the DialogueSystemController
// component in the scene.
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// Finds the scene's controller on first use and keeps it, while Register keeps only the first
    /// controller given; ResetDatabase ignores its options argument and always reruns the database
    /// file.
    /// </summary>
    public static class DialogueManager
    {
        private static DialogueSystemController _instance;

        public static DialogueSystemController Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Object.FindObjectOfType<DialogueSystemController>();
                }
                return _instance;
            }
        }

        public static bool HasInstance
        {
            get { return Instance != null; }
        }

        public static bool IsConversationActive
        {
            get { return HasInstance && Instance.IsConversationActive; }
        }

        public static void StartConversation(string title, Transform actor = null, Transform conversant = null)
        {
            if (!HasInstance)
            {
                Debug.LogWarning("Dialogue System: no dialogue manager to start conversation '" + title + "'");
                return;
            }
            Instance.StartConversation(title, actor, conversant, -1);
        }

        /// <summary>Starts the dialogue tables afresh from the dialogue database (RevertToDefault).</summary>
        public static void ResetDatabase(DatabaseResetOptions options)
        {
            DialogueDatabase.Load();
            SendUpdateTracker();
        }

        /// <summary>Tells the quest tracker UIs on the dialogue manager to refresh.</summary>
        public static void SendUpdateTracker()
        {
            if (HasInstance)
            {
                Instance.gameObject.SendMessage("UpdateTracker", null, SendMessageOptions.DontRequireReceiver);
            }
        }

        internal static void Register(DialogueSystemController controller)
        {
            if (_instance == null)
            {
                _instance = controller;
            }
        }
    }

    public enum DatabaseResetOptions
    {
        RevertToDefault
    }
}
