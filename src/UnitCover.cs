/*
 * A piece of cover summoned in front of a unit by a card script (LuaCombat.SummonCover through
 * CombatManager.CreateCover). It shows a sprite loaded from Resources and has health of its own:
 * every hit that damages the covered unit also wears the cover down. ShowDamage, called when the
 * unit's attack results are shown, updates the cover's bar; once its health is gone the Lua
 * callback runs with the covered unit and the cover is removed. Battlefield places it beside the
 * unit and orders its sprite in front of the unit's rig.
 */
using DG.Tweening;
using Language.Lua;
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class UnitCover : MonoBehaviour
    {
        public Image healthBar;
        public float moveDuration = 0.5f;
        public float removeDuration = 0.5f;

        private CombatUnit _unit;
        private LuaFunction _callback;
        private int _maxHealth;
        private float _health;
        private SpriteRenderer _sprite;
        private DamageReceivedDelegate _damageHandler;
        private Tweener _moveTween;
        private bool _removed;

        public void Initialize(string spritePath, CombatUnit unit, int maxHealth, LuaFunction callback)
        {
            _sprite = GetComponent<SpriteRenderer>();
            Sprite sprite = Resources.Load<Sprite>(spritePath);
            if (sprite == null)
            {
                Debug.LogWarning("Cover sprite not found: " + spritePath);
            }
            _sprite.sprite = sprite;

            _unit = unit;
            _maxHealth = Mathf.Max(maxHealth, 1);
            _health = _maxHealth;
            _callback = callback;

            unit.Cover = this;
            _damageHandler = (target, shot) => AbsorbDamage(shot);
            unit.OnDamageReceived = _damageHandler;

            if (healthBar != null)
            {
                healthBar.fillAmount = 1f;
            }
        }

        public void Move(Vector3 position, bool animated)
        {
            if (_moveTween != null && _moveTween.IsActive())
            {
                _moveTween.Kill();
            }
            _moveTween = null;

            if (animated)
            {
                _moveTween = transform.DOMove(position, moveDuration).SetEase(Ease.InOutQuad);
            }
            else
            {
                transform.position = position;
            }
        }

        public void ShowDamage()
        {
            if (_removed)
            {
                return;
            }

            float fraction = Mathf.Clamp01(_health / _maxHealth);
            if (healthBar != null)
            {
                healthBar.DOFillAmount(fraction, 0.5f).SetEase(Ease.Linear);
            }

            if (_health > 0f)
            {
                transform.DOPunchPosition(new Vector3(0.05f, 0f, 0f), 0.4f, 10, 1f);
                return;
            }

            // The callback runs before the cover leaves, so the script still sees the unit as
            // covered.
            if (_callback != null)
            {
                _callback.Invoke(new LuaValue[] { LuaWrappers.Unit(_unit) });
            }
            Remove();
        }

        public void Remove()
        {
            if (_removed)
            {
                return;
            }
            _removed = true;

            if (_unit.Cover == this)
            {
                _unit.Cover = null;
            }
            if (_unit.OnDamageReceived == _damageHandler)
            {
                _unit.OnDamageReceived = null;
            }

            if (_moveTween != null && _moveTween.IsActive())
            {
                _moveTween.Kill();
            }
            _sprite.DOFade(0f, removeDuration).OnComplete(() => Destroy(gameObject));
        }

        private bool AbsorbDamage(ShotResult shot)
        {
            if (!_removed)
            {
                _health -= shot.damage;
            }
            return true;
        }
    }
}
