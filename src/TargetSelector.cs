/*
 * Base for combat target pickers: SelectTarget arms a selection with a callback, subclasses fill
 * _result in UpdateSelection every frame while selecting, and CheckInput accepts on left click or
 * cancels on Escape or right click. Accepting and cancelling both go through StopSelection, which
 * hides the indicator, deactivates this object and ends unit selection in the combat UI.
 * Subclasses supply Reset, ParseArgs, ValidateUnit and UpdateSelection, and move the shared
 * indicator sprite with TweenHighlight.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace Derelicts
{

    /// <summary>
    /// Outcome handed to the callback; isValid is false on cancel or when a new selection pre-empts
    /// a running one.
    /// </summary>
    public class TargetSelectorResult
    {
        public bool isValid;
        public List<CombatUnit> units = new List<CombatUnit>();
    }

    public abstract class TargetSelector : MonoBehaviour
    {
        public GameObject unitIndicatorPrefab;

        public event System.Action<List<CombatUnit>> OnTargetChanged;

        // Properties
        public CombatUnit ForcedSelection { get; set; }

        // Protected vars
        protected Camera _battlefieldCamera;
        protected Transform _indicator;
        protected SpriteRenderer _renderer;
        protected Color _indicatorColor;
        protected Color _dimmedColor;
        Tweener _positionTween;
        Tweener _scaleTween;

        protected bool _isSelecting;
        /// <summary>
        /// Set when selection starts so the first CheckInput skips input, keeping the click that
        /// opened targeting from accepting it on the same frame.
        /// </summary>
        protected bool _stateChanged;
        protected TargetSelectorResult _result;
        protected TargetSelectorDelegate _resultCallback;



        #region Time Monobehavior callbacks
        protected virtual void Awake()
        {
            _indicator = Instantiate(unitIndicatorPrefab).transform;
            _renderer = _indicator.GetComponent<SpriteRenderer>();
            _indicatorColor = _renderer.color;
            // Multiplying a Color scales all four channels, alpha included: (1, 1, 1, 1) becomes
            // (0.6, 0.6, 0.6, 0.6).
            _dimmedColor = _indicatorColor * 0.6f;
            _battlefieldCamera = GameObject.Find("BattlefieldCamera").GetComponent<Camera>();

            _indicator.gameObject.SetActive(false);
        }

        protected virtual void Start()
        {
        }
        #endregion



        #region Public methods
        public virtual void SelectTarget(TargetSelectorDelegate callback, Dictionary<string, object> args = null)
        {
            CombatUIManager.Instance.SetSelectorTargets(null);

            // A selection still running is ended by reporting an invalid result to its callback
            // before the new callback replaces it.
            if (_isSelecting)
            {
                Debug.LogError("SelectTarget called while not in idle state");
                if (_resultCallback != null)
                {
                    _resultCallback(new TargetSelectorResult() { isValid = false });
                    _resultCallback = null;
                }
            }

            // StopSelection deactivates this object, so it must be reactivated here or Update
            // would never run.
            gameObject.SetActive(true);
            Reset();

            if (args != null)
                ParseArgs(args);

            _isSelecting = true;
            _stateChanged = true;
            _resultCallback = callback;
        }
        protected virtual void AcceptSelection()
        {
            StopSelection();
            // The chosen units go to the combat UI before the callback runs.
            CombatUIManager.Instance.SetSelectorTargets(_result.units);

            if (_resultCallback != null)
                _resultCallback(_result);
        }
        public virtual void Cancel()
        {
            StopSelection();
        }
        protected virtual void StopSelection()
        {
            _isSelecting = false;
            if (_indicator != null)
                _indicator.gameObject.SetActive(false);
            gameObject.SetActive(false);
            CombatUIManager.Instance.StopUnitSelection();
        }

        /// <summary>
        /// Ignored unless a selection is running; re-runs Reset and ParseArgs while keeping the
        /// same callback.
        /// </summary>
        public virtual void UpdateParameters(Dictionary<string, object> args)
        {
            if (!_isSelecting)
                return;
            Reset();
            if (args != null)
                ParseArgs(args);
        }
        #endregion



        #region Abstract methods
        protected abstract void Reset();
        public abstract bool ValidateUnit(CombatUnit unit);
        protected abstract void ParseArgs(Dictionary<string, object> args);
        protected abstract void UpdateSelection();
        #endregion



        #region Input handling
        protected virtual void Update()
        {
            if (_isSelecting)
            {
                UpdateSelection();
                CheckInput();
            }
        }

        protected virtual void CheckInput()
        {
            if (_stateChanged)
            {
                _stateChanged = false;
                return;
            }

            // While the pointer is over UI, clicks belong to the UI unless a forced selection is
            // set.
            if (EventSystem.current.IsPointerOverGameObject() && ForcedSelection == null)
                return;

            if (Input.GetMouseButtonDown(0))
            {
                AcceptSelection();
            }
            else if (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(1))
            {
                Cancel();
                if (_resultCallback != null)
                {
                    // Cancel reports the current _result marked invalid rather than a new empty
                    // result.
                    _result.isValid = false;
                    _resultCallback(_result);
                }
            }
        }
        #endregion



        #region Various
        /// <summary>
        /// Passing invokeLua false skips the script-side notification but still raises
        /// OnTargetChanged.
        /// </summary>
        protected virtual void ChangeTarget(List<CombatUnit> units, bool invokeLua = true)
        {
            if (invokeLua)
                LuaCombatUI.OnSelectionChanged(units);
            OnTargetChanged.SafeInvoke(units);
        }


        protected void KillTweeners()
        {
            if (_positionTween != null && _positionTween.IsActive())
                _positionTween.Kill();
            if (_scaleTween != null && _scaleTween.IsActive())
                _scaleTween.Kill();
        }
        /// <summary>
        /// Running tweens are killed first so a new 0.1 second move and scale never compete with
        /// the previous target's.
        /// </summary>
        protected void TweenHighlight(Vector3 position, Vector3 scale)
        {
            KillTweeners();
            _positionTween = _indicator.DOMove(position, 0.1f);
            _scaleTween = _indicator.DOScale(scale, 0.1f).SetEase(Ease.OutElastic);
        }
        #endregion
    }
}
