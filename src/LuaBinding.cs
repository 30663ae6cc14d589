/*
 * Exposes two C# methods to the Lua interpreter and exercises them at startup. It registers the
 * methods and sets a global. It then runs two snippets that each get a BindTest wrapper and hand
 * it a Lua callback, and finally calls BindTest.CallCallbacks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using PixelCrushers.DialogueSystem;
using Language.Lua;

public class LuaBinding : MonoBehaviour
{

	void Start()
	{
		
		Lua.RegisterFunction( "TestLua", this, typeof( LuaBinding ).GetMethod( "TestLua" ) );
		Lua.RegisterFunction( "GetTestObject", this, typeof( LuaBinding ).GetMethod( "GetTestObject" ) );

		LuaTable env = Lua.Environment;
		env.SetNameValue( "bar", new LuaString( "envtest" ) );
		
		// Each snippet gets its own BindTest object, and the printed prefix tells the two
		// callbacks apart.
		Lua.Run( "local foo = GetTestObject(); foo.TestCallback(function(i) print(\"foo \"..i) end)" );
		Lua.Run( "local bar = GetTestObject(); bar.TestCallback(function(i) print(\"bar \"..i) end)" );
		
		BindTest.CallCallbacks();
	}

	public LuaUserdata GetTestObject()
	{
		BindTest binding = new BindTest();
		var table = binding.Initialize( "result123" );
		return new LuaUserdata( binding, table );
	}

	/// <summary>
	/// Branches on the runtime type of the Lua argument: text and numbers are logged, a table logs
	/// its "c" field, a function is called back with 666 as its argument, and anything else logs
	/// its type.
	/// </summary>
	public void TestLua(object value)
	{
		if ( value is string )
		{
			Debug.Log( "string " + value.ToString() );
		}
		else if ( value is float || value is double )
		{
			Debug.Log( "number " + Convert.ToDouble( value ) );
		}
		else if ( value is LuaTable )
		{
			var table = value as LuaTable;
			Debug.Log( table.GetValue( "c" ) );
		}
		else if ( value is LuaFunc )
		{
			( value as LuaFunc )
				.Invoke( new LuaValue[] { new LuaNumber( 666 ) } );
		}
		else
		{
			Debug.Log( value.GetType() );
		}
	}

}
