/*
 * Describes an effect that carries ComicPanelEffect data and places itself on a comic panel for an
 * attack.
 */
namespace Derelicts
{
    public interface IComicPanelEffect
    {
        ComicPanelEffect EffectData { get; set; }

        //Only set UnitView as target if the effect can hit multiple units
        void PlaceEffect(Attack attack, ComicPanel panel, UnitView target = null);
    }
}
