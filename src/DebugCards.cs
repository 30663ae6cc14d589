/*
 * Data holders for debug card setups: unit names paired with card IDs, and a scene component
 * listing cards with a discard flag.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Derelicts
{
    public class UnitCardsDebug
    {
        public string unitName;
        public string[] cardIDs;
    }

    public class ForceCards : MonoBehaviour
    {
        public string unitName;
        public bool discard;
        [CardProperty()]
        public List<string> cards;
    }
}
