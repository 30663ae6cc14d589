using System.Linq;
using UnityEngine;

namespace Derelicts
{
    public class EnemySpawn : TileContents
    {
        public EnemySpawnData saveData;

        public override TileContentData SaveData
        {
            get { return saveData;}
            set { saveData = (EnemySpawnData) value; }
        }

        public override void OnPrepareRoom()
        {
            
            // check if already has a TileNPC. If so don't use spawned unit since they might be involved in dialogue, so we have to use their exact prefab
            TileNPC npc = Tile.GetContents<TileNPC>();
            if (npc != null && npc.saveData.UnitTemplatePaths != null && npc.saveData.UnitTemplatePaths.Length > 0) return;
            
            
            // dont spawn if already has combatants
            if (CombatManager.Instance.Units.Any(u => u.Team == CombatTeam.Enemy)) return;

            // spawn combatants
            foreach (string path in saveData.UnitTemplatePaths)
            {
                UnitTemplate template = AssetPath.Load<UnitTemplate>(path);
                if (template == null)
                {
                    Debug.Log("Unit template not found, path: " + path);
                    continue;
                }
                CombatManager.Instance.AddUnit(template.GetUnit(0), template.unitView, template.characterMap);
            }
        }
    }
}
