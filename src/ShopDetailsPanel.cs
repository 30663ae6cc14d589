/*
 * Shows the selected shop item: upper-cased name, details text, its cards as a hand when it has
 * any, and a buy or sell button that follows the shop's mode. Initialize must receive the
 * ShopScreen before SetItem, because SetItem reads its Mode. Show fixes the hand panel's width
 * before items are laid out. A null item clears every field and disables the hand panel.
 */
using System;
using UnityEngine;
using TMPro;

namespace Derelicts
{
  public class ShopDetailsPanel : MonoBehaviour 
  {
    public TextMeshProUGUI itemName;
    public TextMeshProUGUI itemDetails;
    public HandPanel handPanel;
    public TextMeshProUGUI buttonText;

    ShopScreen _shopScreen;

    public void Initialize(ShopScreen shop)
    {
      _shopScreen = shop;
    }

    public void Show()
    {
      // The width is measured before handPanel.Initialize and then set as fixed, so cards lay out
      // to the panel's current size.
      var fixedWidth = UIHelpers.GetRectTransformSize (handPanel.GetComponent<RectTransform> ()).x;
      handPanel.Initialize (false);
      handPanel.FixedWidth = fixedWidth;
    }

    public void SetItem(InventoryItem item)
    {
      if (item == null)
      {
        itemName.text = string.Empty;
        itemDetails.text = string.Empty;
        handPanel.ShowHand(null);
        handPanel.enabled = false;
        buttonText.text = string.Empty;
      }
      else
      {
        itemName.text = item.Name.ToUpper();
        itemDetails.text = UIHelpers.GetItemDetailsText(item);
        var cardsProperty = item.GetProperty<CardsProperty>();
        // Items with no CardsProperty, or an empty card list, disable the hand panel instead of
        // showing an empty hand.
        if (cardsProperty != null && cardsProperty.Cards.Count > 0)
        {
          var cards = item.CreateCards(null, false);
          // To account for item card modifiers that are based on character stats, make a copy of the item card and expand its
          // description values using the current character's stats.
          foreach (var card in cards)
          {
            card.Description = card.ExpandValues(card.Description, CrewUI.Instance.GetCurrentCharacter().Stats, true);
          }
          var hand = new Hand(cards);
          handPanel.enabled = true;
          handPanel.ShowHand(hand);
          handPanel.LayoutCards(false);
          handPanel.IsActive = true;
        }
        else
        {
          handPanel.ShowHand(null);
          handPanel.enabled = false;
        }
        // The label's parent holds the Button, so the label text and the button's interactable
        // state are set together.
        var buyButton = buttonText.transform.parent.GetComponent<UnityEngine.UI.Button>();
        if (_shopScreen.Mode == ShopScreen.ShopMode.Buy)
        {
          buttonText.text = string.Format("Buy: {0}cc", item.AdjustedBuyPrice);
          // Buying needs enough credits: with 90 credits and a price of 100 the button cannot be
          // clicked. Selling is always allowed.
          buyButton.interactable = GameManager.State.Credits >= item.AdjustedBuyPrice;
        }
        else
        { 
          buttonText.text = string.Format("Sell: {0}cc", item.AdjustedSellPrice);
          buyButton.interactable = true;
        }
      }
    }
  }
}
