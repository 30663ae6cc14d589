/*
 * Bridges game objects and Lua scripts. Initialize creates the shared state, registers global
 * functions and the combat, UI, event and skill modules, and only then runs the LuaLibraries
 * scripts followed by the LuaEffects scripts. Wrap and the per-type methods turn objects into Lua
 * values: reference objects get one cached userdata each in _wrappers until SetupCombat clears it,
 * while shot and attack results become fresh plain tables. Unwrap and the TableTo methods convert
 * those tables back into new C# objects. Two stacks track the ability and event handler currently
 * running, so nested calls see the innermost one.
 */
using Language.Lua;
using PixelCrushers.DialogueSystem;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Derelicts {

  public static class LuaWrappers {

    /// <summary>
    /// Maps each wrapped object to its Lua value, so one object always yields the same wrapper
    /// until SetupCombat. It is null until Initialize runs, so every wrapper call depends on
    /// Initialize having been called first.
    /// </summary>
    private static Dictionary<object, LuaValue> _wrappers;
    /// <summary>
    /// A stack rather than a single field, so a nested ability run can push its own entry and the
    /// outer one is visible again after the pop.
    /// </summary>
    private static Stack<CurrentAbility> _currentAbilityStack;
    private static Stack<LuaEventCallback> _currentHandlerStack;
    
    private struct CurrentAbility {
      public CharacterAbility ability;
      public int rank;
    }

    /// <summary>
    /// Calling this again replaces the cache and both stacks. Globals and modules are registered
    /// before any script runs, so scripts can refer to them at load time. Library scripts run
    /// before effect scripts, so effect scripts can use library definitions while loading.
    /// </summary>
    public static void Initialize() {
      _wrappers             = new Dictionary<object, LuaValue>();
      _currentAbilityStack  = new Stack<CurrentAbility >();
      _currentHandlerStack  = new Stack<LuaEventCallback>();

      Lua.Environment.Register( "GetAbilityValue", GetAbilityValue );
      Lua.Environment.Register( "GetAbilityRank", GetAbilityRank );
      Lua.Environment.Register( "CreateStatusEffect", LuaStatusEffect.CreateNew );

      LuaCombat.Create(   Lua.Environment );
      LuaCombatUI.Create( Lua.Environment );
      LuaEvents.Create(   Lua.Environment );
      LuaSkills.Create(   Lua.Environment );

      TextAsset[] libraries = Resources.LoadAll<TextAsset>( "LuaLibraries" );
      foreach ( TextAsset library in libraries ) {
        Debug.Log( "Loading " + library.name );
        Lua.Run( library.text );
      }
      
      TextAsset[] effectScripts = Resources.LoadAll<TextAsset>( "LuaEffects" );
      foreach ( TextAsset script in effectScripts ) {
        Debug.Log( "Loading " + script.name );
        Lua.Run( script.text );
      }  
    }

    /// <summary>
    /// When isMethod is set, args[0] must be userdata whose wrapped value is assignable to
    /// types[0], so subclasses pass. The remaining arguments must match their types exactly.
    /// Arguments beyond types.Length are ignored. For example, types (UnitEffect, LuaNumber)
    /// accepts self plus a number and rejects a string as argument 1.
    /// </summary>
    public static bool CheckArguments( string wrapper, string function, bool isMethod, LuaValue[] args, params Type[] types ) {
      if ( isMethod ) {
        if ( args.Length == 0 ) {
          Debug.LogError( string.Format( "{0}: Missing argument for {1} (did you use foo.bar() instead of foo:bar()?)", wrapper, function ) );
          return false;
        }

        LuaUserdata thisValue = args[0] as LuaUserdata;
        if ( thisValue == null || !types[0].IsAssignableFrom( thisValue.Value.GetType() ) ) {
          Debug.LogError( string.Format( "{0}: Invalid object for {1} (did you use foo.bar() instead of foo:bar()?)", wrapper, function ) );
          return false;
        }
      }

      if ( args.Length < types.Length ) {
        // The expected count leaves out self for methods: three types report "expected 2".
        Debug.LogError( string.Format( "{0}: Missing arguments for {1}, expected {2}", wrapper, function, isMethod ? ( types.Length - 1 ) : types.Length ) );
        return false;
      }

      // For methods the loop starts at 1, because index 0 was already checked with the looser
      // assignability test.
      int typeIndex = isMethod ? 1 : 0;
      for ( int i = typeIndex; i < types.Length; i++ ) {
        Type argType = args[i].GetType();
        // For userdata the wrapped object's runtime type is compared, not LuaUserdata itself.
        if ( args[i] is LuaUserdata ) {
          object userdata = ( ( args[i] as LuaUserdata ).Value );
          argType = userdata.GetType();
        }

        // This is an exact type match, so a subclass instance fails here even though it would pass
        // as self.
        if ( argType != types[i]) {
          Debug.LogError( string.Format( "{0}: Invalid argument {1} for {2}: expected {3}, got {4}", wrapper, i, function, types[i], argType ) );
          return false;
        }
      }

      return true;
    }
    
    /// <summary>
    /// Every push needs a matching PopCurrentAbility from the caller. Otherwise later scripts keep
    /// seeing this ability and rank.
    /// </summary>
    public static void PushCurrentAbility( CharacterAbility ability, int rank ) {
      _currentAbilityStack.Push( new CurrentAbility() { ability = ability, rank = rank } );
    }

    /// <summary>
    /// Returns null on an empty stack, and GetCurrentAbilityRank returns 0 in that case.
    /// </summary>
    public static CharacterAbility GetCurrentAbility() {
      if ( _currentAbilityStack.Count > 0 ) {
        return _currentAbilityStack.Peek().ability;
      }
      return null;
    }

    public static int GetCurrentAbilityRank() {
      if ( _currentAbilityStack.Count > 0 ) {
        return _currentAbilityStack.Peek().rank;
      }
      return 0;
    }

    /// <summary>
    /// Popping an empty stack is silently ignored, as is PopCurrentHandler on an empty handler
    /// stack.
    /// </summary>
    public static void PopCurrentAbility() {
      if ( _currentAbilityStack.Count > 0 ) {
        _currentAbilityStack.Pop();
      }
    }

    /// <summary>
    /// The handler stack works like the ability stack: the innermost running handler is on top.
    /// </summary>
    public static void PushCurrentHandler( LuaEventCallback handler ) {
      _currentHandlerStack.Push( handler );
    }

    public static LuaEventCallback GetCurrentHandler() {
      if ( _currentHandlerStack.Count > 0 ) {
        return _currentHandlerStack.Peek();
      }
      return null;
    }

    public static void PopCurrentHandler() {
      if ( _currentHandlerStack.Count > 0 ) {
        _currentHandlerStack.Pop();
      }
    }

    /// <summary>
    /// With fewer than two arguments, reads valueName from the current ability at its current rank,
    /// and the owner comes from LuaEvents.callbackOwnerUnit. Otherwise args[1] is the unit and
    /// args[2] the ability name, looked up among that unit's abilities. When both owner and ability
    /// are found, the raw value is passed through Skills.ApplyBonus. If no ability matches, the
    /// result is 0 with no bonus.
    /// </summary>
    private static LuaValue GetAbilityValue( LuaValue[] args ) {
      CharacterAbility ability = null;
      CombatUnit owner = null;
      float value = 0;
      string valueName = ( args[0] as LuaString ).ToString();

      if ( args.Length < 2 ) {
        if ( _currentAbilityStack.Count == 0 ) {
          Debug.LogError( "No current ability set, bug???" );
          return new LuaNumber( 0 );
        }
        ability = GetCurrentAbility();
        int rank = GetCurrentAbilityRank();
        owner = LuaEvents.callbackOwnerUnit;
        value = ability.GetValue( valueName, rank );
      }
      else {
        string abilityName = ( ( LuaString )( ( object )args[2] ) ).Text;
        owner = args[1].Value as CombatUnit;
        foreach ( OwnedAbility abilityObj in owner.Character.Abilities.Values ) {
          // The match ignores case, so "fireball" finds "Fireball", and the first match wins.
          if ( abilityObj.ability.Name.Equals( abilityName, StringComparison.OrdinalIgnoreCase ) ) {
            ability = abilityObj.ability;
            value = abilityObj.ability.GetValue( valueName, abilityObj.rank );
            break;
          }
        }
      }

      if ( owner != null && ability != null ) {
        // The bonus uses the unit's stats plus its inventory's bonus attack stats, the bonus type
        // tied to this value name, and the card type derived from the ability tree's primary skill
        // stat.
        Stats stats = owner.Stats.Clone();
        stats.AddStats( owner.Inventory.GetBonusAttackStats() );
        
        value = Skills.ApplyBonus( ability.GetValueBonusType( valueName ), Skills.SkillToCardType( ability.Tree.Entry.PrimarySkillStat), stats, value );
      }
      return new LuaNumber( value );
    }

    /// <summary>
    /// With no arguments, returns the current ability's rank and logs an error when none is set.
    /// Otherwise it takes a unit and an ability name, matches case-insensitively, and returns 0
    /// when the unit has no such ability.
    /// </summary>
    private static LuaValue GetAbilityRank( LuaValue[] args ) {
      if ( args.Length == 0 ) {
        if ( _currentAbilityStack.Count == 0 ) {
          Debug.LogError( "GetAbilityRank: no current ability set" );
          return new LuaNumber( 0 );
        }
        return new LuaNumber( GetCurrentAbilityRank() );
      }

      CombatUnit owner = args[0].Value as CombatUnit;
      string abilityName = ( ( LuaString )( ( object )args[1] ) ).Text;
      int rank = 0;
      foreach ( OwnedAbility abilityObj in owner.Character.Abilities.Values ) {
        if ( abilityObj.ability.Name.Equals( abilityName, StringComparison.OrdinalIgnoreCase ) ) {
          rank = abilityObj.rank;
          break;
        }
      }

      return new LuaNumber( rank );
    }

    /// <summary>
    /// Clearing the cache drops every existing wrapper, so later calls build new userdata on
    /// demand.
    /// </summary>
    public static void SetupCombat() {
      _wrappers.Clear();
    }

    /// <summary>
    /// The first matching branch wins. Unknown types return C# null, not LuaNil. Vector2 and
    /// Vector2i produce a new table on every call, not a cached value.
    /// </summary>
    public static LuaValue Wrap( object obj ) {
      LuaValue v = null;
      if ( obj is Card ) {
        v = Card( ( Card )obj );
      }
      else if ( obj is Hand ) {
        v = Hand( ( Hand )obj );
      }
      else if ( obj is StatModifier ) {
        v = StatModifier( ( StatModifier )obj );
      }
      else if ( obj is Stats ) {
        v = Stats( ( Stats )obj );
      }
      else if ( obj is CombatUnit ) {
        v = Unit( ( CombatUnit )obj );
      }
      else if ( obj is Character ) {
        v = Character( ( Character )obj );
      }
      else if ( obj is Equipment ) {
        v = Equipment( ( Equipment )obj );
      }
      else if ( obj is InventoryItem ) {
        v = InventoryItem( ( InventoryItem )obj );
      }
      else if ( obj is UnitEffect ) {
        v = UnitEffect( ( UnitEffect )obj );
      }
      else if ( obj is ShotResult ) {
        v = ShotResult( ( ShotResult )obj );
      }
      else if ( obj is AttackResult ) {
        v = AttackResult( ( AttackResult )obj );
      }
      else if ( obj is Attack ) {
        v = Attack( ( Attack )obj );
      }
      else if ( obj is StatusEffect ) {
        v = StatusEffect( ( StatusEffect )obj );
      }
      else if ( obj is Vector2 ) {
        v = LuaVector2( ( Vector2 )obj );
      }
      else if ( obj is Vector2i ) {
        v = LuaVector2i( ( Vector2i )obj );
      }
      return v;
    }

    /// <summary>
    /// Lua nil becomes default(T). ShotResult, AttackResult and StatusEffect are rebuilt as new
    /// objects from tables, and Vector2i comes from an x/y table. Any other T expects userdata and
    /// returns the object it wraps.
    /// </summary>
    public static T Unwrap<T>( LuaValue v ) {
      if ( v == LuaNil.Nil ) return default(T);
      object obj;
      if ( typeof(T) == typeof( ShotResult ) ) {
        obj = TableToShotResult( ( LuaTable )( object )v );
      }
      else if ( typeof( T ) == typeof( AttackResult ) ) {
        obj = TableToAttackResult( ( LuaTable )( object )v );
      }
      else if ( typeof( T ) == typeof( StatusEffect ) ) {
        obj = TableToStatusEffect( ( LuaTable )( object )v );
      }
      else if ( typeof( T ) == typeof( Vector2i ) ) {
        obj = UnwrapVector2( v );
      }
      else {
        obj = ( ( LuaUserdata )( object )v ).Value;
      }
      
      return ( T )obj;
    }

    /// <summary>
    /// Null becomes Lua nil. Otherwise the wrapper is created on first request and the same
    /// LuaValue comes back afterwards, so fields a script stores on it persist. The wrappers below
    /// follow the same pattern with their own Create method.
    /// </summary>
    public static LuaValue Card( Card card ) {
      if ( card == null ) return LuaNil.Nil;
      if ( !_wrappers.ContainsKey( card ) ) {
        _wrappers[card] = LuaCard.Create( card );
      }	  
      
      return _wrappers[card];
    }

    public static LuaValue Hand( Hand hand ) {
      if ( hand == null ) return LuaNil.Nil;
      if ( !_wrappers.ContainsKey( hand ) ) {
        _wrappers[hand] = LuaHand.Create( hand );
      }	  
      
      return _wrappers[hand];
    }

    public static LuaValue StatModifier( StatModifier modifier ) {
      if ( modifier == null ) return LuaNil.Nil;
      if ( !_wrappers.ContainsKey( modifier ) ) {
        _wrappers[modifier] = LuaStatModifier.Create( modifier );
      }	  
      
      return _wrappers[modifier];
    }

    public static LuaValue Stats( Stats stats ) {
      if ( stats == null ) return LuaNil.Nil;
      if ( !_wrappers.ContainsKey( stats ) ) {
        _wrappers[stats] = LuaStats.Create( stats );
      }	  
      
      return _wrappers[stats];
    }

    public static LuaValue Unit( CombatUnit unit ) {
      if ( unit == null ) return LuaNil.Nil;
      if ( !_wrappers.ContainsKey( unit ) ) {
        _wrappers[unit] = LuaUnit.Create( unit );
      }	  
      
      return _wrappers[unit];
    }

    public static LuaValue Character( Character character ) {
      if ( character == null ) return LuaNil.Nil;
      if ( !_wrappers.ContainsKey( character ) ) {
        _wrappers[character] = LuaCharacter.Create( character );
      }	  
      
      return _wrappers[character];
    }

    public static LuaValue Equipment( Equipment equipment ) {
      if ( equipment == null ) return LuaNil.Nil;
      if ( !_wrappers.ContainsKey( equipment ) ) {
        _wrappers[equipment] = LuaEquipment.Create( equipment );
      }	  
      
      return _wrappers[equipment];
    }

    public static LuaValue InventoryItem( InventoryItem item ) {
      if ( item == null ) return LuaNil.Nil;
      if ( !_wrappers.ContainsKey( item ) ) {
        _wrappers[item] = LuaInventoryItem.Create( item );
      }	  
      
      return _wrappers[item];
    }

    /// <summary>
    /// LuaUnitEffect builds this wrapper. Because it is cached, values a script assigns through
    /// __newindex stay visible on later lookups of the same effect.
    /// </summary>
    public static LuaValue UnitEffect( UnitEffect effect ) {
      if ( effect == null ) return LuaNil.Nil;
      if ( !_wrappers.ContainsKey( effect ) ) {
        _wrappers[effect] = LuaUnitEffect.Create( effect );
      }	  
      
      return _wrappers[effect];
    }

    public static LuaValue StatusEffect( StatusEffect effect ) {
      if ( effect == null ) return LuaNil.Nil;
      if ( !_wrappers.ContainsKey( effect ) ) {
        _wrappers[effect] = LuaStatusEffect.Create( effect );
      }	  
      
      return _wrappers[effect];
    }

    public static LuaValue Attack( Attack effect ) {
      if ( effect == null ) return LuaNil.Nil;
      if ( !_wrappers.ContainsKey( effect ) ) {
        _wrappers[effect] = LuaAttack.Create( effect );
      }	  
      
      return _wrappers[effect];
    }

    /// <summary>
    /// A new table is built on every call and never cached, so script edits reach C# only through
    /// TableToShotResult. The hit result and triggered effects are stored as integers. Status
    /// effects call LuaStatusEffect.Create directly, giving fresh userdata each time instead of
    /// cached wrappers.
    /// </summary>
    public static LuaValue ShotResult( ShotResult result ) {
      if ( result == null ) return LuaNil.Nil;
      LuaTable table = new LuaTable();
      table.SetNameValue( "equipment", Equipment( result.equipment ) );
      table.SetNameValue( "hit"              , new LuaNumber( ( int )result.hit ) );
      table.SetNameValue( "baseAttackDamage" , new LuaNumber( result.baseAttackDamage ) );
      table.SetNameValue( "attackDamage"     , new LuaNumber( result.attackDamage ) );
      table.SetNameValue( "rawDamage"        , new LuaNumber( result.rawDamage ) );
      table.SetNameValue( "damage"           , new LuaNumber( result.damage ) );
      table.SetNameValue( "shieldDamage"     , new LuaNumber( result.shieldDamage ) );
      table.SetNameValue( "healthDamage"     , new LuaNumber( result.healthDamage ) );
      table.SetNameValue( "focusGained"      , new LuaNumber( result.focusGained ) );
      LuaTable triggered = new LuaTable();
      foreach ( StatType effect in result.triggeredEffects ) {
        triggered.AddValue( new LuaNumber( ( int )effect ) );
      }
      table.SetNameValue( "effects", triggered );
      LuaTable statusEffects = new LuaTable();
      foreach ( StatusEffect effect in result.statusEffects ) {
        statusEffects.AddValue( LuaStatusEffect.Create( effect ) );
      }
      table.SetNameValue( "statusEffects", statusEffects );
      return table;
    }

    /// <summary>
    /// Every numeric field must be present as a number for the casts to succeed. Doubles narrow to
    /// float, and focusGained truncates to int. A missing or non-userdata equipment entry gives
    /// null.
    /// </summary>
    public static ShotResult TableToShotResult( LuaTable table ) {
      ShotResult result = new ShotResult();
      LuaUserdata equipment = table.GetValue( "equipment" ) as LuaUserdata;
      if ( equipment != null ) {
        result.equipment = ( Equipment )equipment.Value;
      }
      else {
        result.equipment = null;
      }
      result.hit              = ( HitResult )( int )( ( LuaNumber )( object )table.GetValue( "hit" ) ).Number;
      result.baseAttackDamage = ( float )( ( LuaNumber )( object )table.GetValue( "baseAttackDamage" ) ).Number;
      result.attackDamage     = ( float )( ( LuaNumber )( object )table.GetValue( "attackDamage" ) ).Number;
      result.rawDamage        = ( float )( ( LuaNumber )( object )table.GetValue( "rawDamage" ) ).Number;
      result.damage           = ( float )( ( LuaNumber )( object )table.GetValue( "damage" ) ).Number;
      result.shieldDamage     = ( float )( ( LuaNumber )( object )table.GetValue( "shieldDamage" ) ).Number;
      result.healthDamage     = ( float )( ( LuaNumber )( object )table.GetValue( "healthDamage" ) ).Number;
      result.focusGained      = ( int )( ( LuaNumber )( object )table.GetValue( "focusGained" ) ).Number;
      result.triggeredEffects = new HashSet<StatType>();
      LuaTable triggeredEffects = table.GetValue( "effects" ) as LuaTable;
      // A missing or empty effects list leaves an empty set.
      if ( triggeredEffects != null && triggeredEffects.ListValues != null ) {
        foreach ( LuaValue effect in triggeredEffects.ListValues ) {
          result.triggeredEffects.Add( (StatType)( int )( ( LuaNumber )( object )effect ).Number );
        }
      }
      LuaTable statusEffects = table.GetValue( "statusEffects" ) as LuaTable;
      // Without a statusEffects table the field is left as the new ShotResult has it.
      if ( statusEffects != null ) {
        result.statusEffects = new StatusEffect[statusEffects.Length];
        for ( int i = 0; i < statusEffects.Length; i++ ) {
          // Lua indices start at 1: a list of length 2 reads GetValue(1) and GetValue(2) into
          // slots 0 and 1. Each entry is rebuilt from its userdata's metatable, so the result
          // holds new StatusEffect objects.
          LuaUserdata effect = ( LuaUserdata )statusEffects.GetValue( i + 1 );
          result.statusEffects[i] = TableToStatusEffect( effect.MetaTable );
        }
      }
      return result;
    }

    /// <summary>
    /// Target and equipment use the cached wrappers, so scripts get the same userdata as elsewhere.
    /// Each shot becomes its own fresh table through ShotResult.
    /// </summary>
    public static LuaValue AttackResult( AttackResult result ) {
      if ( result == null ) return LuaNil.Nil;
      
      LuaTable table = new LuaTable();
      LuaTable shotTable = new LuaTable();
      foreach ( ShotResult shot in result.shotResults ) {
        shotTable.AddValue( ShotResult( shot ) );
      }
      
      table.SetNameValue( "target", Unit( result.target ) );
      table.SetNameValue( "equipment", Equipment( result.equipment ) );
      table.SetNameValue( "shotResults", shotTable );
      table.SetNameValue( "isReaction", LuaBoolean.From( result.isReaction ) );
      table.SetNameValue( "totalRawDamage", new LuaNumber( result.totalRawDamage ) );
      table.SetNameValue( "totalDamage", new LuaNumber( result.totalDamage ) );
      table.SetNameValue( "totalShieldDamage", new LuaNumber( result.totalShieldDamage ) );
      table.SetNameValue( "totalHealthDamage", new LuaNumber( result.totalHealthDamage ) );
      table.SetNameValue( "focusGained", new LuaNumber( result.focusGained ) );
      LuaTable triggered = new LuaTable();
      foreach ( StatType effect in result.triggeredEffects ) {
        triggered.AddValue( new LuaNumber( ( int )effect ) );
      }
      table.SetNameValue( "effects", triggered );

      return table;
    }

    public static AttackResult TableToAttackResult( LuaTable table ) {
      AttackResult result = new AttackResult();
      
      LuaValue target = table.GetValue( "target" );
      // The target must be userdata wrapping a CombatUnit, or the cast fails.
      result.target = ( CombatUnit )( ( LuaUserdata )( object )target ).Value;

      List<ShotResult> shotResults = new List<ShotResult>();
      LuaTable targets = ( LuaTable )( object )table.GetValue( "shotResults" );
      // A missing shotResults entry or an empty list leaves no array to read, unlike the optional
      // effects list below.
      foreach ( LuaValue res in targets.ListValues ) {
        shotResults.Add( TableToShotResult( ( LuaTable )( object )res ) );
      }
      result.shotResults = shotResults.ToArray();

      result.triggeredEffects = new HashSet<StatType>();
      LuaTable triggeredEffects = ( LuaTable )( object)table.GetValue( "effects" );
      if ( triggeredEffects != null && triggeredEffects.ListValues != null ) {
        foreach ( LuaValue effect in triggeredEffects.ListValues ) {
          result.triggeredEffects.Add( (StatType)( int )( ( LuaNumber )( object )effect ).Number );
        }
      }

      LuaValue equipment = table.GetValue( "equipment" );
      // Equipment is optional: when it is nil the field keeps its default.
      if ( equipment != LuaNil.Nil ) {
        result.equipment = ( Equipment )( ( LuaUserdata )( object )equipment ).Value;
      }
      result.isReaction       = table.GetValue( "isReaction" ).GetBooleanValue();
      result.totalRawDamage   = ( float )( ( LuaNumber )( object )table.GetValue( "totalRawDamage" ) ).Number;
      result.totalDamage      = ( float )( ( LuaNumber )( object )table.GetValue( "totalDamage" ) ).Number;
      result.totalShieldDamage= ( float )( ( LuaNumber )( object )table.GetValue( "totalShieldDamage" ) ).Number;
      result.totalHealthDamage= ( float )( ( LuaNumber )( object )table.GetValue( "totalHealthDamage" ) ).Number;
      result.focusGained      = ( int )( ( LuaNumber )( object )table.GetValue( "focusGained" ) ).Number;

      return result;
    }

    /// <summary>
    /// Field names must match those the Lua-side status effect uses. Every field except ItemValues
    /// must be present, and enum fields are read as integers.
    /// </summary>
    public static StatusEffect TableToStatusEffect( LuaTable table ) {
      StatusEffect effect = new StatusEffect();
      
      effect.ChancePct        = ( float )( ( LuaNumber )( object )table.GetValue( "ChancePct" ) ).Number;
      effect.ChanceStat       = ( StatType )( int )( ( LuaNumber )( object )table.GetValue( "ChanceStat" ) ).Number;
      effect.AddChanceStat    = table.GetValue( "AddChanceStat" ).GetBooleanValue();
      effect.StatType         = ( StatType )( int )( ( LuaNumber )( object )table.GetValue( "StatType" ) ).Number;
      effect.ModifierType     = ( StatModifierType )( int )( ( LuaNumber )( object )table.GetValue( "ModifierType" ) ).Number;
      effect.Value            = ( float )( ( LuaNumber )( object )table.GetValue( "Value" ) ).Number;
      effect.Turns            = ( int )( ( LuaNumber )( object )table.GetValue( "Turns" ) ).Number;
      effect.EffectPrefabName = ( ( LuaString )( object )table.GetValue( "EffectPrefabName") ).Text;
      LuaTable itemvalues     = table.GetValue( "ItemValues") as LuaTable;
      if ( itemvalues != null ) {
        float[] values = new float[itemvalues.Length];
        // This copies Lua indices 1..Length into array slots 0..Length-1.
        for ( int i = 0; i < itemvalues.Length; i++ ) {
          values[i] = ( float )( ( LuaNumber )( object )itemvalues.GetValue( i + 1 ) ).Number;
        }
        effect.ItemValues = values;
      }
      return effect;
    }

    /// <summary>
    /// The Vector2 table is looked up in the global environment on every call, so the Lua-side
    /// Vector2 must already be defined, typically by the loaded libraries. If it is missing, the
    /// metatable is null.
    /// </summary>
    public static LuaTable LuaVector2( Vector2 v ) {
      LuaTable self = new LuaTable();
      LuaTable vector2 = Lua.Environment.GetValue( "Vector2" ) as LuaTable;
      self.MetaTable = vector2;
      self.SetNameValue( "__index", vector2 );
      self.SetNameValue( "x", new LuaNumber( v.x ) );
      self.SetNameValue( "y", new LuaNumber( v.y ) );
      return self;
    }

    /// <summary>
    /// This produces the same table shape as LuaVector2, so scripts cannot tell integer vectors
    /// from float ones.
    /// </summary>
    public static LuaTable LuaVector2i( Vector2i v ) {
      LuaTable self = new LuaTable();
      LuaTable vector2 = Lua.Environment.GetValue( "Vector2" ) as LuaTable;
      self.MetaTable = vector2;
      self.SetNameValue( "__index", vector2 );
      self.SetNameValue( "x", new LuaNumber( v.x ) );
      self.SetNameValue( "y", new LuaNumber( v.y ) );
      return self;
    }

    /// <summary>
    /// A non-table argument logs an error and returns default(Vector2i). Coordinates truncate
    /// toward zero, so 3.7 becomes 3.
    /// </summary>
    public static Vector2i UnwrapVector2( LuaValue arg ) {
      LuaTable table = arg as LuaTable;
      if ( table == null ) {
        Debug.LogError( "UnwrapVector2: argument is not a LuaTable" );
        return default( Vector2i );
      }

      int x = ( int )( ( LuaNumber )( object )table.GetValue( "x" ) ).Number;
      int y = ( int )( ( LuaNumber )( object )table.GetValue( "y" ) ).Number;
      return new Vector2i( x, y );
    }
  }
}
