/*
 * Bridges game events to Lua listener functions, and runs per-unit Lua handlers that can rewrite a
 * value in turn. Create puts an Events table into a Lua environment and subscribes static methods
 * to Derelicts.Events. Each game event is wrapped into Lua values and passed to the listeners that
 * AddListener registered for that event type. While a callback runs, the source and unit that
 * registered it are published through LuaCombat.SetCallbackOwner and callbackOwnerUnit. Create
 * must run before AddCallback or any event, because it allocates the callback dictionary.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Language.Lua;

namespace Derelicts {
	/// <summary>
	/// One registered Lua function, with the id used to remove it, the handler type and ability
	/// context read by InvokeHandlers, and the registering source and unit that are set as owner
	/// while it runs.
	/// </summary>
	public class LuaEventCallback {
		public int id;
		public LuaHandlerType type;
		/// <summary>
		/// When true, InvokeCallbacks keeps the callback whatever it returns; otherwise the
		/// callback must return true to stay registered.
		/// </summary>
		public bool isEffect;
		public bool ignoreSecondaryAttacks;
		public IModifierSource source;
		public CombatUnit ownerUnit;
		public CharacterAbility ability;
		public int abilityRank;
		public LuaFunction callback;
		/// <summary>
		/// An optional extra value passed as the last argument on every call; null adds nothing.
		/// </summary>
		public LuaValue userdata;
	}

	public static class LuaEvents {
		/// <summary>
		/// Ids start at 1 and only increase, so no id is handed out twice while this class is
		/// loaded.
		/// </summary>
		private static int _listenerId = 1;
		/// <summary>
		/// Listeners grouped by event type; AddCallback creates each list the first time that type
		/// is used.
		/// </summary>
		private static Dictionary<LuaEventType, List<LuaEventCallback>> _callbacks;
		/// <summary>
		/// The owner unit of the callback now running; AddListener reads it, so a listener
		/// registered from inside a callback gets that unit.
		/// </summary>
		public static CombatUnit callbackOwnerUnit;

		/// <summary>
		/// Returns at once if the environment already has a non-nil Events value, so the table is
		/// not rebuilt and the subscriptions are not repeated for that environment.
		/// </summary>
		public static void Create(LuaTable environment) {
			LuaValue val = environment.GetValue("Events");
			if (val != LuaNil.Nil)
				return;

			LuaTable eventTable = new LuaTable();
			LuaTable eventTableMeta = new LuaTable();
			eventTable.Register("AddListener", AddListener);
			eventTable.Register("RemoveListener", RemoveListener);
			eventTable.MetaTable = eventTableMeta;

			string[] names = Enum.GetNames(typeof(LuaEventType));
			// Each enum name except the first is stored with its position in Enum.GetNames as its
			// number, and AddListener casts that number straight back to LuaEventType.
			for (int i = 1; i < names.Length; i++) {
				eventTable.SetNameValue(names[i], (LuaNumber)i);
			}
			environment.SetNameValue("Events", eventTable);

			LuaTable handlerTable = LuaCombat.CreateEnumTable(typeof(LuaHandlerType));
			eventTable.SetNameValue("Handlers", handlerTable);

			// Replacing the dictionary drops every callback registered before this point.
			_callbacks = new Dictionary<LuaEventType, List<LuaEventCallback>>();
			Derelicts.Events.OnRoundStarted += OnRoundStarted;
			Derelicts.Events.OnRoundEnded += OnRoundEnded;
			Derelicts.Events.OnTurnStarted += OnTurnStarted;
			Derelicts.Events.OnTurnEnded += OnTurnEnded;
			Derelicts.Events.OnStatChanged += OnStatChanged;
			Derelicts.Events.OnStatModifierAdded += OnStatModifierAdded;
			Derelicts.Events.OnStatModifierRemoved += OnStatModifierRemoved;
			Derelicts.Events.OnUnitAdded += OnUnitAdded;
			Derelicts.Events.OnUnitKilled += OnUnitKilled;
			Derelicts.Events.OnUnitsAttacked += OnUnitsAttacked;
			Derelicts.Events.OnAttackChainFinished += OnAttackChainFinished;
			Derelicts.Events.OnUnitEffectEnded += OnUnitEffectEnded;
			Derelicts.Events.OnPlayingCard += OnPlayingCard;
			Derelicts.Events.OnHandChanged += OnHandChanged;
			Derelicts.Events.OnCardPlayed += OnCardPlayed;
		}

		/// <summary>
		/// The new id is written into the callback object before it is stored, which lets
		/// RemoveCallback find it by id alone.
		/// </summary>
		public static int AddCallback(LuaEventType eventType, ref LuaEventCallback callback) {
			int id = _listenerId++;
			callback.id = id;

			if (!_callbacks.ContainsKey(eventType))
				_callbacks.Add(eventType, new List<LuaEventCallback>());

			_callbacks[eventType].Add(callback);

			return id;
		}

		public static void RemoveCallback(int id) {
			// The id does not record its event type, so every list is searched; an unknown id
			// removes nothing.
			foreach (LuaEventType eventType in _callbacks.Keys) {
				_callbacks[eventType].RemoveAll(c => c.id == id);
			}
		}

		public static void RemoveAllCallbacks() {
			// Only the listener lists are emptied; the subscriptions made in Create stay in place.
			_callbacks.Clear();
		}

		private static LuaValue AddListener(LuaValue[] args) {
			if (!LuaWrappers.CheckArguments("LuaEvents", "AddListener", false, args, typeof(LuaNumber), typeof(LuaFunction)))
				return LuaNil.Nil;

			// The number is truncated to int, so 2.7 selects the same event type as 2.
			LuaEventType eventType = (LuaEventType)(int)((LuaNumber)args[0]).Number;
			LuaFunction callback = (LuaFunction)args[1];
			LuaValue userdata = null;
			// A third argument, if given, becomes the userdata appended to every call.
			if (args.Length >= 3)
				userdata = args[2];

			LuaEventCallback c = new LuaEventCallback();
			c.callback = callback;
			c.userdata = userdata;
			// Captures the owner in effect at registration, so a listener added from inside
			// another callback is attributed to that callback's source and unit.
			c.source = LuaCombat.callbackOwner;
			c.ownerUnit = callbackOwnerUnit;

			int id = AddCallback(eventType, ref c);
			// Lua gets back the id it must later pass to RemoveListener.
			return (LuaNumber)id;
		}

		private static LuaValue RemoveListener(LuaValue[] args) {
			if (!LuaWrappers.CheckArguments("LuaEvents", "RemoveListener", false, args, typeof(LuaNumber)))
				return LuaNil.Nil; ;

			int id = (int)((LuaNumber)args[0]).Number;

			RemoveCallback(id);

			return LuaNil.Nil;
		}

		/// <summary>
		/// Walks a snapshot of the list in reverse, so callbacks can add or remove listeners while
		/// the loop runs. A callback that is not an effect must return a boolean: true keeps it,
		/// and anything else removes it, with an error logged if the value is not a boolean.
		/// </summary>
		public static void InvokeCallbacks(List<LuaEventCallback> callbacks, LuaValue[] args) {
			LuaEventCallback[] invoked = callbacks.ToArray();
			for (int i = invoked.Length - 1; i >= 0; i--) {
				LuaEventCallback c = invoked[i];
				// Skips any entry that an earlier callback in this same pass has removed.
				if (!callbacks.Contains(c))
					continue;
				LuaCombat.SetCallbackOwner(c.source);
				callbackOwnerUnit = c.ownerUnit;

				LuaValue[] fullArgs = BuildCallbackArgs(c, args);
				LuaWrappers.PushCurrentHandler(c);
				LuaValue returnValue = c.callback.Invoke(fullArgs);

				if (!c.isEffect) {
					bool keepListener = false;
					if (returnValue is LuaBoolean)
						keepListener = (returnValue as LuaBoolean).BoolValue;
					else
						Debug.LogError(string.Format("LuaEvents: Invalid return value from event callback (source {0}), expected boolean", LuaCombat.GetCallbackOwnerName()));

					if (!keepListener)
						callbacks.Remove(c);
				}

				// The owner state is reset to null after each call, so it does not stay set for
				// code that runs after the event.
				LuaCombat.SetCallbackOwner(null);
				callbackOwnerUnit = null;
				LuaWrappers.PopCurrentHandler();
			}
		}

		/// <summary>
		/// Passes a value through each handler of the given type on the unit. Each handler receives
		/// the wrapped otherArgs, then the current value, then its userdata, and must return two
		/// values (keep, newValue); newValue becomes the input to the next handler, and the last
		/// one is returned.
		/// </summary>
		public static T InvokeHandlers<T>(CombatUnit unit, LuaHandlerType handlerType, T arg, params object[] otherArgs) {
			List<LuaValue> baseArgList = new List<LuaValue>();
			foreach (object o in otherArgs) {
				baseArgList.Add(LuaWrappers.Wrap(o));
			}

			T curArg = arg;
			// The outer owner is saved so it can be restored after each handler, which lets
			// handlers run inside another callback.
			IModifierSource owner = LuaCombat.callbackOwner;
			CombatUnit ownerUnit = callbackOwnerUnit;

			// The copy lets RemoveHandler change unit.Handlers during the loop.
			List<LuaEventCallback> handlers = new List<LuaEventCallback>(unit.Handlers);			
			foreach (LuaEventCallback c in handlers) {
				if (c.type != handlerType)
					continue;

				// For Attack and Defense handlers, T must be AttackResult; handlers are skipped
				// when the attack is a reaction. The check reads the original arg, not curArg.
				if (c.type == LuaHandlerType.Attack || c.type == LuaHandlerType.Defense) {
					AttackResult result = (AttackResult)(object)arg;
					if (result.isReaction)
						continue;
				}

				callbackOwnerUnit = c.ownerUnit;
				LuaCombat.SetCallbackOwner(c.source);
				LuaWrappers.PushCurrentAbility(c.ability, c.abilityRank);

				List<LuaValue> argList = new List<LuaValue>(baseArgList);
				argList.Add(LuaWrappers.Wrap(curArg));
				if (c.userdata != null)
					argList.Add(c.userdata);

				LuaMultiValue mval = c.callback.Invoke(argList.ToArray()) as LuaMultiValue;
				// A handler that returns a single value or nothing is logged and skipped; its
				// value is not applied and it stays registered.
				if (mval == null) {
					Debug.LogError(string.Format("LuaEvents: Invalid return value from handler callback (source {0}), expected a boolean and an AttackResult", LuaCombat.GetCallbackOwnerName()));
					LuaWrappers.PopCurrentAbility();
					LuaCombat.SetCallbackOwner(owner);
					callbackOwnerUnit = ownerUnit;
					continue;
				}

				LuaWrappers.PopCurrentAbility();
				LuaCombat.SetCallbackOwner(owner);
				callbackOwnerUnit = ownerUnit;

				// A false first value removes the handler, but its second value still replaces
				// curArg.
				bool keepCallback = mval.Values[0].GetBooleanValue();
				if (!keepCallback)
					unit.RemoveHandler(c.id);

				curArg = LuaWrappers.Unwrap<T>(mval.Values[1]);
			}

			return curArg;
		}

		/// <summary>
		/// The event arguments come first and the userdata, if any, last.
		/// </summary>
		public static LuaValue[] BuildCallbackArgs(LuaEventCallback callback, LuaValue[] args) {
			List<LuaValue> arglist = new List<LuaValue>();
			arglist.AddRange(args);

			if (callback.userdata != null)
				arglist.Add(callback.userdata);

			return arglist.ToArray();
		}

		/// <summary>
		/// Event types that have never had a listener have no list and are ignored.
		/// </summary>
		private static void InvokeEventCallbacks(LuaEventType eventType, LuaValue[] args) {
			if (!_callbacks.ContainsKey(eventType))
				return;

			InvokeCallbacks(_callbacks[eventType], args);
		}

		#region Events
		private static void OnRoundStarted(int roundNumber) {
			LuaValue[] args = new LuaValue[] {
				(LuaNumber)roundNumber,
			};

			InvokeEventCallbacks(LuaEventType.RoundStarted, args);
		}

		private static void OnRoundEnded(int roundNumber) {
			LuaValue[] args = new LuaValue[] {
				(LuaNumber)roundNumber,
			};

			InvokeEventCallbacks(LuaEventType.RoundEnded, args);
		}

		private static void OnTurnStarted(CombatUnit unit) {
			LuaValue[] args = new LuaValue[] {
				LuaWrappers.Unit(unit),
			};

			InvokeEventCallbacks(LuaEventType.TurnStarted, args);
		}

		private static void OnTurnEnded(CombatUnit unit) {
			LuaValue[] args = new LuaValue[] {
				LuaWrappers.Unit(unit),
			};

			InvokeEventCallbacks(LuaEventType.TurnEnded, args);
		}

		private static void OnStatChanged(CombatUnit owner, StatType type, float change) {
			// A null owner gives a nil first argument; the stat type is passed as its integer
			// value.
			LuaValue unit = null;
			if (owner != null)
				unit = LuaWrappers.Unit(owner);

			LuaValue[] args = new LuaValue[] {
				unit,
				(LuaNumber)(int)type,
				(LuaNumber)change,
			};

			InvokeEventCallbacks(LuaEventType.StatChanged, args);
		}

		private static void OnStatModifierAdded(CombatUnit owner, StatModifier modifier) {
			LuaValue unit = null;
			if (owner != null)
				unit = LuaWrappers.Unit(owner);

			LuaValue[] args = new LuaValue[] {
				unit,
				LuaWrappers.StatModifier(modifier),
			};

			InvokeEventCallbacks(LuaEventType.StatModifierAdded, args);
		}

		private static void OnStatModifierRemoved(CombatUnit owner, StatModifier modifier) {
			LuaValue unit = null;
			if (owner != null)
				unit = LuaWrappers.Unit(owner);

			LuaValue[] args = new LuaValue[] {
				unit,
				LuaWrappers.StatModifier(modifier),
			};

			InvokeEventCallbacks(LuaEventType.StatModifierRemoved, args);
		}

		private static void OnUnitAdded(CombatUnit unit) {
			LuaValue[] args = new LuaValue[] {
				LuaWrappers.Unit(unit),
			};

			InvokeEventCallbacks(LuaEventType.UnitAdded, args);
		}

		private static void OnUnitKilled(CombatUnit unit) {
			LuaValue[] args = new LuaValue[] {
				LuaWrappers.Unit(unit),
			};

			InvokeEventCallbacks(LuaEventType.UnitKilled, args);
		}

		private static void OnUnitsAttacked(CombatUnit attacker, IEnumerable<CombatUnit> targets, Card card) {
			LuaTable targetsTable = new LuaTable();
			foreach (CombatUnit target in targets) {
				targetsTable.AddValue(LuaWrappers.Unit(target));
			}

			LuaValue[] args = new LuaValue[] {
				LuaWrappers.Unit(attacker),
				targetsTable,
				LuaWrappers.Card(card),
			};

			InvokeEventCallbacks(LuaEventType.UnitsAttacked, args);
		}

		private static void OnAttackChainFinished(IEnumerable<Attack> attacks) {
			LuaTable attackTable = new LuaTable();
			// Each attack becomes a row with attacker, targets and results, where targets[i] and
			// results[i] belong to the same target.
			foreach (Attack attack in attacks) {
				LuaTable row = new LuaTable();
				row.SetNameValue("attacker", LuaWrappers.Unit(attack.attacker));
				
				LuaTable targetsTable = new LuaTable();
				LuaTable resultsTable = new LuaTable();
				foreach (AttackTarget target in attack.targets) {
					targetsTable.AddValue(LuaWrappers.Unit(target.targetUnit));
					resultsTable.AddValue(LuaWrappers.AttackResult(target.attackResult));
				}

				row.SetNameValue("targets", targetsTable);
				row.SetNameValue("results", resultsTable);
				attackTable.AddValue(row);
			}

			LuaValue[] args = new LuaValue[] {
				attackTable,
			};

			InvokeEventCallbacks(LuaEventType.AttackChainFinished, args);
		}

		private static void OnUnitEffectEnded(UnitEffect effect) {
			LuaValue[] args = new LuaValue[] {
				LuaWrappers.UnitEffect(effect),
			};

			InvokeEventCallbacks(LuaEventType.UnitEffectEnded, args);
		}

		private static void OnPlayingCard(CombatUnit unit, Card card) {
			LuaValue[] args = new LuaValue[]{
				LuaWrappers.Unit(unit),
				LuaWrappers.Card(card),
			};

			InvokeEventCallbacks(LuaEventType.PlayingCard, args);
		}

		private static void OnHandChanged(CombatUnit unit, bool drawing, IEnumerable<Card> cards) {
			LuaTable cardsTable = new LuaTable();
			foreach (Card card in cards) {
				cardsTable.AddValue(LuaWrappers.Card(card));
			}

			// The name of the ability currently pushed, or an empty string, tells listeners which
			// ability changed the hand.
			CharacterAbility ability = LuaWrappers.GetCurrentAbility();
			string abilityString = ability != null ? ability.Name : string.Empty;

			LuaValue[] args = new LuaValue[]{
				LuaWrappers.Unit(unit),
				LuaBoolean.From(drawing),
				new LuaString(abilityString),
				cardsTable,
			};

			InvokeEventCallbacks(LuaEventType.HandChanged, args);
		}

		private static void OnCardPlayed(CombatUnit unit, Card card, IEnumerable<CombatUnit> attackTargets, IEnumerable<CombatUnit> otherTargets) {
			LuaTable attackTargetsTable = new LuaTable();
			foreach (CombatUnit target in attackTargets) {
				attackTargetsTable.AddValue(LuaWrappers.Unit(target));
			}

			LuaTable otherTargetsTable = new LuaTable();
			foreach (CombatUnit target in otherTargets) {
				otherTargetsTable.AddValue(LuaWrappers.Unit(target));
			}

			LuaValue[] args = new LuaValue[]{
				LuaWrappers.Unit(unit),
				LuaWrappers.Card(card),
				attackTargetsTable,
				otherTargetsTable,
			};

			InvokeEventCallbacks(LuaEventType.CardPlayed, args);
		}
		#endregion
	}
}
