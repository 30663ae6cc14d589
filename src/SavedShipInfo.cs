using UnityEngine;

namespace Derelicts {
    /// <summary>
    /// Contains the serializable information for our star map data
    /// </summary>
    public class SavedShipInfo {
        public SavedShipInfo() { }

        public SavedShipInfo(ShipInfo info) {
            ShipName = info.shipName;
            MapName = info.mapName;
            TravelPrice = info.travelPrice;
            Registry = info.registry;
            Heading = info.heading;
            Distance = info.distance;
            Mass = info.mass;
            ColorTheme = info.colorTheme;
            Quests = new string[0];

            if (info.shipTemplate != null) {
                ShipParameters = info.shipTemplate.GetParameters();
            }
        }

        public string ShipName { get; set; }

        public string MapName { get; set; }

        // Template to use for this particular map
        public ShipParameters ShipParameters { get; set; }

        // Cost to travel to this ship
        public int TravelPrice { get; set; }

        // Ship's registry ID
        public string Registry { get; set; }

        // 0..360
        public float Heading { get; set; }

        public float Distance { get; set; }

        // for display
        public string Mass { get; set; }

        // The color tone of this ship's map
        public string ColorTheme { get; set; }

        // The quests generated for this ship
        public string[] Quests { get; set; }

        public ShipInfo GetShipInfo() {
            var info = ScriptableObject.CreateInstance<ShipInfo>();

            info.shipName = ShipName;
            info.mapName = MapName;
            info.travelPrice = TravelPrice;
            info.registry = Registry;
            info.heading = Heading;
            info.distance = Distance;
            info.mass = Mass;
            info.colorTheme = ColorTheme;

            return info;
        }
    }
}
