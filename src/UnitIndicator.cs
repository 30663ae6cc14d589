/*
 * Tracks one "active" unit and shows its arrow on both its HUD and its turn order element. The
 * active unit comes from hovering turn order elements or from a per-frame coroutine that raycasts
 * from the mouse into the "Unit" layer. SetEnabled subscribes to panel hover and unit-killed
 * events on its first call; OnDisable unsubscribes and clears _panel, so the next SetEnabled
 * subscribes again. Every change goes through SetActiveUnit, which hides the previous unit's
 * arrows before showing the new ones.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Derelicts
{
    public class UnitIndicator : MonoBehaviour
    {
        private CombatUnit _activeUnit;
        private CombatUnit _hoveredUnit;
        private TurnOrderPanel _panel;
        /// <summary>
        /// Holds at most three raycast hits; any further hits are dropped.
        /// </summary>
        private RaycastHit[] _hits;
        private bool _indicatorEnabled;

        private Coroutine _updateCoroutine;

        private void Awake()
        {
            _hits = new RaycastHit[3];
            _indicatorEnabled = true;
        }

        public void SetEnabled(bool enabled)
        {
            if (_panel == null)
            {
                _panel = CombatUIManager.Instance.TurnOrderPanel;
                _panel.OnElementHover += OnElementHover;
                Events.OnUnitKilled += OnUnitKilled;
            }

            _indicatorEnabled = enabled;
            if (enabled)
            {
                if (_updateCoroutine == null)
                    _updateCoroutine = StartCoroutine(UpdateIndicator());
                // If a turn order element is already hovered when enabling, it becomes active at
                // once instead of waiting for the next hover event.
                if (_hoveredUnit != null)
                    SetActiveUnit(_hoveredUnit);
            }
            else
            {
                if (_updateCoroutine != null)
                {
                    StopCoroutine(_updateCoroutine);
                    _updateCoroutine = null;
                }
                if (_activeUnit != null)
                {
                    // View and HUD might be destroyed if the unit's dead
                    if (_activeUnit.View.HUD != null)
                        _activeUnit.View.HUD.ShowArrow(false);
                    _panel.GetUnitElement(_activeUnit).ShowArrow(false);
                    _activeUnit = null;
                }
            }
        }

        private void OnDisable()
        {
            if (_panel != null)
            {
                _panel.OnElementHover -= OnElementHover;
                Events.OnUnitKilled -= OnUnitKilled;
                _panel = null;
            }
        }

        private void OnUnitKilled(CombatUnit unit)
        {
            if (_activeUnit == unit)
                SetActiveUnit(null);
        }

        private void SetActiveUnit(CombatUnit unit)
        {
            // Passing the current unit again skips the hide step and just shows its arrows again.
            if (_activeUnit != null && _activeUnit != unit)
            {
                // don't show arrow if the unit is dead
                if (_activeUnit.View.HUD != null)
                    _activeUnit.View.HUD.ShowArrow(false);
                TurnOrderElement el = _panel.GetUnitElement(_activeUnit);
                if (el != null)
                    el.ShowArrow(false);
            }

            _activeUnit = unit;

            if (_activeUnit != null)
            {
                if (_activeUnit.View.HUD != null)
                    _activeUnit.View.HUD.ShowArrow(true);
                TurnOrderElement el = _panel.GetUnitElement(_activeUnit);
                if (el != null)
                    el.ShowArrow(true);
            }
        }

        private void OnElementHover(TurnOrderElement element, bool hovering)
        {
            // Recorded even while disabled, so SetEnabled(true) can pick up the hovered unit.
            _hoveredUnit = hovering ? element.Unit : null;
            if (!_indicatorEnabled)
                return;
            // Leaving the active element clears it. Entering another element switches only when no
            // selector is active or the selector accepts that unit.
            if (_activeUnit == element.Unit && !hovering)
                SetActiveUnit(null);
            else if (_activeUnit != element.Unit && hovering)
            {
                // Only snap to hovered unit if targeter allows it
                if (CombatUIManager.Instance.ActiveSelector == null ||
                    CombatUIManager.Instance.ActiveSelector.ValidateUnit(element.Unit))
                    SetActiveUnit(element.Unit);
            }
        }

        private IEnumerator UpdateIndicator()
        {
            int mask = LayerMask.GetMask("Unit");

            while (_indicatorEnabled)
            {
                // Over UI with no turn order element hovered, the active unit is cleared and no
                // ray is cast this frame.
                if (_hoveredUnit == null && EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
                {
                    SetActiveUnit(null);
                    yield return null;
                    continue;
                }

                Ray ray = CombatUIManager.Instance.BattlefieldCamera.ScreenPointToRay(Input.mousePosition);
                int numHits = Physics.RaycastNonAlloc(ray, _hits, 1000.0f, mask);

                if (numHits > 0)
                {
                    // get closest hit
                    float dist = Mathf.Infinity;
                    int i = -1;
                    // Picks the nearest hit whose unit is alive. Example: distances 5 (dead), 8
                    // and 12 select the hit at 8.
                    for (int ihit = 0; ihit < numHits; ihit++)
                    {
                        if (_hits[ihit].transform != null && _hits[ihit].distance < dist)
                        {
                            CombatUnit unit = _hits[ihit].transform.GetComponent<UnitView>().Unit;
                            if (unit.IsDead)
                                continue;
                            i = ihit;
                            dist = _hits[ihit].distance;
                        }
                    }

                    // Stays -1 when every hit is dead, which leaves the active unit unchanged.
                    if (i != -1)
                    {
                        UnitView view = _hits[i].transform.GetComponent<UnitView>();
                        if (view != null && view.Unit != _activeUnit)
                            SetActiveUnit(view.Unit);
                    }
                }
                else if (_hoveredUnit == null)
                    SetActiveUnit(null);

                yield return null;
            }
        }
    }
}
