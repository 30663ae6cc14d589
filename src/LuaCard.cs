/*
 * Wraps a Card for Lua scripts as userdata carrying a snapshot of its descriptive fields and tags,
 * plus two functions that query the card.
 */
using Language.Lua;

namespace Derelicts
{
    public static class LuaCard
    {
        public static LuaUserdata Create(Card card)
        {
            var table = new LuaTable();
            table.SetNameValue("__index", table);

            // These values are copied when Create runs, so later changes to the card do not show
            // in the table. IsEnabled, by contrast, reads card.Enabled at each call.
            table.SetNameValue("Id", new LuaString(card.DatabaseID.ToString()));
            // The type reaches Lua only as a number, so scripts compare it against numbers.
            table.SetNameValue("Type", new LuaNumber((double)card.Type));
            table.SetNameValue("Owner", LuaWrappers.Unit(card.Owner));
            table.SetNameValue("Name", new LuaString(card.Name));
            table.SetNameValue("Description", new LuaString(card.Description));
            table.SetNameValue("IsAttack", LuaBoolean.From(card.IsAttack));
            table.SetNameValue("IsMelee", LuaBoolean.From(card.IsMelee));
            table.SetNameValue("IsRanged", LuaBoolean.From(card.IsRanged));
            table.SetNameValue("IsMultiHit", LuaBoolean.From(card.IsMultiHit));
            table.SetNameValue("IsAbility", LuaBoolean.From(card.IsAbility));
            table.SetNameValue("AbilityRank", new LuaNumber(card.AbilityRank));

            // Tags is a Lua list of the card's property strings in their array order.
            var tags = new LuaTable();
            foreach (var prop in card.Properties)
            {
                tags.AddValue(new LuaString(prop));
            }
            table.SetNameValue("Tags", tags);

            table.Register("IsEnabled", IsEnabled);
            table.Register("HasTag", HasTag);

            return new LuaUserdata(card, table);
        }

        private static LuaValue IsEnabled(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments(nameof(LuaCard), nameof(IsEnabled), true, args,
                typeof(Card)))
            { return LuaNil.Nil; }

            var card = args[0].Value as Card;

            return LuaBoolean.From(card.Enabled);
        }

        private static LuaValue HasTag(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments(nameof(LuaCard), nameof(HasTag), true, args,
                typeof(Card), typeof(LuaString)))
            { return LuaNil.Nil; }

            var card = args[0].Value as Card;
            var tag = args[1].ToString();

            // Matches the whole string exactly and case counts, so a tag of "melee" does not match
            // a property "Melee".
            return LuaBoolean.From(System.Array.IndexOf(card.Properties, tag) != -1);
        }
    }
}
