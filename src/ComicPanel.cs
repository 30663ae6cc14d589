/*
 * Stages one comic-style close-up of an attack: a UI panel that slides on screen while two of its
 * own cameras, one for the background and one for the units, render freshly spawned unit views.
 * Calls go in order: SetupPanel resets state, creates both cameras disabled and sizes the panel;
 * SetAttackers and SetDefenders spawn views around BasePosition; SetLabels fills the captions;
 * ShowPanel rolls the cameras, parks the panel off screen and starts a coroutine. That coroutine
 * plays the unit animations, starts the slide tween, adds shield effects and places the camera and
 * gradient. When the slide ends, sounds, camera drift and shake, and damage popups follow. Hide
 * stops all of this and destroys or pools everything the panel created.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine;

namespace Derelicts
{
    public class ComicPanel : MonoBehaviour
    {
        /// <summary>
        /// Raised at the end of SetupPanelAnimations, once the slide tween has started and the
        /// camera and gradient are placed, so never in the same frame as ShowPanel.
        /// </summary>
        public event Action OnAnimationsStarted;
        /// <summary>
        /// Reset to false by SetupPanel and set to true in PanelSlideComplete, after the camera
        /// animation has started and just before the result popups begin.
        /// </summary>
        public bool SlideComplete { get; private set; }

        public GameObject backgroundCameraPrefab;
        public GameObject unitCameraPrefab;
        public Material unitSpriteMaterial;
        public GameObject shieldEffectPrefab;
        public GameObject flippedShieldEffectPrefab;
        public GameObject gradientOverlayPrefab;
        public GameObject resultTextPrefab;
        public TextMeshProUGUI attackLabel;
        public TextMeshProUGUI resultLabel;
        /// <summary>
        /// Distance the unit camera sits back along its forward axis, for single-target panels and
        /// for melee area panels.
        /// </summary>
        public float cameraDistance;
        /// <summary>
        /// X-axis tilt, in degrees, applied to the unit camera and every view in ranged area
        /// panels; multipleUnitsCameraDistance is the matching pull-back.
        /// </summary>
        public float multipleUnitsCameraAngle;
        public float multipleUnitsCameraDistance;
        /// <summary>
        /// Radius of the horizontal ring on which several units are spread, plus the radius of the
        /// random XY jitter added to each of them.
        /// </summary>
        public float unitCircleRadius;
        public float unitOffsetRadius;
        [Header("Animation Settings")]
        public UnitAnimations defenderAnimations;
        /// <summary>
        /// Bounds for the random z roll of both cameras; the sign is flipped when the panel slides
        /// in from the left.
        /// </summary>
        public float minRotation;
        public float maxRotation;
        public float baseCameraSize;
        public float panelSlideDuration;
        public Ease panelSlideEase;
        public float animationDuration;
        /// <summary>
        /// Ranges read by AnimateCamera when it picks the drift target, roll offset and zoom offset
        /// shared by both cameras.
        /// </summary>
        public float moveMinX;
        public float moveMaxX;
        public float moveMinY;
        public float moveMaxY;
        public float rotationOffsetMin;
        public float rotationOffsetMax;
        public float zoomOffsetMin;
        public float zoomOffsetMax;
        public float glowIntensityChange;
        /// <summary>
        /// Settings for PlaceResults: the delay before the first popup, the spacing between shield
        /// and health numbers, the offset ranges and deadzone, and the pause between shot rounds.
        /// </summary>
        public float resultPopupStartDelay;
        public float resultDamageTypeSeparation;
        public Vector2 resultPopupOffsetXRange;
        public float resultPopupOffsetXDeadzone;
        public Vector2 resultPopupOffsetYRange;
        public float resultPopupInterval;

        /// <summary>
        /// World point that units are laid out around, that the cameras frame and that GetWorldRect
        /// centres on; it must be set before SetAttackers or SetDefenders, because AddUnits reads
        /// it when it spawns each view.
        /// </summary>
        public Vector3 BasePosition
        {
            get
            {
                return _basePosition;
            }
            set
            {
                _basePosition = value;
            }
        }
        /// <summary>
        /// Both values are written by SetCameraPosition: the point the unit camera looks at and how
        /// far back it was placed.
        /// </summary>
        public Vector3 UnitCameraBasePosition { get; private set; }
        public float UnitCameraDistance { get; private set; }
        /// <summary>
        /// True when SetCameraPosition chose the area framing, meaning several defenders, or one
        /// defender hit by a card with the "area" property.
        /// </summary>
        public bool IsAreaPanel { get; private set; }
        /// <summary>
        /// Returns the live list itself, so callers see views added later and the entries Hide
        /// destroys.
        /// </summary>
        public List<UnitView> AttackerViews
        {
            get
            {
                return _attackers;
            }
        }
        public List<UnitView> DefenderViews
        {
            get
            {
                return _defenders;
            }
        }
        public ComicPanelCamera UnitCamera
        {
            get
            {
                return _unitCamera;
            }
        }

        private RectTransform _rt;
        private float _originalWidth;
        private bool _leftSide;
        private ComicPanelCamera _backgroundCamera;
        private ComicPanelCamera _unitCamera;
        private Vector3 _basePosition;
        private Attack _attack;
        private Card _card;
        private AttackResult[] _results;
        private List<UnitView> _attackers = new List<UnitView>();
        private List<UnitView> _defenders = new List<UnitView>();
        /// <summary>
        /// Maps each unit to the first view created for it; PlaceResults uses it to find popup
        /// targets and skips any unit that has no view in this panel.
        /// </summary>
        private Dictionary<CombatUnit, UnitView> _panelViews = new Dictionary<CombatUnit, UnitView>();
        private Bounds _unitViewBounds;
        private GameObject _gradientOverlay;
        private Tweener _slideTween;
        private Coroutine _unitAnimationsCoroutine;
        private Coroutine _resultPopupCoroutine;
        private List<GameObject> _shieldEffects = new List<GameObject>();
        private List<ComicPanelText> _resultTextPopups = new List<ComicPanelText>();

        /// <summary>
        /// Caches the unscaled width once, so that each SetPanelSize call scales from the original
        /// width rather than compounding earlier scaling.
        /// </summary>
        private void Awake()
        {
            _rt = transform as RectTransform;
            _originalWidth = _rt.sizeDelta.x;
        }

        /// <summary>
        /// Clears the lists without destroying what they held; destroying the earlier views,
        /// cameras and effects is Hide's job, so Hide belongs before the next SetupPanel. Fresh
        /// cameras are instantiated on every call.
        /// </summary>
        public void SetupPanel(Attack attack, Card card, AttackResult[] results, bool leftSide)
        {
            _attackers.Clear();
            _defenders.Clear();
            _panelViews.Clear();
            _shieldEffects.Clear();
            _resultTextPopups.Clear();
            SlideComplete = false;
            _attack = attack;
            _card = card;
            _results = results;
            _leftSide = leftSide;
            // Both cameras start disabled, and nothing renders until ShowPanel has rotated and
            // positioned them and then enables them.
            _backgroundCamera = Instantiate(backgroundCameraPrefab).GetComponent<ComicPanelCamera>();
            _backgroundCamera.Panel = transform as RectTransform;
            _backgroundCamera.SetEnabled(false);
            _unitCamera = Instantiate(unitCameraPrefab).GetComponent<ComicPanelCamera>();
            _unitCamera.Panel = transform as RectTransform;
            _unitCamera.SetEnabled(false);
            GameSceneManager.Instance.ColorManager.UpdateColorTheme(_unitCamera.Camera, null);
            SetPanelSize();
        }

        /// <summary>
        /// Attackers go on their own sorting layer; defenders stay on "ComicPanelDefault".
        /// </summary>
        public void SetAttackers(CombatUnit[] units)
        {
            AddUnits(_attackers, units);

            foreach (UnitView view in _attackers)
            {
                view.SetSortingLayer("ComicPanelAttacker");
            }
        }

        public void SetDefenders(CombatUnit[] units)
        {
            AddUnits(_defenders, units);

            foreach (UnitView view in _defenders)
            {
                view.SetSortingLayer("ComicPanelDefault");

                // Defenders stand opposite the attackers. With _leftSide true and attackers
                // present, isRightSide becomes false; with no attackers it equals _leftSide.
                bool isRightSide = _leftSide;
                if (_attackers.Count > 0)
                {
                    isRightSide = !isRightSide;
                }

                // Mirrors enemies standing on the right and players standing on the left. The
                // current x scale is negated, so a view run through this twice would return to its
                // original facing.
                if (isRightSide && view.Unit.Team == CombatTeam.Enemy
                 || !isRightSide && view.Unit.Team == CombatTeam.Player)
                {
                    view.transform.localScale = new Vector3(-view.transform.localScale.x, view.transform.localScale.y, view.transform.localScale.z);
                }
            }
        }

        /// <summary>
        /// One unit is placed directly on BasePosition. Several are spaced evenly on a horizontal
        /// ring starting at 220° for two units and 180° otherwise, stepping by 360/n degrees: two
        /// units sit at 220° and 40°, three at 180°, 300° and 420° (which is 60°). Each also gets a
        /// random XY jitter. AdjustedOffset is subtracted so the view's offset point, not its
        /// pivot, lands on the target.
        /// </summary>
        public void AddUnits(List<UnitView> views, CombatUnit[] units)
        {
            UnitView[] unitsSorted = new UnitView[units.Length];

            if (units.Length == 1)
            {
                UnitView view = CreateUnitView(units[0]);
                view.Move(_basePosition - view.AdjustedOffset);
                views.Add(view);

                if (!_panelViews.ContainsKey(units[0]))
                {
                    _panelViews.Add(units[0], view);
                }
            }
            else
            {
                float angleStart = (units.Length == 2) ? 220f : 180f;
                float angleRange = 360f / units.Length;

                for (int i = 0; i < units.Length; i++)
                {
                    UnitView view = CreateUnitView(units[i]);
                    Quaternion rotation = Quaternion.Euler(0f, angleStart + angleRange * i, 0f);
                    Vector3 offsetDir = rotation * (Vector3.right * unitCircleRadius);
                    // insideUnitCircle is two-dimensional, so the jitter moves the view only in x
                    // and y and leaves the ring's z untouched.
                    Vector3 position = _basePosition
                        + offsetDir
                        + (Vector3)(UnityEngine.Random.insideUnitCircle * unitOffsetRadius);
                    view.Move(position - view.AdjustedOffset);
                    views.Add(view);

                    if (!_panelViews.ContainsKey(units[i]))
                    {
                        _panelViews.Add(units[i], view);
                    }

                    unitsSorted[i] = view;
                }

                // Orders views by world z from largest to smallest, so the unit with the largest z
                // gets sorting index 0 and the one with the smallest z gets the highest index.
                // Only units from this call are ranked together, and a lone unit gets no index at
                // all.
                Array.Sort(unitsSorted, (v1, v2) => v2.transform.position.z.CompareTo(v1.transform.position.z));
                for (int i = 0; i < unitsSorted.Length; i++)
                {
                    unitsSorted[i].SetSortingIndex(i);
                }
            }
        }

        /// <summary>
        /// A null or empty text hides the whole label container. Positions are relative to the
        /// panel's current width, so this should run after SetupPanel has sized it.
        /// </summary>
        public void SetLabels(string attackText, string resultText, bool flip = false)
        {
            if (!string.IsNullOrEmpty(attackText))
            {
                attackLabel.transform.parent.gameObject.SetActive(true);
                attackLabel.text = attackText;
            }
            else
            {
                attackLabel.transform.parent.gameObject.SetActive(false);
            }

            if (!string.IsNullOrEmpty(resultText))
            {
                resultLabel.transform.parent.gameObject.SetActive(true);
                resultLabel.text = resultText;
            }
            else
            {
                resultLabel.transform.parent.gameObject.SetActive(false);
            }

            RectTransform attackRT = attackLabel.transform.parent as RectTransform;
            RectTransform resultRT = resultLabel.transform.parent as RectTransform;

            // Flipped labels use the opposite pivot and are pushed past the panel width. With a
            // width of 500, the attack label sits at x 516 pivoted on its right edge, and the
            // result label sits at x -516 pivoted on its left edge.
            if (flip)
            {
                attackRT.pivot = new Vector2(1f, attackRT.pivot.y);
                attackRT.anchoredPosition = new Vector2(_rt.sizeDelta.x + 16f, attackRT.anchoredPosition.y);
                resultRT.pivot = new Vector2(0f, resultRT.pivot.y);
                resultRT.anchoredPosition = new Vector2(-16f - _rt.sizeDelta.x, resultRT.anchoredPosition.y);
            }
            else
            {
                attackRT.pivot = new Vector2(0f, attackRT.pivot.y);
                attackRT.anchoredPosition = new Vector2(-16f, attackRT.anchoredPosition.y);
                resultRT.pivot = new Vector2(1f, resultRT.pivot.y);
                resultRT.anchoredPosition = new Vector2(16f, resultRT.anchoredPosition.y);
            }
        }

        /// <summary>
        /// x is the final anchored X the panel slides to. The panel starts one panel-width past the
        /// left edge, or one panel-width past the reference resolution on the right.
        /// </summary>
        public void ShowPanel(float x, bool slideFromLeft)
        {
            GC.Collect();

            // The background camera's rotation is replaced outright, but the unit camera is only
            // rotated further, so the roll is added on top of any tilt it already has. Views
            // copied the camera's rotation when they were created, before this roll.
            float rotation = UnityEngine.Random.Range(minRotation, maxRotation) * (slideFromLeft ? -1f : 1f);
            Quaternion rotationQ = Quaternion.Euler(0f, 0f, rotation);
            _backgroundCamera.transform.rotation = rotationQ;
            _backgroundCamera.Size = 3f;
            _unitCamera.transform.Rotate(Vector3.forward, rotation);
            float startX = slideFromLeft ? -_rt.sizeDelta.x : CombatUIManager.Instance.referenceResolution.x + _rt.sizeDelta.x;
            _rt.anchoredPosition = new Vector2(startX, _rt.anchoredPosition.y);
            gameObject.SetActive(true);
            _backgroundCamera.SetEnabled(true);
            _unitCamera.SetEnabled(true);

            // The handle is kept so that Hide can stop the sequence if the panel is hidden before
            // it finishes.
            _unitAnimationsCoroutine = StartCoroutine(SetupPanelAnimations(x, slideFromLeft));
        }

        /// <summary>
        /// Scales the width by the main camera's aspect relative to 16:9. At a 21:9 aspect (about
        /// 2.333), the ratio is 1.3125, so a 400-wide panel becomes 525.
        /// </summary>
        private void SetPanelSize()
        {
            float ratio = CombatUIManager.Instance.MainCamera.aspect / (16f / 9f);
            float width = _originalWidth * ratio;
            _rt.sizeDelta = new Vector2(width, _rt.sizeDelta.y);
        }

        /// <summary>
        /// Waits one frame after the panel is activated before playing animations, and one more
        /// before starting the slide and placing the camera.
        /// </summary>
        private IEnumerator SetupPanelAnimations(float endX, bool slideFromLeft)
        {
            yield return null;

            PlayUnitAnimations(_attackers, true);
            PlayUnitAnimations(_defenders, false);

            yield return null;

            // The slide starts after 0.05 s. Its completion callback receives slideFromLeft as
            // PanelSlideComplete's leftSide argument.
            _slideTween = _rt.DOAnchorPosX(endX, panelSlideDuration).SetEase(panelSlideEase).SetDelay(0.05f).OnComplete(() => { PanelSlideComplete(slideFromLeft); });

            // A shield effect appears only for defenders whose result shows shield damage and no
            // health damage. _results is indexed in parallel with _defenders, so it needs at least
            // as many entries as there are defenders.
            if (_results != null && !_card.DisableShieldEffect)
            {
                for (int i = 0; i < _defenders.Count; i++)
                {
                    if (_results[i].totalShieldDamage > 0f && _results[i].totalHealthDamage <= 0f)
                    {
                        CreateShieldEffect(_defenders[i]);
                    }
                }
            }

            SetCameraPosition();
            SetGradientPosition();
            OnAnimationsStarted.SafeInvoke();
        }

        /// <summary>
        /// With several defenders, the overlay sits at the average of their "FEET ANCHOR" points.
        /// With one defender it uses the "DEFLECTION" anchor, and with none it uses the first
        /// attacker's "MUZZLE". If the single anchor isn't found, no overlay is made.
        /// </summary>
        private void SetGradientPosition()
        {
            Transform target = null;

            if (_defenders.Count > 1)
            {
                Vector3 averagePosition = Vector3.zero;
                int count = 0;
                foreach (UnitView view in _defenders)
                {
                    Transform t = view.FindSpriterAnchor("FEET ANCHOR");
                    if (t != null)
                    {
                        averagePosition += t.transform.position;
                        ++count;
                    }
                }

                averagePosition /= count;
                _gradientOverlay = Instantiate(gradientOverlayPrefab);
                _gradientOverlay.transform.position = averagePosition;
            }
            else if (_defenders.Count == 1)
            {
                target = _defenders[0].FindSpriterAnchor("DEFLECTION");
            }
            else if (_attackers.Count > 0)
            {
                target = _attackers[0].FindSpriterAnchor("MUZZLE");
            }

            if (target != null)
            {
                _gradientOverlay = Instantiate(gradientOverlayPrefab);
                _gradientOverlay.transform.position = target.position;
            }

            if (_gradientOverlay != null)
            {
                // Sized to a quarter of the panel's world width, which depends on the unit
                // camera's current Size.
                float width = GetWorldRect().width / 4f;
                _gradientOverlay.transform.localScale = new Vector3(width, width, 1f);
            }
        }

        /// <summary>
        /// Attackers pick randomly among the card's attacker animations that the view supports.
        /// Defenders use the card's own list when it has one. Otherwise the outcome decides: no hit
        /// at all means dodge, no health damage means block, zero health means death, and anything
        /// else means damaged. Each outcome has melee, single-target ranged and area variants.
        /// _results[i] must match _defenders[i].
        /// </summary>
        private void PlayUnitAnimations(List<UnitView> views, bool isAttacker)
        {
            for (int i = 0; i < views.Count; i++)
            {
                UnitView view = views[i];
                view.SetCharacterMap(view.Unit.CharacterMap);

                if (isAttacker)
                {
                    List<string> animations = view.GetAnimations(_card.AttackerAnimations);

                    if (animations.Count > 0)
                    {
                        view.PlayAnimation(animations[UnityEngine.Random.Range(0, animations.Count)], 0);
                    }
                }
                else
                {
                    string[] animationTypes = null;

                    if (_card.DefenderAnimations != null && _card.DefenderAnimations.Length > 0)
                    {
                        animationTypes = _card.DefenderAnimations;
                    }
                    else
                    {
                        HitResult bestHitResult = GetBestHitResult(i);
                        if (bestHitResult == HitResult.Missed)
                        {
                            if (_card.IsMelee)
                            {
                                animationTypes = defenderAnimations.dodgeMelee;
                            }
                            else if (_defenders.Count == 1)
                            {
                                animationTypes = defenderAnimations.dodgeRanged;
                            }
                            else
                            {
                                animationTypes = defenderAnimations.dodgeArea;
                            }
                        }
                        else if (_results[i].totalHealthDamage <= 0f)
                        {
                            if (_card.IsMelee)
                            {
                                animationTypes = defenderAnimations.blockMelee;
                            }
                            else if (_defenders.Count == 1)
                            {
                                animationTypes = defenderAnimations.blockRanged;
                            }
                            else
                            {
                                animationTypes = defenderAnimations.blockArea;
                            }
                        }
                        else if (view.Unit.Stats[StatType.Health] <= 0f)
                        {
                            if (_card.IsMelee)
                            {
                                animationTypes = defenderAnimations.deathMelee;
                            }
                            else if (_defenders.Count == 1)
                            {
                                animationTypes = defenderAnimations.deathRanged;
                            }
                            else
                            {
                                animationTypes = defenderAnimations.deathArea;
                            }
                        }
                        else if (_card.DefenderAnimations != null && _card.DefenderAnimations.Length > 0)
                        {
                            animationTypes = _card.DefenderAnimations;
                        }
                        else if (_card.IsMelee)
                        {
                            animationTypes = defenderAnimations.damagedMelee;
                        }
                        else if (_defenders.Count == 1)
                        {
                            animationTypes = defenderAnimations.damagedRanged;
                        }
                        else
                        {
                            animationTypes = defenderAnimations.damagedArea;
                        }
                    }

                    List<string> animations = view.GetAnimations(animationTypes);

                    // If the view supports none of the chosen types, it falls back to the ranged
                    // dodge set. If that is empty too, no animation is started.
                    if (animations.Count == 0)
                    {
                        animations = view.GetAnimations(defenderAnimations.dodgeRanged);
                    }

                    if (animations.Count > 0)
                    {
                        view.PlayAnimation(animations[UnityEngine.Random.Range(0, animations.Count)], 0);
                    }
                }
            }
        }

        /// <summary>
        /// Returns Hit if any shot hit. Evaded, misfired or absent shots all count as Missed, so an
        /// empty shot list also gives Missed.
        /// </summary>
        private HitResult GetBestHitResult(int index)
        {
            foreach (ShotResult sr in _results[index].shotResults)
            {
                if (sr.hit == HitResult.Hit)
                {
                    return HitResult.Hit;
                }
            }

            return HitResult.Missed;
        }

        /// <summary>
        /// The background camera sits 10 units behind BasePosition along -z. In the area case the
        /// unit camera aims 1 unit above the defenders' average feet position: feet at (0,0,5) and
        /// (2,0,7) average to (1,0,6), giving a target of (1,1,6). The camera then backs off along
        /// its own forward axis.
        /// </summary>
        public void SetCameraPosition()
        {
            _backgroundCamera.transform.position = _basePosition - Vector3.forward * 10f;

            if (_defenders.Count > 1 || (_defenders.Count == 1 && _card.HasProperty("area")))
            {
                IsAreaPanel = true;

                Vector3 averagePosition = Vector3.zero;
                int count = 0;
                foreach (UnitView view in _defenders)
                {
                    Transform t = view.FindSpriterAnchor("FEET ANCHOR");
                    if (t != null)
                    {
                        averagePosition += t.transform.position;
                        ++count;
                    }
                }

                averagePosition /= count;
                Vector3 topPosition = new Vector3(averagePosition.x, averagePosition.y + 1f, averagePosition.z);

                // For melee the target x moves halfway toward the first attacker, so the melee
                // area case needs at least one attacker.
                if (_card.IsMelee)
                {
                    topPosition.x = (topPosition.x + _attackers[0].transform.position.x) / 2f;
                }
                else
                {
                    // For ranged area shots the camera and every view get the same x tilt, each
                    // keeping its own y and z rotation, so sprites stay square to the camera.
                    _unitCamera.transform.rotation = Quaternion.Euler(multipleUnitsCameraAngle, 0f, 0f);
                    foreach (UnitView view in _attackers)
                    {
                        Vector3 euler = view.transform.rotation.eulerAngles;
                        euler.x = multipleUnitsCameraAngle;
                        view.transform.rotation = Quaternion.Euler(euler);
                    }
                    foreach (UnitView view in _defenders)
                    {
                        Vector3 euler = view.transform.rotation.eulerAngles;
                        euler.x = multipleUnitsCameraAngle;
                        view.transform.rotation = Quaternion.Euler(euler);
                    }
                }

                Vector3 forward = (_unitCamera.transform.rotation * Vector3.forward).normalized;
                float distance = _card.IsMelee ? cameraDistance : multipleUnitsCameraDistance;
                _unitCamera.transform.position = topPosition - forward * distance;

                UnitCameraBasePosition = topPosition;
                UnitCameraDistance = distance;
            }
            else
            {
                IsAreaPanel = false;

                Vector3 forward = (_unitCamera.transform.rotation * Vector3.forward).normalized;
                _unitCamera.transform.position = _basePosition - forward * cameraDistance;

                UnitCameraBasePosition = _basePosition;
                UnitCameraDistance = cameraDistance;
            }
        }

        /// <summary>
        /// The height is twice the unit camera's Size, and the width uses the panel's aspect ratio.
        /// With Size 3 and an 800×450 panel this gives about 10.67×6, centred on BasePosition
        /// rather than on the camera.
        /// </summary>
        public Rect GetWorldRect()
        {
            float ratio = _rt.sizeDelta.x / _rt.sizeDelta.y;
            return new Rect()
            {
                width = _unitCamera.Size * 2f * ratio,
                height = _unitCamera.Size * 2f,
                center = _basePosition
            };
        }

        /// <summary>
        /// Each view is placed on the "AttackScene" layer and copies the unit camera's rotation at
        /// the moment it is created. The Player team flag is passed to SetupRenderers.
        /// </summary>
        private UnitView CreateUnitView(CombatUnit unit)
        {
            int layer = LayerMask.NameToLayer("AttackScene");
            UnitView result = Instantiate(unit.Character.UnitView).GetComponent<UnitView>();
            result.characterMap = unit.CharacterMap;
            result.gameObject.layer = layer;
            result.Unit = unit;
            result.spriteMaterial = unitSpriteMaterial;
            result.SetupRenderers(unit.Team == CombatTeam.Player, layer);
            result.transform.rotation = _unitCamera.transform.rotation;

            return result;
        }

        /// <summary>
        /// Runs once, from the slide tween's completion. Clearing _slideTween here keeps Hide from
        /// killing a tween that has already finished.
        /// </summary>
        private void PanelSlideComplete(bool leftSide)
        {
            _slideTween = null;
            ComicSceneDirector.Instance.EffectManager.PlaySoundEffects(_attack, _card, _results, _attackers, _defenders);

            AnimateCamera(leftSide);
            SlideComplete = true;
            _resultPopupCoroutine = StartCoroutine(PlaceResults());
        }

        /// <summary>
        /// Both cameras get the same drift, roll and zoom targets, so the background and unit
        /// layers move together. The x drift is positive when the panel slid in from the left.
        /// </summary>
        private void AnimateCamera(bool leftSide)
        {
            Vector3 moveTarget = new Vector3(UnityEngine.Random.Range(moveMinX, moveMaxX) * (leftSide ? 1f : -1f), UnityEngine.Random.Range(moveMinY, moveMaxY), 0f);
            float rotationOffset = UnityEngine.Random.Range(rotationOffsetMin, rotationOffsetMax);
            float zoomOffset = UnityEngine.Random.Range(zoomOffsetMin, zoomOffsetMax);
            _backgroundCamera.SetMoveTargets(moveTarget, rotationOffset, zoomOffset, animationDuration);
            _unitCamera.SetMoveTargets(moveTarget, rotationOffset, zoomOffset, animationDuration);

            if (_results != null)
            {
                // The shake is skipped only when there are attackers but no defenders. It is 0.025
                // by default, or 0.1 when the first result triggered CriticalChance. Each camera
                // gets its own random shake direction.
                if (_attackers.Count == 0 || (_attackers.Count > 0 && _defenders.Count > 0))
                {
                    float distance = 0.025f;
                    if (_results[0].triggeredEffects.Contains(StatType.CriticalChance))
                    {
                        distance = 0.1f;
                    }
                    _backgroundCamera.transform.DOPunchPosition(UnityEngine.Random.insideUnitCircle * distance, 0.5f, 10, 1f);
                    _unitCamera.transform.DOPunchPosition(UnityEngine.Random.insideUnitCircle * distance, 0.5f, 10, 1f);
                }
            }
        }

        /// <summary>
        /// The coroutines and the tween are stopped first, so no callback runs against the objects
        /// destroyed below. This needs SetupPanel to have created the cameras. The lists are not
        /// cleared here; SetupPanel clears them.
        /// </summary>
        public void Hide()
        {
            if (_unitAnimationsCoroutine != null)
            {
                StopCoroutine(_unitAnimationsCoroutine);
                _unitAnimationsCoroutine = null;
            }

            if (_resultPopupCoroutine != null)
            {
                StopCoroutine(_resultPopupCoroutine);
                _resultPopupCoroutine = null;
            }

            if (_slideTween != null)
            {
                _slideTween.Kill();
                _slideTween = null;
            }

            Destroy(_backgroundCamera.gameObject);
            Destroy(_unitCamera.gameObject);
            foreach (ComicPanelText popup in _resultTextPopups)
            {
                // Popups came from ObjectPool, so they are handed back to it rather than
                // destroyed.
                ObjectPool.FreeObject(popup.gameObject);
            }
            foreach (UnitView view in _attackers)
            {
                Destroy(view.gameObject);
            }
            foreach (UnitView view in _defenders)
            {
                Destroy(view.gameObject);
            }
            foreach (GameObject shieldEffect in _shieldEffects)
            {
                if (shieldEffect != null)
                {
                    Destroy(shieldEffect);
                }
            }
            if (_gradientOverlay != null)
            {
                Destroy(_gradientOverlay);
            }
            // Parks the panel one reference-resolution width to the left before deactivating it.
            _rt.anchoredPosition = new Vector2(-UIManager.ReferenceResolution.x, _rt.anchoredPosition.y);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// After the start delay, the scene director's extra popups are shown first, only for units
        /// that have a view and a head position here. Damage popups then go out in rounds by shot
        /// index, across all results, with a wait after each round. Results with 3 shots and 1 shot
        /// give three rounds: the first round shows both, the next two show only the first.
        /// </summary>
        private IEnumerator PlaceResults()
        {
            yield return new WaitForSeconds(resultPopupStartDelay);

            foreach (ComicSceneDirector.ExtraPopupText ept in ComicSceneDirector.Instance.ExtraPopups)
            {
                if (!_panelViews.ContainsKey(ept.unit))
                {
                    continue;
                }

                UnitView target = _panelViews[ept.unit];

                Vector3? result = target.GetHeadPosition();
                if (!result.HasValue)
                {
                    continue;
                }

                ComicPanelText popupText = GetPopupText(target);
                popupText.Place(ept.text, ept.color, result.Value);
            }

            if (_results == null)
            {
                yield break;
            }

            Vector3? attackerPos = null;
            if (_attackers.Count > 0)
            {
                attackerPos = _attackers[0].GetHeadPosition();
            }

            float interval = resultPopupInterval;
            WaitForSeconds wait = new WaitForSeconds(interval);
            int numShots = 0;
            foreach (AttackResult ar in _results)
            {
                if (ar.shotResults.Length > numShots)
                {
                    numShots = ar.shotResults.Length;
                }
            }

            for (int shot = 0; shot < numShots; ++shot)
            {
                foreach (AttackResult ar in _results)
                {
                    if (shot >= ar.shotResults.Length)
                    {
                        continue;
                    }

                    ShotResult sr = ar.shotResults[shot];

                    // A misfire is shown over the first attacker's head. If there is no attacker
                    // head position, it falls through and is later dropped by the switch's default
                    // case.
                    if (sr.hit == HitResult.Misfire && attackerPos.HasValue)
                    {
                        ComicPanelText popupText = GetPopupText(_attackers[0]);
                        popupText.Place("MISFIRE", Color.red, attackerPos.Value);
                        continue;
                    }

                    if (!_panelViews.ContainsKey(ar.target))
                    {
                        continue;
                    }

                    UnitView target = _panelViews[ar.target];

                    Vector3? result = target.GetHeadPosition();
                    if (!result.HasValue)
                    {
                        continue;
                    }

                    // Only Hit and Evaded produce popups. Every other result leaves the loop
                    // early, which also skips the stun check below.
                    switch (sr.hit)
                    {
                        case HitResult.Hit:
                            bool isCritical = sr.triggeredEffects.Contains(StatType.CriticalChance);
                            Vector2 offset = GetPopupOffset();
                            // The shield number is placed first. The health number is then shifted
                            // right by resultDamageTypeSeparation so the two don't overlap.
                            // Critical hits swap the usual cyan and red for other colours.
                            if (sr.shieldDamage > 0f)
                            {
                                ComicPanelText shieldTextPopup = GetPopupText(target);
                                shieldTextPopup.Offset = offset;
                                string text = Stats.RoundToInt(sr.shieldDamage).ToString();
                                shieldTextPopup.Place(text, isCritical ? new Color(0.8f, 0.25f, 0.8f) : Color.cyan, result.Value);
                                offset.x += resultDamageTypeSeparation;
                            }
                            if (sr.healthDamage > 0f)
                            {
                                ComicPanelText healthTextPopup = GetPopupText(target);
                                healthTextPopup.Offset = offset;
                                string text = Stats.RoundToInt(sr.healthDamage).ToString();
                                healthTextPopup.Place(text, isCritical ? new Color(0.9f, 0.5f, 0.15f) : Color.red, result.Value);
                            }
                            break;
                        case HitResult.Evaded:
                            ComicPanelText evadedTextPopup = GetPopupText(target);
                            evadedTextPopup.Place("EVADED", Color.cyan, result.Value);
                            break;
                        default:
                            continue;
                    }

                    // A stun adds its own popup and a brief shake of the target's view.
                    if (sr.triggeredEffects.Contains(StatType.Stun))
                    {
                        ComicPanelText stunTextPopup = GetPopupText(target);
                        stunTextPopup.Place("STUN", Color.cyan, result.Value);
                        target.transform.DOPunchPosition(new Vector3(0.04f, 0.04f, 0f), 0.5f, 10, 1f);
                    }
                }

                yield return wait;
            }
        }

        /// <summary>
        /// Picks the left or right side with equal odds and keeps x out of the deadzone around
        /// zero. With an X range of (-1, 1) and a deadzone of 0.2, x falls in [-1, -0.2] or [0.2,
        /// 1]. The range's x bound is therefore expected to be the negative one.
        /// </summary>
        private Vector2 GetPopupOffset()
        {
            Vector2 offset;

            if (UnityEngine.Random.value < 0.5)
            {
                offset.x = UnityEngine.Random.Range(resultPopupOffsetXRange.x, -resultPopupOffsetXDeadzone);
            }
            else
            {
                offset.x = UnityEngine.Random.Range(resultPopupOffsetXDeadzone, resultPopupOffsetXRange.y);
            }

            offset.y = UnityEngine.Random.Range(resultPopupOffsetYRange.x, resultPopupOffsetYRange.y);
            return offset;
        }

        /// <summary>
        /// Popups are parented to the view without keeping their world position. Copying the view's
        /// x scale means that, on a view mirrored with a negative scale, the two negatives cancel
        /// and the text reads correctly. Each popup gets a random offset that callers may
        /// overwrite, and it is tracked so Hide can return it to the pool.
        /// </summary>
        private ComicPanelText GetPopupText(UnitView view)
        {
            ComicPanelText popupText = ObjectPool.GetObject(resultTextPrefab).GetComponent<ComicPanelText>();
            popupText.transform.SetParent(view.transform, false);
            popupText.transform.localScale = new Vector3(view.transform.localScale.x, 1f, 1f);
            popupText.Panel = this;
            popupText.Offset = GetPopupOffset();
            _resultTextPopups.Add(popupText);
            return popupText;
        }

        /// <summary>
        /// Needs a shield in the unit's equipment, and defender effect tags on its first mod. Those
        /// tags, together with "shield" and "random", form a single tag set for the effect lookup.
        /// Each effect returned is placed on the view and tracked for Hide.
        /// </summary>
        private void CreateShieldEffect(UnitView unitView)
        {
            Equipment equipment = unitView.Unit.Inventory.GetEquipment("Equipment_Shield");
            if (equipment == null)
            {
                return;
            }

            DefenderEffectTagsProperty p = equipment.Mods[0].GetProperty<DefenderEffectTagsProperty>(false);
            if (p == null || p.DefenderEffectTags.Length == 0)
            {
                return;
            }

            List<string> tags = new List<string>();
            tags.Add("shield");
            tags.Add("random");
            tags.AddRange(p.DefenderEffectTags);

            List<string[]> cumulativeTags = new List<string[]>();
            cumulativeTags.Add(tags.ToArray());

            GameObject[] effects = ComicSceneDirector.Instance.EffectManager.GetEffects(cumulativeTags, _attack, null);
            if (effects != null)
            {
                foreach (GameObject effect in effects)
                {
                    IComicPanelEffect component = effect.GetComponent<IComicPanelEffect>();
                    component.PlaceEffect(_attack, this, unitView);
                    _shieldEffects.Add(effect);
                }
            }
        }
    }
}
