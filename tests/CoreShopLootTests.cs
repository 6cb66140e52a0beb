/*
 * Tests for the shop that opens after a floor is won and for the loot laid out on each floor, all
 * driven through Engine and CoreRun. Each test starts a run, reshapes the state it needs (card
 * upgrades, enemies, blight, floor data), plays forward, and then checks items, prices, gold,
 * lives and the loot sequence. Two helpers read state back: Items collects the shop pieces on the
 * board, and LootString turns the floor loot into a string of G and C letters so a whole sequence
 * can be compared at once.
 */
using System.Collections.Generic;
using System.Linq;
using Pawnbarian;
using Pawnbarian.Core;
using UnityEngine;
using Xunit;

public class CoreShopLootTests
{
	const string Slots = "a2 a4 b3 b5 d3 d5 e2 e4";

	/// <summary>
	/// Scans every tile's unit and keeps only ShopItem instances, so the result is empty whenever
	/// no shop is on the board.
	/// </summary>
	static List<ShopItem> Items(Game game) => game.Board.Tiles.Select(tile => tile.Unit).OfType<ShopItem>().ToList();

	/// <summary>
	/// Keeps FloorLoot's order, with one letter per piece: C for a Crystal and G for anything else,
	/// so ten gold pieces and one crystal read "GGGGGGGGGGC".
	/// </summary>
	static string LootString(Game game) => new string(game.LootManager.FloorLoot.Select(piece => piece is Crystal ? 'C' : 'G').ToArray());

	// ShopManager

	[Fact]
	public void TheShopOffersEachUnfinishedCardAMissingUpgradeAtItsPriceThenALifeItem()
	{
		// Each case fixes the chain level and the two upgrades left missing, and gives the exact
		// offer text expected, sorted by upgrade; the same missing upgrades are priced differently
		// at chain 0 and chain 4.
		foreach (var (chain, first, second, offered) in new[]
		{
			(0, Upgrade.Cantrip, Upgrade.Purify, "Cantrip 10, Purify 8"),
			(4, Upgrade.Shield, Upgrade.DiagonalSplash, "Shield 7, DiagonalSplash 7"),
		})
		{
			var game = Engine.Start("Warden", chain: chain);
			var player = game.Player;
			// The two cards left in the draw pile miss one upgrade each; the others have them all.
			var missing = new Queue<Upgrade>(new[] { first, second });
			foreach (var card in player.Decklist)
			{
				// Only cards still in the draw pile take from the queue, in decklist order, and a
				// third such card would make Dequeue throw, so the case relies on exactly two.
				// Every other card gains the whole pool.
				var left = player.Deck.Contains(card) ? missing.Dequeue() : (Upgrade?)null;
				foreach (var upgrade in player.Type.UpgradePool.Where(upgrade => upgrade != left)) card.GainUpgrade(upgrade);
			}
			CoreRun.WinFloor(game);
			var items = Items(game);
			// Every item, upgrades and the life alike, must stand on one of the eight squares
			// listed in Slots.
			Assert.All(items, item => Assert.Contains(CoreRun.Sq(new[] { item.Tile }), Slots.Split(' ')));
			var offers = items.OfType<UpgradeItem>().OrderBy(item => item.Upgrade).Select(item => $"{item.Upgrade} {item.Cost}");
			Assert.Equal(offered, string.Join(", ", offers));
			Assert.Equal(5, items.OfType<LifeItem>().Single().Cost);
		}
	}

	[Fact]
	public void BuyingAnItemPaysItsPriceAndDeliversItAndLivesCostTwoMoreEachTime()
	{
		var game = Engine.Start();
		var player = game.Player;
		CoreRun.WinFloor(game);
		var offered = Items(game);
		var upgrade = Items(game).OfType<UpgradeItem>().OrderBy(item => item.Cost).First();
		var (gold, square) = (player.Gold, upgrade.Tile.Position);
		CoreRun.WalkTo(game, square);
		Assert.True(upgrade.Card.HasUpgrade(upgrade.Upgrade));
		Assert.Equal(gold - upgrade.Cost, player.Gold);
		Assert.Same(player, game.Board[square].Unit);
		Assert.DoesNotContain(upgrade, Items(game));
		var life = Items(game).OfType<LifeItem>().Single();
		gold = player.Gold;
		CoreRun.WalkTo(game, life.Tile.Position);
		// The player starts with 3 lives, so one life bought at 5 gold leaves 4 lives and a
		// maximum of 4.
		Assert.Equal((gold - 5, 4, 4), (player.Gold, player.Lives, player.MaxLives));
		Assert.Empty(Items(game).OfType<LifeItem>());
		CoreRun.TakeStairs(game);
		// Bought and cleared items no longer follow the gold.
		var changes = 0;
		// Handlers are attached only after the stairs are taken, so any count here would come from
		// items that have already been bought or cleared.
		offered.ForEach(item => { item.BecameAffordable += () => changes++; item.BecameUnaffordable += () => changes++; });
		gold = player.Gold;
		// Gold goes to zero, then to 100 above the start, then back to the start, which crosses
		// every price in both directions.
		player.LoseGold(gold);
		player.GainGold(gold + 100);
		player.LoseGold(100);
		Assert.Equal(0, changes);
		CoreRun.WinFloor(game);
		// The first life cost 5, so the next shop asks 7.
		Assert.Equal(7, Items(game).OfType<LifeItem>().Single().Cost);
	}

	// LootManager

	[Fact]
	public void TheTutorialFloorHoldsTenGoldAndOneCrystal()
	{
		var game = Engine.Start(dungeon: "Tutorial");
		Assert.Equal(10, game.LootManager.Gold);
		Assert.Equal("GGGGGGGGGGC", LootString(game));
	}

	[Fact]
	public void FloorGoldFollowsTheFormulaButNeverDropsBelowThree()
	{
		// Each case gives the first floor's extraMana and the gold that results: 6 gives 13, while
		// -40 would fall below three and is held at 3.
		foreach (var (extraMana, gold) in new[] { (6f, 13), (-40f, 3) })
		{
			var game = Engine.Begin();
			game.Dungeon.GetFloor(0).extraMana = extraMana;
			game.StartGame(false);
			Engine.WaitForTurn(game);
			Assert.Equal(gold, game.LootManager.Gold);
			// The count is one more than the gold because the loot also ends with a crystal, as in
			// the tutorial layout.
			Assert.Equal(gold + 1, game.LootManager.FloorLoot.Count);
		}
	}

	[Fact]
	public void RangerGetsACrystalInEveryThirdGoldSlot()
	{
		var game = Engine.Start("Ranger");
		Assert.Equal(10, game.LootManager.Gold);
		// Ten gold with crystals at positions 2, 5 and 8 and again at the end gives eleven pieces,
		// only seven of them G.
		Assert.Equal("GCGGCGGCGGC", LootString(game));
	}

	[Fact]
	public void EachRoundLosesTheLastLootPieceAndAWinGathersTheRest()
	{
		var game = Engine.Start();
		var player = game.Player;
		// A lone Blightsack replaces the floor's enemies, and blight under the player costs a life
		// when the round ends.
		Engine.OnlyEnemy(game, "Blightsack", 0, 4);
		player.Tile.AddBlight();
		CoreRun.Skip(game);
		// After one round the sequence drops from eleven pieces to ten and still ends with the
		// crystal.
		Assert.Equal("GGGGGGGGGC", LootString(game));
		Assert.Equal(2, player.Lives);
		var gold = player.Gold;
		CoreRun.WinFloor(game);
		Assert.Empty(game.LootManager.FloorLoot);
		// The win collects the nine remaining gold pieces and brings lives back from 2 to 3.
		Assert.Equal(gold + 9, player.Gold);
		Assert.Equal(3, player.Lives);
	}

	[Fact]
	public void LaterFloorsAddTheirIndexAndTheLastFloorGivesNoGold()
	{
		var game = Engine.Start();
		CoreRun.WinFloor(game);
		CoreRun.TakeStairs(game);
		Assert.Equal(1, game.FloorIndex);
		// Floor 1 is reached through the shop's stairs and still holds 10 gold.
		Assert.Equal(10, game.LootManager.Gold);
		CoreRun.WinFloor(game);
		CoreRun.TakeStairs(game);
		Assert.Equal(2, game.FloorIndex);
		Assert.Empty(game.LootManager.FloorLoot);
		var gold = game.Player.Gold;
		// The floor has no loot, so even an enemy flagged DropsGold leaves the player's gold
		// unchanged when it dies.
		var floorEnemy = CoreRun.Enemies(game).First(enemy => enemy.DropsGold);
		floorEnemy.GetDamaged(Vector2Int.zero);
		game.EnemyManager.ProcessDeaths();
		Assert.Equal(gold, game.Player.Gold);
	}
}
