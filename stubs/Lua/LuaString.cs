// Stand-in for Language.Lua's string value (Dialogue System interpreter façade over MoonSharp).
using MoonSharp.Interpreter;

namespace Language.Lua
{
    public class LuaString : LuaValue
    {
        public LuaString(string text)
        {
            Text = text ?? string.Empty;
        }

        public string Text { get; }

        public override object Value
        {
            get { return Text; }
        }

        public override bool Equals(object obj)
        {
            LuaString other = obj as LuaString;
            return other != null && other.Text == Text;
        }

        public override int GetHashCode()
        {
            return Text.GetHashCode();
        }

        public override string ToString()
        {
            return Text;
        }

        internal override DynValue ToDynValue()
        {
            return DynValue.NewString(Text);
        }
    }
}
