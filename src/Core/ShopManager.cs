/*
 * Spawns and tracks the shop's items. SpawnItems shuffles eight fixed positions and offers
 * gold-priced upgrades for up to five random eligible deck cards, then places one life item on the
 * next position. Items come from pools, are announced through spawn events before placement, and
 * stay listed until ClearItems removes them. Life cost starts at 5 and grows by 2 per
 * IncreaseLifeCost call.
 */
using Goodies;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pawnbarian.Core
{
    public class ShopManager
    {
        private Game game;
        public int lifeCost;

        private int baseLifeCost = 5;

        private Pool<LifeItem> lifePool;
        private Pool<UpgradeItem> upgradePool;

        /// <summary>
        /// There are eight positions, and at most five upgrades plus one life item are placed, so
        /// index picks always stays in range.
        /// </summary>
        private readonly Vector2Int[] itemPositions = { new Vector2Int(1, 4), new Vector2Int(0, 3), new Vector2Int(1, 2), new Vector2Int(0, 1), new Vector2Int(3, 4), new Vector2Int(4, 3), new Vector2Int(3, 2), new Vector2Int(4, 1) };
        private int lifeCostIncrease = 2;

        private List<ShopItem> items = new List<ShopItem>();

        private Dictionary<Upgrade, (int min, int max)> upgradeCosts = new Dictionary<Upgrade, (int min, int max)>()
        {
            {Upgrade.Cantrip, (10, 10) }, { Upgrade.DiagonalSplash, (6, 6) }, { Upgrade.OrthogonalSplash, (6, 6) }, { Upgrade.Shield, (6, 6) }, { Upgrade.Purify, (8, 8) }
        };

        public event Action<LifeItem> SpawnedLifeItem;
        public event Action<LifeItem> RemovedLifeItem;
        public event Action<UpgradeItem> SpawnedUpgradeItem;
        public event Action<UpgradeItem> RemovedUpgradeItem;

        public ShopManager(Game game)
        {
            this.game = game;

            upgradePool = new Pool<UpgradeItem>(CreateUpgradeItem);
            lifePool = new Pool<LifeItem>(CreateLifeItem);
            lifeCost = baseLifeCost;
        }

        private UpgradeItem CreateUpgradeItem()
        {
            return new UpgradeItem(game);
        }

        private LifeItem CreateLifeItem()
        {
            return new LifeItem(game);
        }

        public IEnumerator SpawnItems()
        {
            itemPositions.Shuffle(game.GameplayRandom);

            // A card qualifies while its upgrade count is below the pool size. The pick below then
            // chooses among pool upgrades the card does not yet have.
            List<Card> eligibleCards = game.Player.Deck.Where(card => card.UpgradeCount < game.Player.Type.UpgradePool.Count).ToList();
            eligibleCards.Shuffle(game.GameplayRandom);

            int picks = 5;
            // Fewer eligible cards mean fewer upgrades. For example, 3 eligible cards give picks
            // 3, upgrades at positions 0 to 2 and the life item at position 3.
            picks = Mathf.Min(picks, eligibleCards.Count);
            for (int i = 0; i < picks; ++i)
            {
                Card card = eligibleCards[i];
                Tile tile = game.Board[itemPositions[i]];

                List<Upgrade> availableUpgrades = game.Player.Type.UpgradePool.Where(u => !card.HasUpgrade(u)).ToList();
                Upgrade upgrade = availableUpgrades.RandomElement(game.GameplayRandom);

                // Short waits in this coroutine make the items appear one at a time.
                yield return CachedWaits.WaitForSeconds(0.1f);
                SpawnUpgrade(card, upgrade, tile);
            }
            yield return CachedWaits.WaitForSeconds(0.1f);
            Tile lifeTile = game.Board[itemPositions[picks]];
            SpawnLife(lifeTile);
        }

        private void SpawnLife(Tile tile)
        {
            LifeItem item = lifePool.Pop();
            item.Initialize(lifeCost, CostUnit.Gold);
            SpawnedLifeItem?.Invoke(item);
            // The check runs after the spawn event, so handlers attached there can see the first
            // affordability change.
            item.EvaluateAffordability();
            item.Place(tile);
            items.Add(item);
        }

        private void SpawnUpgrade(Card card, Upgrade upgrade, Tile tile)
        {
            UpgradeItem item = upgradePool.Pop();
            var (min, max) = upgradeCosts[upgrade];
            int rolledCost = game.GameplayRandom.RangeInclusive(min, max);
            // From chain level 4 each rolled price goes up by 1, so Shield at 6 becomes 7.
            if (game.ChainLevel >= 4)
                ++rolledCost;
            
            item.Initialize(rolledCost, CostUnit.Gold, card, upgrade);
            SpawnedUpgradeItem?.Invoke(item);
            item.EvaluateAffordability();
            item.Place(tile);
            items.Add(item);
        }

        public void RemoveLife(LifeItem item)
        {
            items.Remove(item);
            RemovedLifeItem?.Invoke(item);
        }

        public void RemoveUpgrade(UpgradeItem item)
        {
            items.Remove(item);
            RemovedUpgradeItem?.Invoke(item);
        }

        public void IncreaseLifeCost()
        {
            lifeCost += lifeCostIncrease;
        }

        public void ClearItems()
        {
            // The loop walks backwards because RemoveLife and RemoveUpgrade delete from items
            // during it.
            for (int i = items.Count - 1; i >= 0; --i)
            {
                var item = items[i];
                // Remove detaches the item from its tile and gold events. The manager call then
                // drops it from the list and raises the typed removal event.
                item.Remove();

                if (item is LifeItem lifeItem)
                {
                    RemoveLife(lifeItem);
                }
                else if (item is UpgradeItem upgradeItem)
                {
                    RemoveUpgrade(upgradeItem);
                }
            }
        }
    }
}
