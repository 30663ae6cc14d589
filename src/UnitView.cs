/*
 * The on-screen body of one combat unit: its sprite rig, its health HUD and its animation state.
 * CombatManager instantiates it from the unit's prefab and the unit's controller hands it the unit
 * through Initialize, which builds the HUD; comic panels create extra copies that only get Unit
 * and never a HUD. Moves, the death fade and the knocked-down tween are reported to the
 * AnimationManager, so the combat flow waits for them. Animation names come from the rig's list
 * in the inspector; playing one that is not an idle returns to the idle after animationDuration.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Derelicts
{
    public class UnitView : MonoBehaviour
    {
        public GameObject hudPrefab;
        public Vector2 spriteOffset;
        public Vector3 healthHUDOffset;
        public string characterMap;
        public Material spriteMaterial;
        public AudioClip[] damagedSounds;
        public AudioClip[] deathSounds;

        [Header("Animations")]
        public string[] animations;
        public string idleAnimation = "Idle";
        public string damagedIdleAnimation = "Idle_Damaged";
        /// <summary>
        /// Health fraction at or below which the damaged idle is used, when the rig has one.
        /// </summary>
        public float damagedIdleThreshold = 0.35f;
        public float animationDuration = 1f;

        [Header("Movement")]
        public float moveDuration = 0.5f;
        public float hideDuration = 0.75f;

        private string _currentAnimation;
        private Coroutine _returnToIdleCoroutine;
        private bool _isHidden;
        private Vector3 _hudPosition;
        private Tweener _moveTween;

        public CombatUnit Unit { get; set; }

        public UnitHUD HUD { get; private set; }

        /// <summary>
        /// Set from Lua to replace the idle animation; null or empty goes back to the normal idle.
        /// </summary>
        public string OverrideIdleAnimation { get; set; }

        /// <summary>
        /// The sprite offset in world space, with the view's scale and rotation applied. Moving
        /// the view to a point minus this offset centres the sprite on that point.
        /// </summary>
        public Vector3 AdjustedOffset
        {
            get
            {
                Vector3 scaled = new Vector3(spriteOffset.x * transform.localScale.x, spriteOffset.y * transform.localScale.y, 0f);
                return transform.rotation * scaled;
            }
        }

        /// <summary>
        /// The health HUD offset with the view's scale and rotation applied.
        /// </summary>
        public Vector3 AdjustedHUDOffset
        {
            get
            {
                Vector3 scaled = new Vector3(healthHUDOffset.x * transform.localScale.x, healthHUDOffset.y * transform.localScale.y, healthHUDOffset.z * transform.localScale.z);
                return transform.rotation * scaled;
            }
        }

        public void Initialize(CombatUnit unit)
        {
            Unit = unit;
            if (!string.IsNullOrEmpty(unit.CharacterMap) && string.IsNullOrEmpty(characterMap))
            {
                characterMap = unit.CharacterMap;
            }
            SetCharacterMap(characterMap);
            SetupRenderers(unit.Team == CombatTeam.Player, gameObject.layer);

            if (HUD == null && hudPrefab != null && CombatUIManager.Instance != null)
            {
                HUD = Instantiate(hudPrefab).GetComponent<UnitHUD>();
                CombatUIManager.Instance.AddUnitHUD(HUD);
                HUD.Initialize(unit.Team == CombatTeam.Player, unit);
                if (unit.Stats[StatType.MaxShields] <= 0f)
                {
                    HUD.HideShields();
                }
                HUD.SetAlpha(HUD.baseAlpha);
                UpdateHealthBars(false);
                // Units added before the battle starts get their HUD shown by StartCombat;
                // units summoned during a battle show it at once.
                ShowHUD(CombatManager.Instance != null && CombatManager.Instance.IsCombatActive);
            }

            UpdateIdleAnimation();
        }

        /// <summary>
        /// Marks the unit whose turn it is: its HUD is drawn fully opaque, the others at the HUD's
        /// base alpha.
        /// </summary>
        public void SetActive(bool active)
        {
            if (HUD != null)
            {
                HUD.SetAlpha(active ? 1f : HUD.baseAlpha);
            }
        }

        public void SetHighlight(bool highlight)
        {
            if (HUD != null)
            {
                HUD.SetHighlight(highlight);
            }
        }

        public void ShowHUD(bool show)
        {
            if (HUD == null)
            {
                return;
            }
            HUD.gameObject.SetActive(show && !_isHidden);
            if (show)
            {
                MoveHUD();
            }
        }

        /// <summary>
        /// Hides a unit that left the battle: the sprites fade out, the HUD is destroyed and the
        /// view stays in place (without its sprites) until CombatManager destroys it.
        /// </summary>
        public void Hide(bool animated)
        {
            if (_isHidden)
            {
                return;
            }
            _isHidden = true;

            if (HUD != null)
            {
                Destroy(HUD.gameObject);
                HUD = null;
            }

            SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();
            if (!animated || renderers.Length == 0)
            {
                foreach (SpriteRenderer r in renderers)
                {
                    r.enabled = false;
                }
                return;
            }

            // All sprites fade together; the first tween reports the end for all of them.
            AnimationManager.Instance.AnimationStart(gameObject);
            for (int i = 0; i < renderers.Length; i++)
            {
                Tweener fade = renderers[i].DOFade(0f, hideDuration);
                if (i == 0)
                {
                    fade.OnComplete(() => {
                        foreach (SpriteRenderer r in renderers)
                        {
                            if (r != null)
                            {
                                r.enabled = false;
                            }
                        }
                        AnimationManager.Instance.AnimationComplete(gameObject);
                    });
                }
            }
        }

        public void Move(Vector3 position, bool animated = false)
        {
            if (_moveTween != null && _moveTween.IsActive())
            {
                _moveTween.Kill();
                AnimationManager.Instance.AnimationComplete(gameObject);
            }
            _moveTween = null;

            if (!animated)
            {
                transform.position = position;
                MoveHUD();
                return;
            }

            AnimationManager.Instance.AnimationStart(gameObject);
            _moveTween = transform.DOMove(position, moveDuration).SetEase(Ease.InOutQuad).OnComplete(() => {
                _moveTween = null;
                MoveHUD();
                AnimationManager.Instance.AnimationComplete(gameObject);
            });
        }

        /// <summary>
        /// The area covered by the unit's sprites; a view without sprites covers one unit cube
        /// around its HUD offset midpoint.
        /// </summary>
        public Bounds GetBounds()
        {
            SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();
            if (renderers.Length == 0)
            {
                return new Bounds(transform.position + healthHUDOffset * 0.5f, Vector3.one);
            }

            Bounds bounds = renderers[0].bounds;
            for (int i = 1; i < renderers.Length; i++)
            {
                bounds.Encapsulate(renderers[i].bounds.min);
                bounds.Encapsulate(renderers[i].bounds.max);
            }
            return bounds;
        }

        /// <summary>
        /// The rig's head anchor, or the top centre of the sprites; null for a view with neither.
        /// </summary>
        public Vector3? GetHeadPosition()
        {
            Transform anchor = FindSpriterAnchor("HEAD ANCHOR");
            if (anchor != null)
            {
                return anchor.position;
            }

            if (GetComponentsInChildren<SpriteRenderer>().Length == 0)
            {
                return null;
            }

            Bounds bounds = GetBounds();
            return new Vector3(bounds.center.x, bounds.max.y, bounds.center.z);
        }

        /// <summary>
        /// Finds a named point of the sprite rig (e.g. "MUZZLE", "FEET ANCHOR") anywhere below the
        /// view.
        /// </summary>
        public Transform FindSpriterAnchor(string anchorName)
        {
            if (string.IsNullOrEmpty(anchorName))
            {
                return null;
            }
            return FindChildRecursive(transform, anchorName);
        }

        public void ShowTextPopup(string text, Color color)
        {
            TextPopupQueue queue = GetComponent<TextPopupQueue>();
            if (queue != null)
            {
                queue.ShowPopup(text, color);
            }
            else if (Unit != null && CombatUIManager.Instance != null)
            {
                CombatUIManager.Instance.ShowUnitPopup(Unit, text, color);
            }
        }

        public void UpdateHealthBars(bool animated = true)
        {
            if (HUD == null || Unit == null)
            {
                return;
            }

            Stats stats = Unit.Stats;
            float maxShields = stats[StatType.MaxShields];
            float maxHealth = stats[StatType.MaxHealth];
            HUD.SetShieldsHealth(Mathf.Max(stats[StatType.Shields], 0f), maxShields > 0f ? maxShields : 1f,
                                 Mathf.Max(stats[StatType.Health], 0f), maxHealth > 0f ? maxHealth : 1f, animated);
        }

        /// <summary>
        /// Picks the idle for the unit's state: the Lua override, the damaged idle at low health,
        /// or the normal idle. A dead unit keeps its last animation, and a running one-shot
        /// animation is not interrupted; it returns to the new idle when it ends.
        /// </summary>
        public void UpdateIdleAnimation()
        {
            if (Unit != null && Unit.IsDead)
            {
                return;
            }
            if (_returnToIdleCoroutine != null)
            {
                return;
            }
            SetAnimation(GetIdleAnimation(), 0f);
        }

        public void PlayAnimation(string animationName, float transitionTime)
        {
            if (string.IsNullOrEmpty(animationName))
            {
                return;
            }

            if (_returnToIdleCoroutine != null)
            {
                StopCoroutine(_returnToIdleCoroutine);
                _returnToIdleCoroutine = null;
            }

            SetAnimation(animationName, transitionTime);

            if (animationName != GetIdleAnimation() && gameObject.activeInHierarchy)
            {
                _returnToIdleCoroutine = StartCoroutine(ReturnToIdle());
            }
        }

        /// <summary>
        /// The rig's animations whose names match one of the given types: the name itself or the
        /// name followed by a variant suffix ("Hit" matches "Hit" and "Hit_02"), ignoring case.
        /// </summary>
        public List<string> GetAnimations(string[] animationTypes)
        {
            List<string> result = new List<string>();
            if (animationTypes == null || animations == null)
            {
                return result;
            }

            foreach (string type in animationTypes)
            {
                if (string.IsNullOrEmpty(type))
                {
                    continue;
                }
                foreach (string anim in animations)
                {
                    if (string.IsNullOrEmpty(anim) || result.Contains(anim))
                    {
                        continue;
                    }
                    if (string.Equals(anim, type, System.StringComparison.OrdinalIgnoreCase)
                        || (anim.StartsWith(type, System.StringComparison.OrdinalIgnoreCase) && anim.Length > type.Length
                            && (anim[type.Length] == '_' || anim[type.Length] == ' ' || char.IsDigit(anim[type.Length]))))
                    {
                        result.Add(anim);
                    }
                }
            }
            return result;
        }

        public void SetCharacterMap(string mapName)
        {
            characterMap = mapName;
        }

        public void AddColliders()
        {
            // Target selection casts 2D rays against the sprites and the unit indicator a 3D ray
            // against the view itself, both on the Unit layer.
            int layer = LayerMask.NameToLayer("Unit");
            gameObject.layer = layer;

            foreach (SpriteRenderer r in GetComponentsInChildren<SpriteRenderer>())
            {
                r.gameObject.layer = layer;
                if (r.GetComponent<Collider2D>() == null)
                {
                    r.gameObject.AddComponent<BoxCollider2D>();
                }
            }

            if (GetComponent<BoxCollider>() == null)
            {
                Bounds bounds = GetBounds();
                BoxCollider box = gameObject.AddComponent<BoxCollider>();
                box.center = bounds.center - transform.position;
                box.size = bounds.size;
            }
        }

        public void SetSortingLayer(string layerName)
        {
            foreach (SpriteRenderer r in GetComponentsInChildren<SpriteRenderer>())
            {
                r.sortingLayerName = layerName;
            }
        }

        public void SetSortingIndex(int index)
        {
            var behaviour = GetComponent<SpriterDotNetUnity.SpriterDotNetBehaviour>();
            if (behaviour != null)
            {
                behaviour.SortingOrder = index;
                return;
            }

            // Without a rig the sprites keep their order among themselves, 100 orders per unit.
            SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].sortingOrder = index * 100 + i;
            }
        }

        public void SetupRenderers(bool isPlayer, int layer)
        {
            gameObject.layer = layer;
            foreach (SpriteRenderer r in GetComponentsInChildren<SpriteRenderer>())
            {
                r.gameObject.layer = layer;
                if (spriteMaterial != null)
                {
                    r.sharedMaterial = spriteMaterial;
                }
            }
        }

        private void LateUpdate()
        {
            if (HUD != null && transform.position != _hudPosition)
            {
                MoveHUD();
            }
        }

        private void OnDestroy()
        {
            if (_moveTween != null && _moveTween.IsActive())
            {
                _moveTween.Kill();
            }
            if (HUD != null)
            {
                Destroy(HUD.gameObject);
                HUD = null;
            }
        }

        private void MoveHUD()
        {
            if (HUD == null || !HUD.gameObject.activeSelf)
            {
                return;
            }
            _hudPosition = transform.position;
            HUD.Move(transform.position + healthHUDOffset);
        }

        private string GetIdleAnimation()
        {
            if (!string.IsNullOrEmpty(OverrideIdleAnimation))
            {
                return OverrideIdleAnimation;
            }

            if (Unit != null && !string.IsNullOrEmpty(damagedIdleAnimation) && HasAnimation(damagedIdleAnimation))
            {
                float maxHealth = Unit.Stats[StatType.MaxHealth];
                if (maxHealth > 0f && Unit.Stats[StatType.Health] / maxHealth <= damagedIdleThreshold)
                {
                    return damagedIdleAnimation;
                }
            }

            return idleAnimation;
        }

        private bool HasAnimation(string animationName)
        {
            return animations != null && System.Array.IndexOf(animations, animationName) != -1;
        }

        private void SetAnimation(string animationName, float transitionTime)
        {
            _currentAnimation = animationName;
        }

        private IEnumerator ReturnToIdle()
        {
            yield return new WaitForSeconds(animationDuration);
            _returnToIdleCoroutine = null;
            if (Unit == null || !Unit.IsDead)
            {
                SetAnimation(GetIdleAnimation(), 0f);
            }
        }

        private static Transform FindChildRecursive(Transform parent, string childName)
        {
            foreach (Transform child in parent)
            {
                if (child.name == childName)
                {
                    return child;
                }
                Transform found = FindChildRecursive(child, childName);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
