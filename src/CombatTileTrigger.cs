/*
 * Tile content that reacts to the end of a combat: EndCombat stores the result and callback, then
 * starts a coroutine that subclasses can override.
 */
using UnityEngine;
using System.Collections;

namespace Derelicts
{
    public class CombatTileTrigger : TileContents
    {
        protected System.Action _callback;

        protected CombatResult _result;

        protected void Start()
        {
        }

        public virtual void EndCombat(CombatResult result, System.Action callback)
        {
            _result = result;
            _callback = callback;
            StartCoroutine(PostCombatAction(result));
        }

        /// <summary>
        /// The base version just invokes the stored callback and finishes.
        /// </summary>
        protected virtual IEnumerator PostCombatAction(CombatResult result)
        {
            _callback.SafeInvoke();
            yield break;
        }
    }
}
