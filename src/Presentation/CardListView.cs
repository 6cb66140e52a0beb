/*
 * Fills a list with one card view per card in the player's deck at bind time. Each view unhovers
 * itself when shopping finishes.
 */
namespace Pawnbarian.Presentation
{
    using UnityEngine;
    using DG.Tweening;
    using Goodies;
    using Core;

    public class CardListView : MonoBehaviour
    {
        public enum ListMode
        {
            Decklist,
            Discard
        }

        public RectTransform cardsParentTransform;

        [SerializeField]
        ListMode mode;

        [SerializeField]
        GameObject listCardPrefab;
        
        public void Bind(Game game, Views views)
        {
            foreach (var card in game.Player.Deck)
            {
                var listCard = Instantiate(listCardPrefab, cardsParentTransform).GetComponent<ListCardView>();
                listCard.CardListView = this;
                listCard.Bind(views, card, mode);
                
                // One handler is added per card, and each clears that card's hover state after
                // shopping.
                game.FinishedShopping += () => 
                {
                    listCard.OnUnhovered();
                };
            }
        }
    }
}
