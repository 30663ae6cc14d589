/*
 * Shows a low-energy warning bark from a crew member when energy nears the amount needed to reach
 * the landing tile, and stops the player's movement. A latch keeps the bark from repeating until
 * energy rises above the threshold again. Energy changes below 90 and 40 also raise tutorial
 * events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Derelicts
{
	public class LowEnergyBark : MonoBehaviour
	{
		public int energyWarningMargin = 5;

		private void Start()
		{
			_barkUITrigger = transform.GetComponent<BarkUITrigger>();
			_playerController = transform.parent.GetComponent<PlayerController>();
		}

		private void OnEnable()
		{
			Events.OnEnergyChanged += OnEnergyChanged;
		}

		private void OnDisable()
		{
			Events.OnEnergyChanged -= OnEnergyChanged;
		}

		private void OnEnergyChanged(int amount, int old)
		{
			// The threshold is distance plus margin: with 10 tiles to go and a margin of 5, energy
			// of 15 or less triggers the warning once.
			if (!_isShown && GameManager.State.Energy <= DistanceToTheLandingTile() + energyWarningMargin)
			{
				List<Character> chars = GameManager.State.Characters;
				Character randomCharacter = chars[0];
				// With more than one character, the speaker is drawn from index 1 upward. The
				// first character speaks only when it is the only one.
				if (chars.Count > 1)
				{
					randomCharacter = chars[UnityEngine.Random.Range(1, chars.Count)];
				}

				_barkUITrigger.portraitName = randomCharacter.Name;
				_barkUITrigger.overridePortrait = randomCharacter.Portrait;
				_barkUITrigger.Bark();

				_isShown = true;

				if (_playerController.IsMoving)
				{
					_playerController.StopMoving();
				}
			}

			// Re-arms the warning once energy climbs above the same threshold.
			if (_isShown && GameManager.State.Energy > DistanceToTheLandingTile() + energyWarningMargin)
			{
				_isShown = false;
			}
			
			if(GameManager.State.Energy < 90)
			{
				Events.Tutorial("05_EP_Used");
			}
			if(GameManager.State.Energy < 40)
			{
				Events.Tutorial("10_EP_Low");
			}
		}

		/// <summary>
		/// Get distance to the landing tile
		/// </summary>
		private int DistanceToTheLandingTile()
		{
			return _playerController.GetTileCountToLandingTile();
		}

		private BarkUITrigger _barkUITrigger;
		private PlayerController _playerController;
		private bool _isShown;
	}
}
