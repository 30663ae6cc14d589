/*
 * Ties a one-time bark to a panel's fades. The first time the panel finishes fading in, it barks
 * and records that in a Dialogue System Lua variable named after the GameObject. Later shows, and
 * any object with the same name, stay silent. When a fade-out starts, it continues the bark UI and
 * can remove this component.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace Derelicts
{
    
    public class BarkPanelTrigger : BarkUITrigger
    {
        public bool destroyOnHide;
        public PanelFader fader;
        
        /// <summary>
        /// The subscribed fader is kept separately, so OnDestroy unsubscribes only from the fader
        /// that Start subscribed to.
        /// </summary>
        private PanelFader _fader;
        
        //---------------------------------------------------------------------

        private void Start()
        {
            if (fader != null)
            {
                _fader = fader;
                _fader.OnFadeStart += OnFadeStart;
                _fader.OnFadeComplete += OnFadeComplete;
            }
        }

        private void OnDestroy()
        {
            if (_fader != null)
            {
                _fader.OnFadeStart -= OnFadeStart;
                _fader.OnFadeComplete -= OnFadeComplete;
            }
        }

        private void OnFadeStart(bool show)
        {
            if (!show)
            {
                BarkUI.OnContinue();
                if (destroyOnHide)
                {
                    // Destroy(this) removes only this component; the GameObject and panel stay.
                    Destroy(this);
                }
            }
        }

        private void OnFadeComplete(bool show)
        {
            if (show)
            {
                // There is no way to pre-configure Dialogue's sequencer :/
                // Create a local variable indicating this panel has already been shown
                string panelKey = gameObject.name + "_Shown";
                // An object named "Hangar" uses the key "Hangar_Shown"; an unset variable reads as
                // false, so the first show barks.
                if (!DialogueLua.GetVariable(panelKey).AsBool)
                {
                    Bark();
                    DialogueLua.SetVariable(panelKey, true);
                }
            }
        }
        
    }
}
