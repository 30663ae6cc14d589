/*
 * An asset made from the "Derelicts/Ship Info" menu, holding one star map ship's values.
 * SavedShipInfo copies these fields into and out of its own properties.
 */
using UnityEngine;

namespace Derelicts {
    [CreateAssetMenu(menuName = "Derelicts/Ship Info")]
    public class ShipInfo : ScriptableObject {
        public string shipName;
        public string mapName;
        public ShipParametersTemplate shipTemplate;
        public int travelPrice;
        public string registry;
        public float heading;
        public float distance;
        public string mass;
        public string colorTheme;
    }
}
