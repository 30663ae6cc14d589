/*
 * Configures the shared bark UI with this trigger's portrait, alignment and position settings,
 * then starts a bark with the bark UI as conversant. The position is either a fixed value in
 * reference space or taken from this object's world position. That position is projected to the
 * screen and rescaled to the reference width and a height matching the camera aspect.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace Derelicts
{
    
    public class BarkUITrigger : BarkStarter
    {
        public bool showPortrait;
        public Sprite overridePortrait;
        public string portraitName;
        public TextAnchor speechBubbleAlignment;
        public bool useCustomPosition;
        [Tooltip("Position in the 1920x1080 reference space.\n0,0 is bottom left.")]
        public Vector2 customPosition;

        private BarkUI _barkUI;

        //---------------------------------------------------------------------

        public BarkUI BarkUI
        {
            get
            {
                // The bark UI is fetched from the dialogue UI singleton on first use and cached.
                if (_barkUI == null)
                {
                    _barkUI = DerelictsDialogueUI.Instance.barkUI;
                }
                return _barkUI;
            }
        }

        public virtual void Bark()
        {
            // Bark always fetches again instead of using the cached getter.
            _barkUI = DerelictsDialogueUI.Instance.barkUI;
            _barkUI.ShowPortrait = showPortrait;
            _barkUI.OverridePortrait = overridePortrait;
            _barkUI.PortraitName = portraitName;
            _barkUI.SpeechBubbleAlignment = speechBubbleAlignment;

            if (useCustomPosition)
            {
                _barkUI.TriggerPosition = customPosition;
            }
            else
            {
                var canvas = DerelictsDialogueUI.Instance.dialogueCanvas;
                Vector2 screenPos;
                // Screen Space - Camera canvases project through their own camera; other modes use
                // the main camera.
                if (canvas.renderMode == RenderMode.ScreenSpaceCamera)
                    screenPos = canvas.worldCamera.WorldToScreenPoint(transform.position);
                else
                    screenPos = Camera.main.WorldToScreenPoint(transform.position);

                // The items are scaled to the reference aspect vertically
                Vector2 refRes = UIManager.ReferenceResolution;
                // With a reference width of 1920 and a 16:10 camera, fakeHeight is 1200. A point
                // at (1280, 800) on a 2560x1600 screen then maps to (960, 600).
                float fakeHeight = refRes.x / Camera.main.aspect;
                float x = screenPos.x / Screen.width * refRes.x;
                float y = screenPos.y / Screen.height * fakeHeight;
                _barkUI.TriggerPosition = new Vector2(x, y);
            }

            // The bark is started against the bark UI's transform as the conversant.
            conversant = _barkUI.transform;
            TryBark(null);
        }
    }
}
