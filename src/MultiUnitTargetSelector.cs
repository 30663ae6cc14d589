/*
 * Picks a target unit under the mouse, or ForcedSelection when it is set, and can add its
 * neighbours. The units and a validity flag go into _result. Reset sets defaults and ParseArgs
 * overrides them from a key/value dictionary. Each UpdateSelection then raycasts, validates, adds
 * adjacent units according to the adjacent setting and calls UpdateHighlight. UpdateHighlight
 * compares the result with the previous frame's list in _lastUnits, moving the indicator, arrow
 * and highlight and calling ChangeTarget only when the target set changes. StopSelection clears
 * the highlight and target and turns off the soft cursor.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using DG.Tweening;

namespace Derelicts
{
    /// <summary>
    /// A selector that targets a single unit plus all units adjacent to it.
    /// </summary>
    public class MultiUnitTargetSelector : TargetSelector
    {
        public float targetingDistance;

        private CombatTeam _allowedTeam;
        /// <summary>
        /// 0 targets a single unit, 1 adds neighbours on one side picked from the hit point, and 2
        /// adds the units GetAdjacentUnits returns for direction 0.
        /// </summary>
        private int _adjacent;
        private bool _includeUnits;
        private bool _includeMinions;

        /// <summary>
        /// Only one hit is kept, so overlapping units report just one.
        /// </summary>
        private RaycastHit2D[] _hits;

        /// <summary>
        /// Snapshot of the previous frame's result. Its first entry is the main unit, which carries
        /// the arrow and highlight.
        /// </summary>
        private List<CombatUnit> _lastUnits;

        protected override void Reset()
        {
            _result = new TargetSelectorResult();

            _allowedTeam = CombatTeam.None;
            _adjacent = 0;
            _includeUnits = true;
            _includeMinions = true;

            _hits = new RaycastHit2D[1];

            _lastUnits = new List<CombatUnit>();

            ForcedSelection = null;

            InputManager.Instance.UseSoftCursor = true;
        }

        protected override void ParseArgs(Dictionary<string, object> args)
        {
            foreach (KeyValuePair<string, object> pair in args)
            {
                switch (pair.Key)
                {
                    case "team":
                        // Values are unboxed directly, so each must hold exactly the expected
                        // type; for example, a long stored under "adjacent" throws
                        // InvalidCastException. Unknown keys are logged and skipped.
                        _allowedTeam = (CombatTeam)pair.Value;
                        break;

                    case "adjacent":
                        _adjacent = (int)pair.Value;
                        break;

                    case "units":
                        _includeUnits = (bool)pair.Value;
                        break;

                    case "minions":
                        _includeMinions = (bool)pair.Value;
                        break;

                    default:
                        Debug.Log("ParseArgs: unknown key " + pair.Key);
                        break;
                }
            }
        }

        protected override void StopSelection()
        {
            base.StopSelection();

            if (_lastUnits.Count > 0)
            {
                // Only the main unit carries the arrow and highlight, so only it needs clearing.
                _lastUnits[0].View.HUD.ShowArrow(false);
                _lastUnits[0].View.SetHighlight(false);
            }

            ChangeTarget(null, false);
            InputManager.Instance.UseSoftCursor = false;
        }

        protected override void UpdateSelection()
        {
            CombatUnit newSelection = null;

            if (ForcedSelection != null)
            {
                _indicator.gameObject.SetActive(true);
                newSelection = ForcedSelection;
            }
            else
            {
                Ray ray = _battlefieldCamera.ScreenPointToRay(Input.mousePosition);
                // The ray only hits colliders on the Unit layer.
                if (Physics2D.GetRayIntersectionNonAlloc(ray, _hits, Mathf.Infinity, LayerMask.GetMask("Unit")) > 0)
                {
                    _indicator.gameObject.SetActive(true);
                    newSelection = GetUnit(_hits[0].transform);
                }
            }

            if (newSelection != null && ValidateUnit(newSelection))
            {
                _result.units.Clear();
                _result.units.Add(newSelection);

                if (_adjacent == 1)
                {
                    Bounds bounds = newSelection.View.GetBounds();

                    // The side is chosen from the hit point: a hit below the unit's bounds centre
                    // gives -1, otherwise 1. A forced selection always tries 1 first. If that side
                    // has no units, the other side is used.
                    int direction = (ForcedSelection == null && _hits[0].point.y < bounds.center.y) ? -1 : 1;
                    CombatUnit[] units = CombatManager.Instance.Battlefield.GetAdjacentUnits(newSelection, direction);

                    if (units.Length == 0)
                    {
                        direction = -direction;
                        units = CombatManager.Instance.Battlefield.GetAdjacentUnits(newSelection, direction);
                    }

                    _result.units.AddRange(units);
                }
                else if (_adjacent == 2)
                {
                    _result.units.AddRange(CombatManager.Instance.Battlefield.GetAdjacentUnits(newSelection, 0));
                }

                UpdateHighlight();
                _result.isValid = true;
            }
            else
            {
                _result.units.Clear();

                UpdateHighlight();
                _result.isValid = false;
            }

            // This must come after UpdateHighlight, which compares the new result with the
            // previous one still held here.
            _lastUnits.Clear();
            _lastUnits.AddRange(_result.units);
        }

        private void UpdateHighlight()
        {
            CombatUnit newUnit = null;
            if (_result.units.Count > 0)
            {
                newUnit = _result.units[0];
            }

            //remove arrow & highlight
            if (_lastUnits.Count > 0 && newUnit != _lastUnits[0] && _lastUnits[0] != null)
            {
                _lastUnits[0].View.HUD.ShowArrow(false);
                _lastUnits[0].View.SetHighlight(false);
            }

            if (newUnit != null)
            {
                //check if different than last
                bool different = false;
                // Lists are compared element by element in order, so the same units in a different
                // order count as a change.
                if (_result.units.Count != _lastUnits.Count)
                {
                    different = true;
                }
                else
                {
                    for (int i = 0; i < _result.units.Count; i++)
                    {
                        if (_result.units[i] != _lastUnits[i])
                        {
                            different = true;
                            break;
                        }
                    }
                }

                //update arrow & highlight
                if (different)
                {
                    //calculate center
                    Vector3 center = Vector3.zero;
                    foreach (CombatUnit unit in _result.units)
                    {
                        Vector3 c = unit.View.transform.position;
                        // Each unit's ground point is found by removing the sprite offset. For
                        // example, with the view tilted 30° on x (tan ≈ 0.577) and spriteOffset.y
                        // = 2, z shrinks by 0.577.
                        c.x -= unit.View.spriteOffset.x;

                        //adjust y to 0 since targeting plane is at y = 0
                        c.y = 0.01f;

                        //move y to proper position along z axis
                        c.z -= unit.View.spriteOffset.y * Mathf.Tan(Mathf.Deg2Rad * unit.View.transform.rotation.eulerAngles.x) / 2;

                        center += c;
                    }

                    // The indicator sits at the average ground point and stretches along y by the
                    // unit count; for example, 3 units give a y scale of 3.
                    center /= _result.units.Count;

                    Vector3 scale = Vector3.one;
                    scale.y *= _result.units.Count;

                    _renderer.color = _indicatorColor;
                    _indicator.transform.position = center;
                    _indicator.transform.localScale = scale;

                    newUnit.View.HUD.ShowArrow(true);
                    newUnit.View.SetHighlight(true);

                    AudioManager.PlayUISound("Unit Targeted");

                    ChangeTarget(_result.units, true);
                }
            }
            else
            {
                //hide renderer
                _renderer.color = Color.clear;

                //send event if needed
                if (_lastUnits.Count > 0 && _lastUnits[0] != null)
                {
                    // ChangeTarget(null) is sent only when the previous frame had a unit, so
                    // losing a target raises it once.
                    ChangeTarget(null, true);
                }
            }
        }

        protected CombatUnit GetUnit(Transform spriteTransform)
        {
            UnitView view = null;

            //traverse hierarchy upwards until we find a view
            Transform parent = spriteTransform;
            // Walks up the parents until a UnitView turns up. The hit transform must sit under
            // one; otherwise the walk reaches a null parent and throws.
            while (view == null)
            {
                view = parent.GetComponent<UnitView>();
                parent = parent.parent;
            }

            return view.Unit;
        }

        public override bool ValidateUnit(CombatUnit unit)
        {
            if (unit == null)
            {
                return false;
            }

            CombatUnit currentUnit = CombatManager.Instance.GetCurrentUnit();
            CombatUnit[] taunts = CombatManager.Instance.GetTaunters(_allowedTeam);

            if (_allowedTeam != CombatTeam.None && unit.Team != _allowedTeam)
            {
                return false;
            }

            // A unit with no Summoner counts as a unit, and one with a Summoner counts as a
            // minion.
            if (!_includeUnits && unit.Summoner == null ||
                !_includeMinions && unit.Summoner != null)
            {
                return false;
            }

            // While any taunter exists, units on teams other than the acting unit's can be picked
            // only if they are taunters.
            if (unit.Team != currentUnit.Team && taunts.Length > 0 && Array.IndexOf(taunts, unit) == -1)
            {
                return false;
            }

            // Invisible units can still be picked by their own team, but never by opponents.
            if (unit.Stats[StatType.Invisibility] > 0 && unit.Team != currentUnit.Team)
            {
                return false;
            }

            return true;
        }
    }
}
