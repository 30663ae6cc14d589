/*
 * Base of the views that show a timed effect on a combat unit. CreateEffect loads the effect's
 * prefab by name from the UnitEffects resources folder, instantiates it and runs Setup, which
 * attaches the view to the unit's view. Cleanup destroys the view; subclasses that animate their
 * exit call the base Cleanup once that animation is over.
 */
using UnityEngine;

namespace Derelicts
{
    public class UnitEffectView : MonoBehaviour
    {
        /// <summary>
        /// Folder under Resources that holds the effect prefabs, e.g. "UnitEffects/RadiationEffect".
        /// </summary>
        public const string EffectsPath = "UnitEffects";

        protected CombatUnit _unit;

        /// <summary>
        /// Returns null when the prefab is missing or carries no UnitEffectView, so the effect
        /// itself still works without a view.
        /// </summary>
        public static UnitEffectView CreateEffect(string prefabName, CombatUnit unit)
        {
            GameObject prefab = Resources.Load<GameObject>(EffectsPath + "/" + prefabName);
            if (prefab == null)
            {
                Debug.LogWarning("Unit effect prefab not found: " + prefabName);
                return null;
            }

            GameObject effectObject = Instantiate(prefab);
            UnitEffectView view = effectObject.GetComponent<UnitEffectView>();
            if (view == null)
            {
                Debug.LogError("Unit effect prefab has no UnitEffectView: " + prefabName);
                Destroy(effectObject);
                return null;
            }

            view.Setup(unit);
            return view;
        }

        public virtual void Setup(CombatUnit unit)
        {
            _unit = unit;
            // The view follows the unit, so it moves and disappears with it.
            if (unit.View != null)
            {
                transform.SetParent(unit.View.transform, false);
            }
        }

        public virtual void Cleanup()
        {
            Destroy(gameObject);
        }
    }
}
