/*
 * Fills GameManager.State.Starmap. With no save file name and no override, it adds the configured
 * fixed ships. Otherwise it generates three ships, one each for levels 1 to 3. Each ship gets an
 * unused name and a unique registry, a mass label, and a position spaced from ships already on the
 * map. It also gets a distance-based price and up to two quests tagged with the ship name. Every
 * helper reads the starmap, so each ship added changes what the next one may pick.
 */
using System.Collections.Generic;
using UnityEngine;
using PixelCrushers.DialogueSystem;

namespace Derelicts {
    public static class StarmapGenerator {
        private const float minDistance = 5f;
        private const float tier1MaxDistance = 20f;
        private const float distanceSeparation = 8f;

        /// <summary>
        /// Static, so map names stay unique across repeated calls for as long as the class stays
        /// loaded.
        /// </summary>
        static int shipId = 0;

        /// <summary>
        /// Generates the star map
        /// </summary>
        public static void PopulateStarmap() {
            // The fixed path builds entries through the ShipInfo constructor, so those ships get
            // empty quest lists and no quests are picked.
            if (string.IsNullOrEmpty(GameManager.Instance.SaveFileName) && !GameManager.Instance.alwaysUseGeneratedStarmap) {
                foreach (var fixedShip in GameManager.Config.defaultStarmapContents) {
                    GameManager.State.Starmap.Add(new SavedShipInfo(fixedShip));
                }
                return;
            }

            var contentGenerator = GameManager.Instance.GetComponent<QuestContentGenerator>();

            // Quest title keys to exclude
            string[] excludeTitles = { "Tier1" };

            // Generate ship info data
            for (int i = 1; i <= 3; ++i) {
                var entry = new SavedShipInfo();

                // Generate ship data
                var names = GetShipNamesForLevel(i);
                entry.ShipName = names[Random.Range(0, names.Length)];
                // For example, a name "Vega" at level 2 with shipId 5 becomes "Ship_Vega_2_5".
                entry.MapName = string.Format("Ship_{0}_{1}_{2}", entry.ShipName, i, shipId++);

                var gridParams = GameManager.Config.tier1ShipParameters;

                // Deal with this here for now
                entry.ShipParameters = gridParams[Random.Range(0, gridParams.Length)].GetParameters();
                entry.ShipParameters.ShipLevel = i;

                // Generate registry info
                entry.Registry = GetUniqueRegistryName();

                // Integer Random.Range excludes its upper bound, so mass is 0 to 4. The label runs
                // from 5,000,000 to 7,000,000 T in steps of 500,000, with the separator set by the
                // current culture.
                int mass = Random.Range(0, 5);
                entry.Mass = string.Format("{0:0,0} T", (5000000 + mass * 500000));

                float heading;
                float distance;

                GetHeadingAndDistance(i, out heading, out distance);

                entry.Heading = heading;
                // Rounded to one decimal place: 12.345 becomes 123 tenths and then 12.3.
                entry.Distance = (Stats.RoundToInt(distance * 10)) / 10.0f;

                // For a distance of 12.3, this gives 250 + round(7.3) × 5 = 285; distances from 5
                // to 20 give prices from 250 to 325.
                entry.TravelPrice = 250 + (Stats.RoundToInt(entry.Distance - 5)*5);

                // Generate initial quests
                DerelictsDialogueUI.Instance.MuteAlerts = true;

                var quests = new List<string>();
                // Only the main quest is set Active, inside the muted block; the side quest is
                // only tagged with the ship. Either may be missing, so a ship can have zero, one
                // or two quests.
                var mainQuest = contentGenerator.PickUnusedQuest("Main", excludeTitles);
                if (!string.IsNullOrEmpty(mainQuest)) {
                    DialogueLua.SetQuestField(mainQuest, "Ship", entry.ShipName);
                    quests.Add(mainQuest);

                    QuestLog.SetQuestState(mainQuest, QuestState.Active);
                }

                var sideQuest = contentGenerator.PickUnusedQuest("Side", excludeTitles);
                if (!string.IsNullOrEmpty(sideQuest)) {
                    DialogueLua.SetQuestField(sideQuest, "Ship", entry.ShipName);
                    quests.Add(sideQuest);
                }

                entry.Quests = quests.ToArray();

                DerelictsDialogueUI.Instance.MuteAlerts = false;
                Debug.Log(string.Format("Quests for {0}: {1}", entry.ShipName, string.Join(",", entry.Quests)));

                GameManager.State.Starmap.Add(entry);
            }
        }

        /// <summary>
        /// The level is clamped to 1–10 and then used as a 0-based index into the per-level name
        /// lists. Splitting on commas and spaces turns "Alpha, Beta" into two names, so a single
        /// name cannot contain a space. Names already on the starmap are dropped.
        /// </summary>
        public static string[] GetShipNamesForLevel(int level) {
            level = Mathf.Clamp(level, 1, 10);

            var shipNames = GameManager.Config.shipNamesPerLevel[level - 1];

            var names = shipNames.Split(new char[] {
                ',',
                ' '
            }, System.StringSplitOptions.RemoveEmptyEntries);

            // Remove names that already exist
            var unused = new List<string>();
            foreach (var name in names) {
                var slot = GameManager.State.Starmap.Find(ship => ship.ShipName.Equals(name));
                if (slot == null) {
                    unused.Add(name);
                }
            }
            return unused.ToArray();
        }

        /// <summary>
        /// Draws "D." plus a number from 100 to 999, and draws again until no starmap ship has that
        /// registry.
        /// </summary>
        private static string GetUniqueRegistryName() {
            bool ok = false;

            var registry = string.Empty;
            while (!ok) {
                registry = string.Format("D.{0:D3}", UnityEngine.Random.Range(100, 1000));

                var slot = GameManager.State.Starmap.Find(ship => ship.Registry.Equals(registry));
                if (slot == null) {
                    ok = true;
                }
            }

            return registry;
        }

        /// <summary>
        /// Each try draws a heading from 0 to 360° and a distance from 5 to 20. It uses the law of
        /// cosines to find the nearest existing ship. For two ships at distance 10 and 60° apart, d
        /// = √(100 + 100 − 200 × 0.5) = 10. A try is accepted once the nearest ship is at least 8
        /// away. With an empty starmap the minimum stays infinite, so the first try passes. n
        /// counts down from 100 to 0, allowing at most 101 tries, and after the last one the final
        /// values stay in the out parameters.
        /// </summary>
        private static void GetHeadingAndDistance(int level, out float heading, out float distance) {
            int attempts = 100;

            int n;

            do {
                float dist = float.PositiveInfinity;

                heading = Random.Range(0f, 360f);
                distance = Random.Range(minDistance, tier1MaxDistance);

                foreach(var entry in GameManager.State.Starmap) {
                    float d = Mathf.Sqrt(distance*distance + entry.Distance*entry.Distance - 2 * distance*entry.Distance * Mathf.Cos(heading*Mathf.Deg2Rad - entry.Heading * Mathf.Deg2Rad));
                    dist = Mathf.Min(dist, d);
                }

                if (dist >= distanceSeparation) {
                    break;
                }

                n = attempts;
                --attempts;
            } while (n > 0);
        }
    };
}
