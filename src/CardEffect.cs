/*
 * Two kinds of modifier source: a card, described by its card's name, and an ability whose
 * description is set freely. IsEqual compares sources by the card's DatabaseID.
 */
namespace Derelicts
{
    public static class ModifierSourceExtensions
    {
        /// <summary>
        /// Any pair that is not two CardModifiers returns false, so two AbilityModifiers never
        /// count as equal.
        /// </summary>
        public static bool IsEqual(this IModifierSource s1, IModifierSource s2)
        {
            if (s1 is CardModifier && s2 is CardModifier)
            {
                return ((CardModifier)s1).card.DatabaseID == ((CardModifier)s2).card.DatabaseID;
            }
            return false;
        }
    }

    public class CardModifier : IModifierSource
    {
        public Card card;

        public CardModifier()
        {
        }

        public string Description
        {
            get
            {
                return card.Name;
            }
        }
    }

    public class AbilityModifier : IModifierSource
    {
        public AbilityModifier()
        {
        }

        public string Description
        {
            get; set;
        }
    }
}
