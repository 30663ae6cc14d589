/*
 * Exposes a UnitEffect to Lua scripts as userdata whose metatable holds fixed fields (unit, card,
 * source name, flags) and the method functions below. Every method expects colon-call syntax, so
 * args[0] is that userdata. LuaWrappers.CheckArguments validates the arguments before any cast,
 * and a failed check returns nil. AddListener links the event system and the effect by registering
 * a Lua function with LuaEvents and recording the resulting callback id on the effect.
 */
using Language.Lua;
using System;

namespace Derelicts {
  public static class LuaUnitEffect {

    /// <summary>
    /// The table is both __index and __newindex, so reads and assignments on the userdata go
    /// through this table. Fields a script adds therefore stay for as long as this wrapper does.
    /// Unit and Card go through LuaWrappers, so they reuse cached wrappers. Flags is exposed as the
    /// enum's integer value.
    /// </summary>
    public static LuaUserdata Create( UnitEffect effect ) {
      LuaTable table = new LuaTable();
      table.SetNameValue( "__index", table );
      table.SetNameValue( "__newindex", table );
      table.SetNameValue( "Unit", LuaWrappers.Unit( effect.unit ) );
      table.SetNameValue( "Card", LuaWrappers.Card( effect.card ) );
      table.SetNameValue( "SourceName", new LuaString( effect.CardName ) );
      table.SetNameValue( "Flags", new LuaNumber( ( int )effect.flags ) );
      table.Register( "GetTurns", GetTurns );
      table.Register( "SetTurns", SetTurns );
      table.Register( "Cancel", Cancel );
      table.Register( "AddListener", AddListener );
      table.Register( "SetIcon", SetIcon );
      table.Register( "SetDescription", SetDescription );
      return new LuaUserdata( effect, table );
    }

    private static LuaValue GetTurns( LuaValue[] args ) {
      if ( !LuaWrappers.CheckArguments( "LuaUnitEffect", "GetTurns", true, args, typeof( UnitEffect ) ) ) {
        return LuaNil.Nil;
      }
      
      UnitEffect effect = args[0].Value as UnitEffect;
      return new LuaNumber( effect.TurnsLeft );
    }

    private static LuaValue SetTurns( LuaValue[] args ) {
      if ( !LuaWrappers.CheckArguments( "LuaUnitEffect", "SetTurns", true, args, typeof( UnitEffect ), typeof( LuaNumber ) ) ) {
        return LuaNil.Nil;
      }
      
      UnitEffect effect = args[0].Value as UnitEffect;
      // The Lua number is truncated toward zero by the int cast, so 2.9 becomes 2 turns.
      int turns = ( int )( ( LuaNumber )( object )args[1] ).Number;
      effect.TurnsLeft = turns;

      return LuaNil.Nil;
    }

    private static LuaValue Cancel( LuaValue[] args ) {
      if ( !LuaWrappers.CheckArguments( "LuaUnitEffect", "Cancel", true, args, typeof( UnitEffect ) ) ) {
        return LuaNil.Nil;
      }
      
      UnitEffect effect = args[0].Value as UnitEffect;
      if ( effect != null ) effect.Cancel();
      return LuaNil.Nil;
    }

    private static LuaValue AddListener( LuaValue[] args ) {
      if ( !LuaWrappers.CheckArguments( "LuaUnitEffect", "AddListener", true, args, typeof( UnitEffect ), typeof( LuaNumber ), typeof( LuaFunction ) ) ) {
        return LuaNil.Nil;
      }

      // The callback keeps the userdata wrapper, not the unwrapped UnitEffect.
      LuaUserdata thisValue = args[0] as LuaUserdata;
      // The number is cast straight to LuaEventType, so scripts pass the enum's integer value.
      LuaEventType eventType = ( LuaEventType )( int )( ( LuaNumber )( object )args[1] ).Number;
      LuaFunction function = ( LuaFunction )( object )args[2];

      LuaEventCallback callback = new LuaEventCallback();
      callback.isEffect   = true;
      callback.callback   = function;
      callback.userdata   = thisValue;
      // The source is whatever LuaCombat.callbackOwner holds at the moment of registration.
      callback.source     = LuaCombat.callbackOwner;
      // callback.id is read only after this call, which receives the callback by reference.
      LuaEvents.AddCallback( eventType, ref callback );

      UnitEffect effect = thisValue.Value as UnitEffect;
      // The effect stores the id of each listener it registered, and the same id is returned to
      // the script.
      effect.AddCallback( callback.id );

      return new LuaNumber( callback.id );
    }

    private static LuaValue SetIcon( LuaValue[] args ) {
      if ( !LuaWrappers.CheckArguments( "LuaUnitEffect", "SetIcon", true, args, typeof( UnitEffect ), typeof( LuaNumber ) ) ) {
        return LuaNil.Nil;
      }

      UnitEffect effect = args[0].Value as UnitEffect;
      // The icon is passed as the integer value of StatusIconType and truncated like the turn
      // count.
      StatusIconType icon = ( StatusIconType )( int )( ( LuaNumber )( object )args[1] ).Number;
      effect.SetIcon( icon );
      
      return LuaNil.Nil;
    }
    
    private static LuaValue SetDescription( LuaValue[] args ) {
      if ( !LuaWrappers.CheckArguments( "LuaUnitEffect", "SetDescription", true, args, typeof( UnitEffect ), typeof( LuaString ) ) ) {
        return LuaNil.Nil;
      }

      UnitEffect effect = args[0].Value as UnitEffect;
      string description = ( ( LuaString )( object )args[1] ).ToString();
      effect.SetDescription( description );
      
      return LuaNil.Nil;
    }
  }
}
