/*
 * Lets a card panel's container decide clamping and zooming, and be told of zoom changes.
 */
using UnityEngine;

namespace Derelicts
{
    public interface ICardPanelContainer
    {
        bool KeepCardPanelInside();
        bool CardPanelShouldZoom(CardPanel panel, Vector2 mousePosition);
        void CardPanelChangedZoom(CardPanel panel, bool zoomed);
    }
}
