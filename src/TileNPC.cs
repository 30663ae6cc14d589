/*
 * Tile content that holds NPC data and, when its room is prepared, replaces the enemy combat units
 * with units from the template paths in that data, unless the tile's encounter has been cleared.
 */
using UnityEngine;

namespace Derelicts
{
    public class TileNPC : TileContents
    {
        public TileNPCData saveData;

        public override TileContentData SaveData
        {
            get { return saveData; }
            set { saveData = (TileNPCData) value; }
        }

        public string ButtonText
        {
            // Falls back to TALK when the data leaves the label null or empty.
            get { return string.IsNullOrEmpty(saveData.ButtonText) ? "TALK" : saveData.ButtonText; }
        }

        public override void OnPrepareRoom()
        {
            // Enemy units are removed first, even when no new units are added afterwards.
            CombatManager.Instance.RemoveEnemyUnits();
            var encounter = Tile.GetContents<EncounterTile>();

            // Units load when the tile has no encounter content or its encounter is not yet
            // cleared.
            if (encounter == null || !encounter.IsCleared)
            {
                if (saveData.UnitTemplatePaths != null)
                {
                    foreach (var path in saveData.UnitTemplatePaths)
                    {
                        // A path that loads no template is logged and skipped, and the other paths
                        // still load; each template adds only its unit at index 0.
                        var combatTemplate = AssetPath.Load<UnitTemplate>(path);

                        if (combatTemplate == null)
                        {
                            Debug.Log(@"Unit template not found, path: " + path);
                            continue;
                        }


                        CombatManager.Instance.AddUnit(combatTemplate.GetUnit(0), combatTemplate.unitView, combatTemplate.characterMap);
                    }
                }
            }
        }
    }
}
