/*
 * Selects a single target unit under the mouse, or a forced one, for a TargetSelector. ParseArgs
 * can change the team, unit and minion filters that Reset defaults. Each UpdateSelection rebuilds
 * _result from this frame's unit and moves the ground indicator, arrow and highlight through
 * UpdateHighlight. UpdateHighlight acts only when the unit changes, and _lastUnit carries that
 * comparison between frames. ValidateUnit applies team, summoner, taunt and invisibility rules and
 * is also called by other code to test units.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Derelicts
{
    public class UnitTargetSelector : TargetSelector
    {
        public float targetingDistance;

        /// <summary>
        /// CombatTeam.None disables the team filter in ValidateUnit.
        /// </summary>
        private CombatTeam _allowedTeam;
        private bool _includeUnits;
        private bool _includeMinions;
        private RaycastHit2D[] _hits;
        private CombatUnit _lastUnit;

        protected override void Reset()
        {
            _result = new TargetSelectorResult();
            _allowedTeam = CombatTeam.None;
            _includeUnits = true;
            _includeMinions = true;
            // A one-slot buffer, so only the first 2D ray intersection is looked at.
            _hits = new RaycastHit2D[1];
            _lastUnit = null;
            ForcedSelection = null;
            // Soft cursor stays on while selecting; StopSelection turns it off.
            InputManager.Instance.UseSoftCursor = true;
        }

        protected override void ParseArgs(Dictionary<string, object> args)
        {
            foreach (KeyValuePair<string, object> pair in args)
            {
                switch (pair.Key)
                {
                    case "team":
                        // The values are cast directly, so a value of the wrong type throws
                        // InvalidCastException.
                        _allowedTeam = (CombatTeam)pair.Value;
                        break;
                    case "units":
                        _includeUnits = (bool)pair.Value;
                        break;
                    case "minions":
                        _includeMinions = (bool)pair.Value;
                        break;
                    default:
                        // Unknown keys are logged and otherwise ignored.
                        Debug.Log("ParseArgs: unknown key " + pair.Key);
                        break;
                }
            }
        }

        protected override void StopSelection()
        {
            base.StopSelection();

            if (_result.units.Count > 0)
            {
                // Clears the current target's arrow and highlight before sending
                // ChangeTarget(null, false).
                _result.units[0].View.HUD.ShowArrow(false);
                _result.units[0].View.SetHighlight(false);
            }
            ChangeTarget(null, false);
            InputManager.Instance.UseSoftCursor = false;
        }

        protected override void UpdateSelection()
        {
            CombatUnit unit = null;

            // A forced selection skips the mouse raycast.
            if (ForcedSelection != null)
            {
                _indicator.gameObject.SetActive(true);
                unit = ForcedSelection;
            }
            else
            {
                Ray ray = _battlefieldCamera.ScreenPointToRay(Input.mousePosition);
                if (Physics2D.GetRayIntersectionNonAlloc(ray, _hits, Mathf.Infinity, LayerMask.GetMask("Unit")) > 0)
                {
                    _indicator.gameObject.SetActive(true);
                    unit = GetUnit(_hits[0].transform);
                }
            }

            _result.units.Clear();
            if (unit != null && ValidateUnit(unit))
            {
                _result.isValid = true;
                UpdateHighlight(unit);
                // When the unit changed, UpdateHighlight has already added it; when it didn't,
                // UpdateHighlight returns early and the unit is added here. The Contains check
                // stops a duplicate.
                if (!_result.units.Contains(unit))
                    _result.units.Add(unit);
            }
            else
            {
                _result.isValid = false;
                UpdateHighlight(null);
                _indicator.gameObject.SetActive(false);
            }

            // Stores the raw unit even if it failed validation, which UpdateHighlight compares
            // against next frame.
            _lastUnit = unit;
        }

        /// <summary>
        /// Walks up the parent chain from the hit sprite until a transform with a UnitView is
        /// found.
        /// </summary>
        protected CombatUnit GetUnit(Transform spriteTransform)
        {
            UnitView view = null;
            Transform t = spriteTransform;
            while (view == null)
            {
                view = t.GetComponent<UnitView>();
                t = t.parent;
            }

            return view.Unit;
        }

        public override bool ValidateUnit(CombatUnit unit)
        {
            CombatUnit active = CombatManager.Instance.GetCurrentUnit();
            CombatUnit[] taunters = CombatManager.Instance.GetTaunters(_allowedTeam);

            // Checks run in order: team filter, then summoner (units have no Summoner, minions
            // have one), then taunt, then invisibility.
            if (_allowedTeam != CombatTeam.None && unit.Team != _allowedTeam)
                return false;

            if (!_includeUnits && unit.Summoner == null)
                return false;
            if (!_includeMinions && unit.Summoner != null)
                return false;

            // Taunted single target attacks must target taunter
            if (unit.Team != active.Team && taunters.Length > 0)
            {
                if (Array.IndexOf(taunters, unit) == -1)
                    return false;
            }

            // Can't target invisible units
            if (unit.Stats[StatType.Invisibility] > 0.0f && unit.Team != active.Team)
                return false;

            return true;
        }

        /// <summary>
        /// The early return means the sound, arrow and ChangeTarget fire only when the target
        /// actually changes.
        /// </summary>
        private void UpdateHighlight(CombatUnit unit)
        {
            if (unit == _lastUnit)
                return;

            _result.units.Clear();

            if (_lastUnit != null)
            {
                _lastUnit.View.HUD.ShowArrow(false);
                _lastUnit.View.SetHighlight(false);
            }

            if (unit != null)
            {
                if (unit != _lastUnit)
                {
                    _renderer.color = _indicatorColor;

                    Vector3 pos = unit.View.transform.position;
                    pos.x -= unit.View.spriteOffset.x;
                    pos.y = 0.01f;
                    // Puts the indicator on the ground under the sprite. Example: a view tilted 45
                    // degrees with spriteOffset.y 2 moves z back by 2 × tan 45° / 2 = 1.
                    pos.z -= unit.View.spriteOffset.y * Mathf.Tan(Mathf.Deg2Rad * unit.View.transform.rotation.eulerAngles.x) / 2.0f;

                    unit.View.HUD.ShowArrow(true);
                    unit.View.SetHighlight(true);

                    _indicator.transform.position = pos;
                    AudioManager.PlayUISound("Unit Targeted");

                    _result.units.Add(unit);
                    ChangeTarget(_result.units, true);
                }
            }
            else
            {
                // A clear color hides the indicator. ChangeTarget(null) is sent only if a unit had
                // been targeted.
                _renderer.color = Color.clear;
                if (_lastUnit != null)
                    ChangeTarget(null, true);
            }
        }
    }
}
