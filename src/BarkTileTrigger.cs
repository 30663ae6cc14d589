/*
 * Tile content that plays a bark from a prefab's BarkUITrigger the first time the player enters
 * the room. It records that the bark was shown in its save data, and on leaving it closes any bark
 * still playing.
 */
using UnityEngine;

namespace Derelicts
{
	public class BarkTileTrigger : TileContents
	{
        public BarkTileTriggerData saveData;

        private BarkUITrigger _barkTrigger;

        public override TileContentData SaveData
        {
            get
            {
                return saveData;
            }
            set
            {
                saveData = (BarkTileTriggerData)value;
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            GameObject prefab = LoadPrefab(saveData.BarkPrefabPath);
            if(prefab != null)
            {
                _barkTrigger = prefab.GetComponent<BarkUITrigger>();
            }
        }

        public override void OnEnterRoom()
        {
            if (!saveData.HasBeenShown)
            {
                // Initialize must have run and found a BarkUITrigger on the prefab, or
                // _barkTrigger is null here.
                _barkTrigger.Bark();
                saveData.HasBeenShown = true;
            }
        }

        public override void OnExitRoom()
        {
            var barkUI = DerelictsDialogueUI.Instance.barkUI;
            if(barkUI.IsPlaying)
            {
                barkUI.OnContinue();
            }
        }
    }
}
