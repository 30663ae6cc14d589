/*
 * Shows the crew's energy on the combat screen as text and a fill bar. It follows the
 * EnergyChanged event while enabled and counts the shown number towards the new value.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
    /// <summary>
    /// Keeps _displayedEnergy as the number on screen: OnEnable snaps it to the run's energy, each
    /// EnergyChanged event starts a half-second tween that feeds SetEnergy from that number, and
    /// SetEnergy writes both text and bar.
    /// </summary>
    public class EnergyDisplay : MonoBehaviour
    {
        public string format = "{0}";
        public TextMeshProUGUI text;
        public Image energyBar;

        private int _displayedEnergy;
        private Tweener _countTween;

        private void OnEnable()
        {
            Events.OnEnergyChanged += OnEnergyChanged;
            if (GameManager.State != null)
            {
                // Snapping here without a tween catches up on changes missed while disabled.
                SetEnergy(GameManager.State.Energy);
            }
        }

        private void OnDisable()
        {
            Events.OnEnergyChanged -= OnEnergyChanged;
            if (_countTween != null && _countTween.IsActive())
            {
                _countTween.Kill();
            }
        }

        private void OnEnergyChanged(int newEnergy, int oldEnergy)
        {
            if (_countTween != null && _countTween.IsActive())
            {
                _countTween.Kill();
            }
            // The tween starts from the shown value, not oldEnergy, so an interrupted count
            // continues smoothly: shown 7 while counting to 3, a change to 10 counts 7 up to 10.
            _countTween = DOTween.To(() => _displayedEnergy, SetEnergy, newEnergy, 0.5f);
        }

        private void SetEnergy(int amount)
        {
            _displayedEnergy = amount;
            if (text != null)
            {
                text.text = string.Format(format, amount);
            }
            if (energyBar != null && GameManager.State != null && GameManager.State.MaxEnergy > 0)
            {
                // The MaxEnergy guard avoids dividing by zero, and clamping fills the bar fully
                // when energy exceeds it, e.g. 12 of 10 gives 1.
                energyBar.fillAmount = Mathf.Clamp01((float)amount / GameManager.State.MaxEnergy);
            }
        }
    }
}
