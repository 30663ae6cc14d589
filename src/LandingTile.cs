/*
 * Adds a return-to-station button and CIMS button blinking to the room of a landing tile.
 * OnPrepareRoom creates the button from the prefab path in the save data. OnEnterRoom attaches its
 * click handler and starts blinking, and OnExitRoom destroys the button and stops blinking. The
 * shared _returnButton field links these steps, so they must run in order: prepare, then enter,
 * then exit.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
    /// <summary>
    /// Defines the extra components and methods of a landing tile
    /// </summary>
    public class LandingTile : TileContents
    {
        public LandingTileData saveData;

        public override TileContentData SaveData
        {
            get { return saveData; }
            // The cast throws if the value is some other TileContentData type.
            set { saveData = (LandingTileData)value; }
        }

        private GameObject _returnButton;
        private DG.Tweening.Sequence _cimsButtonBlinker;

        public override void OnPrepareRoom()
        {
            // With no path, _returnButton stays null, so the enter and exit handlers skip all
            // button work.
            if (string.IsNullOrEmpty(saveData.ReturnButtonPrefabPath))
                return;

            // instantiate return button UI
            var buttonPrefab = AssetPath.Load<GameObject>(saveData.ReturnButtonPrefabPath);
            _returnButton = Instantiate(buttonPrefab);
            // Passing false keeps the prefab's local layout, so the button is placed relative to
            // the room canvas.
            _returnButton.transform.SetParent(UIManager.Instance.RoomCanvas.transform, false);
            _returnButton.transform.SetAsFirstSibling();    // we want the button to display behind the room elements
        }

        public override void OnEnterRoom()
        {
            // The click handler is attached on entering the room, not when the button is created.
            if (_returnButton != null)
                _returnButton.GetComponent<Button>().onClick.AddListener(OnReturnButton);

            // start the CIMS button animation
            if (UIManager.Instance.CIMSButton != null)
            {
                var animator = UIManager.Instance.CIMSButton.GetComponent<ButtonShiner>();
                if (animator != null) animator.SetBlinking(true);
            }
        }

        public override void OnExitRoom()
        {
            if (_returnButton != null)
            {
                Destroy(_returnButton.gameObject);
                // Clearing the reference makes later calls skip the button until OnPrepareRoom
                // creates a new one.
                _returnButton = null;
            }

            // stop the CIMS button animation
            if (UIManager.Instance.CIMSButton != null)
            {
                var animator = UIManager.Instance.CIMSButton.GetComponent<ButtonShiner>();
                if (animator != null)
                    animator.SetBlinking(false);
            }
        }

        void OnReturnButton()
        {
            GameManager.Instance.ReturnToStation();
        }
    }
}
