/*
 * Checks hero-type powers, card upgrades, chain-level difficulty and the tutorial's limits by
 * driving whole runs. Each test starts a run through Engine.Start and thins the board with
 * Engine.OnlyEnemy down to one enemy placed out of the way. It then spawns what it needs and plays
 * hand cards through CoreRun.Play, which also lets mid-turn triggers settle. Engine.WaitForTurn or
 * CoreRun.Skip carries the game through the enemy turn so that effects tied to a turn's start can
 * be checked. Squares are (x, y), and the hero starts on (2, 0).
 */
using System.Linq;
using Pawnbarian;
using Pawnbarian.Core;
using UnityEngine;
using Xunit;

public class CorePlayerTests
{
	[Fact]
	public void WardenShootsFromPlaceAndWardsOnlyTheFirstMoveOfATurn()
	{
		var game = Engine.Start("Warden", chain: 2);
		// A lone blightsack in the far corner keeps the floor from being cleared when the spawned
		// enemy dies.
		Engine.OnlyEnemy(game, "Blightsack", 0, 4);
		CoreRun.Spawn(game, "Blightsack", 3, 3);
		// The turn's first move leaves a ward behind, the second only blight (chain 2); a direct
		// attack is shot from place, leaving nothing.
		CoreRun.Play(game, "ChessKing", 2, 1);
		Assert.Equal("EnemyType/Ward", game.Board[2, 0].Unit?.Id);
		CoreRun.Play(game, "ChessKing", 2, 2);
		Assert.Null(game.Board[2, 1].Unit);
		Assert.Equal(1, game.Board[2, 1].Blights);
		Engine.WaitForTurn(game);
		CoreRun.Play(game, "ChessKing", 3, 3);
		Assert.Same(game.Player, game.Board[2, 2].Unit);
		Assert.Null(game.Board[3, 3].Unit);
		Assert.Equal(0, game.Board[2, 2].Blights);
	}

	[Fact]
	public void RangerShootsOnEveryOtherPlayOfTheFloor()
	{
		var game = Engine.Start("Ranger");
		Engine.OnlyEnemy(game, "Blightsack", 0, 4);
		CoreRun.Spawn(game, "Grunt", 2, 2);
		// The floor's first and third plays move the hero; the second is shot from place.
		CoreRun.Play(game, "ChessKing", 2, 1);
		Assert.Same(game.Player, game.Board[2, 1].Unit);
		CoreRun.Play(game, "ChessKing", 2, 2);
		Assert.Same(game.Player, game.Board[2, 1].Unit);
		Assert.Null(game.Board[2, 2].Unit);
		Engine.WaitForTurn(game);
		CoreRun.Play(game, "ChessKing", 2, 2);
		Assert.Same(game.Player, game.Board[2, 2].Unit);
	}

	[Fact]
	public void ShogunPromotesAtTurnStartAndOnTheFirstPlayAndAPromotionLastsOnePlay()
	{
		var game = Engine.Start("Shogun");
		Engine.OnlyEnemy(game, "Blightsack", 0, 4);
		// Exactly one card in the opening hand is promoted, recognised by a piece that names what
		// it demotes to.
		var promoted = Assert.Single(game.Player.Hand, card => card.piece.demotesTo != null);
		var basePiece = promoted.piece.demotesTo;
		CoreRun.Play(game, promoted, 2, 1);
		// Playing it turns the card back into its base piece, and the next assertion shows that
		// another card has taken the promotion.
		Assert.Same(basePiece, promoted.piece);
		Assert.Single(game.Player.Hand, card => card.piece.demotesTo != null);
	}

	[Fact]
	public void TheFirstKnightGivesCantripToTheKnightsInHandAndTheSecondTakesItBack()
	{
		var game = Engine.Start();
		Engine.OnlyEnemy(game, "Blightsack", 4, 4);
		// Every card becomes a knight, so both plays are knights: (1,2) is a knight jump from
		// (2,0), and (3,3) is one from (1,2).
		foreach (var card in game.Player.Hand) card.piece = Engine.Asset<Piece>("Piece/ChessKnight");
		var first = CoreRun.Play(game, game.Player.Hand[0], 1, 2);
		Assert.Equal(1, game.Player.Moves);
		Assert.False(first.HasUpgrade(Upgrade.Cantrip));
		Assert.All(game.Player.Hand, card => Assert.True(card.HasUpgrade(Upgrade.Cantrip)));
		var second = CoreRun.Play(game, game.Player.Hand[0], 3, 3);
		// Moves stays at 1, so the second knight, which carried cantrip, cost no move, and
		// afterwards the cantrip is gone from every card.
		Assert.Equal(1, game.Player.Moves);
		Assert.Equal(2, game.Player.Hand.Count);
		Assert.False(second.HasUpgrade(Upgrade.Cantrip));
		Assert.DoesNotContain(game.Player.Hand, card => card.HasUpgrade(Upgrade.Cantrip));
	}

	[Fact]
	public void ReaverGetsAChargeAndCantripsFromAHitAndACantripSpendsIt()
	{
		var game = Engine.Start("Reaver");
		Engine.OnlyEnemy(game, "Blightsack", 0, 4);
		// One blight under the hero hits him on the enemy turn, taking lives from 3 to 2, and the
		// Reaver turns that hit into one charge and cantrip on the whole hand.
		game.Player.Tile.AddBlight();
		CoreRun.Skip(game);
		Assert.Equal(2, game.Player.Lives);
		Assert.Equal(1, game.Player.Charges);
		Assert.All(game.Player.Hand, card => Assert.True(card.HasUpgrade(Upgrade.Cantrip)));
		var played = CoreRun.Play(game, "ChessKing", 2, 1);
		// The cantrip leaves Moves at 2 and spends the charge, and every card loses cantrip
		// together.
		Assert.Equal(2, game.Player.Moves);
		Assert.Equal(0, game.Player.Charges);
		Assert.False(played.HasUpgrade(Upgrade.Cantrip));
		Assert.DoesNotContain(game.Player.Hand, card => card.HasUpgrade(Upgrade.Cantrip));
	}

	[Fact]
	public void ShogunChargesComeFromKillsAndTheirCountSetsTheBurst()
	{
		var game = Engine.Start("Shogun");
		var player = game.Player;
		// Clears the board (one charge per enemy killed), puts a grunt beside the hero and one on
		// his diagonal, and spends the charges.
		string Burst(int charges)
		{
			// Tops the board up with grunts on empty squares with y above 2 until it holds as many
			// enemies as the charges wanted; when enough are already there, Take gets a count of
			// zero or less and adds none.
			foreach (var tile in game.Board.Tiles.Where(tile => tile.Unit == null && tile.Position.y > 2).Take(charges - CoreRun.Enemies(game).Count()))
				CoreRun.Spawn(game, "Grunt", tile.Position.x, tile.Position.y);
			Engine.OnlyEnemy(game, "Blightsack", 4, 4);
			Assert.Equal(charges, player.Charges);
			CoreRun.Spawn(game, "Grunt", 2, 1);
			CoreRun.Spawn(game, "Grunt", 1, 1);
			player.ConsumeCharges();
			CoreRun.Settle(game);
			var burst = $"{player.Charges} charges, {player.Shields} shields, {player.Type.Moves - player.Moves} moves spent, left: {CoreRun.Sq(CoreRun.Enemies(game, "Grunt").Select(enemy => enemy.Tile))}";
			player.SkipTurn();
			Engine.WaitForTurn(game);
			return burst;
		}
		// Kills made by the burst give no charge back.
		Assert.Equal("0 charges, 1 shields, 0 moves spent, left: ", Burst(3));
		Assert.Equal("0 charges, 1 shields, 1 moves spent, left: c2", Burst(1));
		Assert.Equal("0 charges, 2 shields, 0 moves spent, left: ", Burst(4));
	}

	[Fact]
	public void AShieldFromTheUpgradeTakesTheNextHit()
	{
		var game = Engine.Start();
		Engine.OnlyEnemy(game, "Grunt", 2, 2).TelegraphAttacks();
		var card = Engine.HandCard(game, "ChessKing");
		card.GainUpgrade(Upgrade.Shield);
		CoreRun.Play(game, card, 2, 1);
		// The upgrade's shield is on the hero once the card is played, and it then absorbs the
		// grunt's hit: lives stay at 3 and one point is counted as shielded.
		Assert.Equal(1, game.Player.Shields);
		CoreRun.Skip(game);
		Assert.Equal(3, game.Player.Lives);
		Assert.Equal(1, game.Player.TotalDamageShielded);
	}

	[Fact]
	public void FromChainTwoEveryStepLeavesBlightBehind()
	{
		// Pairs of chain level and the blight layers expected on (2,0) after the hero steps off
		// it.
		foreach (var (chain, blights) in new[] { (1, 0), (2, 1) })
		{
			var game = Engine.Start(chain: chain);
			Engine.OnlyEnemy(game, "Blightsack", 0, 4);
			CoreRun.Play(game, "ChessKing", 2, 1);
			Assert.Equal(blights, game.Board[2, 0].Blights);
		}
	}

	[Fact]
	public void FromChainSixARunStartsWithTwoLives()
	{
		// Chain 5 still starts at 3 lives; from chain 6 a run starts one below its maximum of 3.
		Assert.Equal(3, Engine.Start(chain: 5).Player.Lives);
		var game = Engine.Start(chain: 6);
		Assert.Equal((2, 3), (game.Player.Lives, game.Player.MaxLives));
	}

	[Fact]
	public void TheTutorialNeverKillsAndRefusesToSkipOnItsFirstFloor()
	{
		var game = Engine.Start(dungeon: "Tutorial");
		// On the tutorial's first floor the skip is refused, so both moves remain.
		game.Player.SkipTurn();
		Assert.Equal(2, game.Player.Moves);
		Engine.OnlyEnemy(game, "Blightsack", 0, 4);
		CoreRun.Play(game, "ChessKing", 2, 1);
		// Four layers on (2,0) before stepping back onto it: TotalDamageTaken counts all 4, but
		// lives stop at 1 instead of reaching -1, and the game keeps Fighting.
		for (var i = 0; i < 4; i++) game.Board[2, 0].AddBlight();
		CoreRun.Play(game, "ChessKing", 2, 0);
		Engine.WaitForTurn(game);
		Assert.Equal(Game.GameState.Fighting, game.State);
		Assert.Equal(1, game.Player.Lives);
		Assert.Equal(4, game.Player.TotalDamageTaken);
		CoreRun.WinFloor(game);
		CoreRun.TakeStairs(game);
		Assert.Equal(1, game.FloorIndex);
		// On the next floor (index 1) a skip goes through and empties the moves.
		game.Player.SkipTurn();
		Assert.Equal(0, game.Player.Moves);
	}
}
