/*
 * Holds the shared drivers for the core tests and the tests of board rules, enemy attack patterns,
 * movement rules, traits and death processing. CoreRun wraps Engine: it spawns enemies by type
 * name and plays a card only after asserting that the square is one the card's piece offers. It
 * waits until mid-turn triggers end, and it can win a floor and walk the hero to the stairs.
 * Positions are (x, y), with x the file and y the rank, so (2, 0) is c1; Sq and Tiles convert
 * between the two forms so that expectations read as square lists. Each CoreRulesTests test starts
 * its own run and builds its own scene.
 */
using System.Collections.Generic;
using System.Linq;
using Pawnbarian;
using Pawnbarian.Core;
using UnityEngine;
using Xunit;

/// <summary>
/// What the core tests do on top of Engine: the select screens' start without waiting, the
/// tutorial's button, plays checked against the squares the hand view offers, and floors won.
/// </summary>
static class CoreRun
{
	/// <summary>
	/// Ends the hero's turn and returns once Engine reports that it is his turn again, so enemy
	/// attacks, moves and turn-start effects have run.
	/// </summary>
	public static void Skip(Game game)
	{
		game.Player.SkipTurn();
		Engine.WaitForTurn(game);
	}

	/// <summary>
	/// Enemy ids carry the same "EnemyType/" prefix as the asset path, and Enemies relies on that
	/// when it filters by type.
	/// </summary>
	public static Enemy Spawn(Game game, string type, int x, int y) =>
		game.EnemyManager.SpawnEnemy(Engine.Asset<EnemyType>("EnemyType/" + type), game.Board[x, y]);

	public static Card Play(Game game, string piece, int x, int y) => Play(game, Engine.HandCard(game, piece), x, y);

	/// <summary>
	/// Plays the card on a square its piece offers, as the hand view does, and lets the
	/// mid-turn triggers resolve.
	/// </summary>
	public static Card Play(Game game, Card card, int x, int y)
	{
		// Fails the test when the square is not offered from the hero's current square, so a test
		// cannot make a move that the hand view would refuse.
		Assert.Contains(new Vector2Int(x, y), card.piece.PossibleMoves(game.Board, game.Player.Tile.Position));
		// Settle follows because triggers such as cantrips and kills may still be resolving when
		// PlayCard returns; a test that calls PlayCard directly, as the Nimble test does, sees the
		// state before they resolve.
		game.Player.PlayCard(card, game.Board[x, y]);
		Settle(game);
		return card;
	}

	/// <summary>
	/// The result of RunUntil is asserted, so a false result fails the test.
	/// </summary>
	public static void Settle(Game game) => Assert.True(Engine.RunUntil(() => !game.IsProcessingMidTurnTriggers));

	/// <summary>
	/// Leaves one blightsack beside the hero and kills it with a king, then waits for the shop
	/// (or victory floor) to take input.
	/// </summary>
	public static void WinFloor(Game game)
	{
		// -Vector2Int.down is (0, 1), so below rank 5 the blightsack goes one rank up and on rank
		// 5 one rank down, which keeps it on the 5-rank board; from c1 it lands on c2.
		var at = game.Player.Tile.Position + (game.Player.Tile.Position.y < 4 ? -Vector2Int.down : Vector2Int.down);
		Engine.OnlyEnemy(game, "Blightsack", at.x, at.y);
		Play(game, "ChessKing", at.x, at.y);
		Assert.True(Engine.RunUntil(() =>
		{
			// Reset on every poll rather than once, so a lock set again while the game advances is
			// also cleared.
			game.IsTutorialLocked = false;
			return game.State == Game.GameState.Shopping && game.Player.IsAcceptingInput;
		}));
		Engine.Run(1f);
	}

	/// <summary>
	/// Walks the shop hand's king square by square over empty squares (never the stairs unless
	/// asked) and steps onto the target, as a player buying an item or leaving does.
	/// </summary>
	public static void WalkTo(Game game, Vector2Int target)
	{
		var king = game.Player.Hand.First(card => card.piece.name == "ChessKing");
		var start = game.Player.Tile.Position;
		// Maps each reached square to the square it was reached from; the start maps to itself,
		// which also marks it as visited.
		var from = new Dictionary<Vector2Int, Vector2Int> { [start] = start };
		var queue = new Queue<Vector2Int>(new[] { start });
		while (queue.Count > 0)
		{
			var at = queue.Dequeue();
			foreach (var next in king.piece.PossibleMoves(game.Board, at).Where(next => !from.ContainsKey(next)))
			{
				var tile = game.Board[next];
				// Only empty squares other than the stairs are entered and expanded further; the
				// target is accepted even when it is occupied or is the stairs, so an item or the
				// exit can be the last step.
				if (next == target || tile.Unit == null && tile != game.Board.FloorExitTile)
				{
					from[next] = at;
					queue.Enqueue(next);
				}
			}
		}
		var path = new List<Vector2Int>();
		// Follows the links back from the target and inserts each at the front, giving the steps
		// in walking order; an unreachable target has no entry, so the lookup throws and the test
		// fails.
		for (var at = target; at != start; at = from[at]) path.Insert(0, at);
		// Play checks each step from where the previous step left the hero, while the search used
		// the board as it was when it ran.
		foreach (var step in path) Play(game, king, step.x, step.y);
	}

	public static void TakeStairs(Game game)
	{
		WalkTo(game, game.Board.FloorExitTile.Position);
		Engine.WaitForTurn(game);
	}

	/// <summary>
	/// Squares in chess notation, sorted by file then rank: "a1 a2 b1".
	/// </summary>
	public static string Sq(IEnumerable<Vector2Int> squares) =>
		string.Join(" ", squares.OrderBy(p => p.x).ThenBy(p => p.y).Select(p => $"{(char)('a' + p.x)}{p.y + 1}"));

	public static string Sq(IEnumerable<Tile> tiles) => Sq(tiles.Select(tile => tile.Position));

	/// <summary>
	/// Reads space-separated squares such as "b2 e2" into tiles (1,1) and (4,1); only a one-letter
	/// file and a one-digit rank are read from each.
	/// </summary>
	public static List<Tile> Tiles(Game game, string squares) =>
		squares.Split(' ').Select(s => game.Board[s[0] - 'a', s[1] - '1']).ToList();

	/// <summary>
	/// A null type gives every enemy on the board, in the board's tile order.
	/// </summary>
	public static IEnumerable<Enemy> Enemies(Game game, string type = null) =>
		game.Board.Tiles.Select(tile => tile.Unit).OfType<Enemy>().Where(enemy => type == null || enemy.Id == "EnemyType/" + type);
}

public class CoreRulesTests
{
	/// <summary>
	/// c1, the square the hero stands on at the start of a run; the move tests measure from it.
	/// </summary>
	static readonly Vector2Int Hero = new Vector2Int(2, 0);

	// Piece.PossibleMoves

	[Fact]
	public void RaysStopAtTheFirstOccupantPassWardsAndSkipInvulnerableOnes()
	{
		var game = Engine.Start();
		Engine.OnlyEnemy(game, "Grunt", 2, 2);
		game.EnemyManager.SpawnWard(game.Board[1, 0]);
		var brute = CoreRun.Spawn(game, "Brute", 3, 0);
		Assert.False(brute.IsVulnerable);
		var rook = Engine.Asset<Piece>("Piece/ChessRook");
		// Up: c2, the grunt on c3, nothing past it. Left: the ward and past it. Right: the
		// immune brute gives no square and stops the ray.
		Assert.Equal("a1 b1 c2 c3", CoreRun.Sq(rook.PossibleMoves(game.Board, Hero)));
		// Rays that only move stop at the brute; one that only attacks passes c2 to take c3.
		var lance = new Piece { moves = new List<PieceMove>
		{
			new PieceMove { direction = new Vector2Int(-1, 0), isMove = true, isRepeatable = true },
			new PieceMove { direction = new Vector2Int(1, 0), isMove = true, isRepeatable = true },
			new PieceMove { direction = new Vector2Int(0, 1), isAttack = true, isRepeatable = true },
		} };
		Assert.Equal("a1 b1 c3", CoreRun.Sq(lance.PossibleMoves(game.Board, Hero)));
	}

	[Fact]
	public void PawnStepsOnlyOntoEmptySquaresOrWardsAndCapturesOnlyDiagonally()
	{
		var game = Engine.Start();
		Engine.OnlyEnemy(game, "Grunt", 3, 1);
		var pawn = Engine.Asset<Piece>("Piece/ChessPawn");
		// From c1 the pawn steps to the empty c2 and captures the grunt on d2 diagonally, while
		// the empty diagonal b2 is not offered.
		Assert.Equal("c2 d2", CoreRun.Sq(pawn.PossibleMoves(game.Board, Hero)));
		CoreRun.Spawn(game, "Grunt", 2, 1);
		// With a grunt on c2 the forward step is gone.
		Assert.Equal("d2", CoreRun.Sq(pawn.PossibleMoves(game.Board, Hero)));
		game.EnemyManager.SpawnWard(game.Board[1, 1]);
		// From b1 the ward on b2 is stepped onto like an empty square and c2's grunt is a diagonal
		// capture, while the empty diagonal a2 is not offered.
		Assert.Equal("b2 c2", CoreRun.Sq(pawn.PossibleMoves(game.Board, new Vector2Int(1, 0))));
	}

	// Tile and Board

	[Fact]
	public void TileDamageCountsEachAttackMarkAndEachBlight()
	{
		var game = Engine.Start();
		var left = Engine.OnlyEnemy(game, "Grunt", 1, 2);
		var right = CoreRun.Spawn(game, "Grunt", 3, 2);
		var tile = game.Board[2, 2];
		left.TelegraphAttacks();
		right.TelegraphAttacks();
		left.TelegraphAttacks();
		tile.AddBlight();
		// A second TelegraphAttacks by left still counts once: 1 from left, 1 from right and 1
		// blight make 3, and clearing left leaves 2.
		Assert.Equal(3, tile.Damage);
		left.ClearAttacks();
		Assert.Equal(2, tile.Damage);
		Assert.False(tile.AttackSources.ContainsKey(left));
		tile.RemoveBlight();
		// A second RemoveBlight on a tile with no layers leaves the count at 0, and only right's
		// mark remains.
		tile.RemoveBlight();
		Assert.Equal(0, tile.Blights);
		Assert.Equal(1, tile.Damage);
	}

	[Fact]
	public void BlightHitsTheHeroOncePerLayerButNotOnTheFirstRound()
	{
		var game = Engine.Begin();
		game.StartGame(false);
		game.Board.FloorEntranceTile.AddBlight();
		game.Board.FloorEntranceTile.AddBlight();
		// Two layers on the entrance do nothing in the opening round, so lives are still 3 when
		// the hero's first turn comes.
		Engine.WaitForTurn(game);
		Assert.Equal(3, game.Player.Lives);
		Engine.OnlyEnemy(game, "Blightsack", 0, 4);
		CoreRun.Skip(game);
		// On the next turn they hit once per layer, taking lives from 3 to 1.
		Assert.Equal(1, game.Player.Lives);
		Assert.Equal(2, game.Player.TotalDamageTaken);
	}

	// Target patterns as enemies telegraph them

	[Fact]
	public void EnemiesMarkTheirPatternAndDropSquaresOffTheBoard()
	{
		var game = Engine.Start();
		var archer = Engine.OnlyEnemy(game, "Archer", 0, 0);
		archer.TelegraphAttacks();
		// From a1 the archer marks its whole file and rank except its own square, 8 squares.
		Assert.Equal("a2 a3 a4 a5 b1 c1 d1 e1", CoreRun.Sq(archer.AttackTargets));
		var warlock = CoreRun.Spawn(game, "Warlock", 2, 2);
		warlock.TelegraphAttacks();
		// From c3 the warlock marks the 16 border squares; a2 is marked by both enemies, so its
		// damage is 2, while b2 is marked by neither.
		Assert.Equal("a1 a2 a3 a4 a5 b1 b5 c1 c5 d1 d5 e1 e2 e3 e4 e5", CoreRun.Sq(warlock.AttackTargets));
		Assert.Equal(2, game.Board[0, 1].Damage);
		Assert.Equal(0, game.Board[1, 1].Damage);
	}

	[Fact]
	public void FromChainTenABossMarksEveryTargetTwice()
	{
		var game = Engine.Start(chain: 10);
		var boss = Engine.OnlyEnemy(game, "Overlord", 2, 2);
		var grunt = CoreRun.Spawn(game, "Grunt", 0, 4);
		boss.TelegraphAttacks();
		grunt.TelegraphAttacks();
		Assert.Equal(32, boss.AttackTargets.Count);
		// AttackSources counts marks per enemy, 2 for the boss on e5; c4's damage of 2 comes from
		// the boss alone, and b5 carries only 1, so the boss does not mark it.
		Assert.Equal(2, game.Board[4, 4].AttackSources[boss]);
		Assert.Equal(2, game.Board[2, 3].Damage);
		Assert.Equal(1, game.Board[1, 4].Damage);
		boss.ClearAttacks();
		// ClearAttacks removes both of the boss's marks and its entry in every tile's sources.
		Assert.Equal(0, game.Board[2, 3].Damage);
		Assert.DoesNotContain(game.Board.Tiles, tile => tile.AttackSources.ContainsKey(boss));
	}

	// Movement rules

	[Fact]
	public void AvoidWallsKeepsInnerSquaresUnlessOnlyEdgesAreLeft()
	{
		var game = Engine.Start();
		var skirmisher = Engine.OnlyEnemy(game, "Skirmisher", 1, 1);
		var rule = skirmisher.Type.MovementRules.OfType<AvoidWalls>().Single();
		// a1 and e2 lie on the edge and are dropped while the inner b2 and c3 remain; when only
		// edges are offered both are kept, and an empty list stays empty.
		Assert.Equal("b2 c3", CoreRun.Sq(rule.ChooseMoves(game, skirmisher, CoreRun.Tiles(game, "a1 b2 c3 e2"))));
		Assert.Equal("a1 e2", CoreRun.Sq(rule.ChooseMoves(game, skirmisher, CoreRun.Tiles(game, "a1 e2"))));
		Assert.Empty(rule.ChooseMoves(game, skirmisher, new List<Tile>()));
	}

	[Fact]
	public void KeepPlayerAtDistanceKeepsTheSquaresClosestToTwoAwayFromTheHero()
	{
		var game = Engine.Start();
		var archer = Engine.OnlyEnemy(game, "Archer", 4, 4);
		var rule = archer.Type.MovementRules.OfType<KeepPlayerAtDistance>().Single();
		// With the hero on c1, c3 is kept alone; without c3, b3 and d3 come nearest to two away
		// and are kept together.
		Assert.Equal("c3", CoreRun.Sq(rule.ChooseMoves(game, archer, CoreRun.Tiles(game, "c2 c3 d3 e3"))));
		Assert.Equal("b3 d3", CoreRun.Sq(rule.ChooseMoves(game, archer, CoreRun.Tiles(game, "c2 b3 d3 e3"))));
	}

	// Traits

	[Fact]
	public void BrawlerIsImmuneOnlyWhileTheHeroStandsOrthogonallyBeside()
	{
		var game = Engine.Start();
		var brute = Engine.OnlyEnemy(game, "Brute", 3, 1);
		var brawler = brute.AllTraits.OfType<Brawler>().Single();
		// The brute on d2 is vulnerable while the hero is on c1, which is diagonal to it.
		Assert.False(brute.IsTraitActive(brawler));
		Assert.True(brute.IsVulnerable);
		// Moving to c2 puts the hero orthogonally beside it, and the trait makes the brute immune,
		// so the king no longer offers d2.
		CoreRun.Play(game, "ChessKing", 2, 1);
		Assert.True(brute.IsTraitActive(brawler));
		Assert.False(brute.IsVulnerable);
		var king = Engine.Asset<Piece>("Piece/ChessKing");
		Assert.DoesNotContain(new Vector2Int(3, 1), king.PossibleMoves(game.Board, game.Player.Tile.Position));
	}

	[Fact]
	public void NimbleDodgesAlongTheHitButDiesAgainstAWall()
	{
		var game = Engine.Start();
		Engine.OnlyEnemy(game, "Blightsack", 0, 4);
		var wisp = CoreRun.Spawn(game, "Wisp", 2, 2);
		// Called directly so that the state before Settle can be read: the wisp has moved from c3
		// to c4, one square on along the rook's line from c1, the hero stands on c3, and the
		// cantrip flag is already set.
		game.Player.PlayCard(Engine.HandCard(game, "ChessRook"), game.Board[2, 2]);
		Assert.Same(wisp, game.Board[2, 3].Unit);
		Assert.Same(game.Player, game.Board[2, 2].Unit);
		Assert.True(game.Player.TriggeredCantripThisTurn);
		CoreRun.Settle(game);
		Engine.OnlyEnemy(game, "Blightsack", 0, 4);
		CoreRun.Spawn(game, "Wisp", 2, 4);
		// On c5 the wisp has no square beyond it on the top rank, so it dies and the hero takes
		// c5.
		CoreRun.Play(game, "ChessRook", 2, 4);
		Assert.Empty(CoreRun.Enemies(game, "Wisp"));
		Assert.Same(game.Player, game.Board[2, 4].Unit);
	}

	[Fact]
	public void OneGraspPullsTheHeroAndTwoGraspsHitHim()
	{
		var game = Engine.Start();
		Engine.OnlyEnemy(game, "Blightsack", 0, 4);
		CoreRun.Spawn(game, "Tentacle", 2, 2);
		CoreRun.Play(game, "ChessRook", 2, 2);
		// The rook's hit on the tentacle on c3 leaves the hero on c4 with all 3 lives.
		Assert.Same(game.Player, game.Board[2, 3].Unit);
		Assert.Equal(3, game.Player.Lives);
		CoreRun.Spawn(game, "Tentacle", 2, 1);
		CoreRun.Spawn(game, "Tentacle", 3, 1);
		var card = Engine.HandCard(game, "ChessRook");
		card.GainUpgrade(Upgrade.OrthogonalSplash);
		// The splash from c2 kills both tentacles, on c2 and d2, and the two grasps cost 2 lives,
		// from 3 to 1.
		CoreRun.Play(game, card, 2, 1);
		Assert.Empty(CoreRun.Enemies(game, "Tentacle"));
		Assert.Same(game.Player, game.Board[2, 1].Unit);
		Assert.Equal(1, game.Player.Lives);
	}

	[Fact]
	public void KilledBloaterLeavesBlightsacksOnItsFreeDiagonals()
	{
		var game = Engine.Start();
		Engine.OnlyEnemy(game, "Bloater", 2, 2);
		CoreRun.Spawn(game, "Grunt", 3, 3);
		CoreRun.Play(game, "ChessRook", 2, 2);
		Assert.Empty(CoreRun.Enemies(game, "Bloater"));
		// The bloater on c3 has the diagonals b2, b4, d2 and d4; the grunt holds d4, so three
		// blightsacks appear.
		Assert.Equal("b2 b4 d2", CoreRun.Sq(CoreRun.Enemies(game, "Blightsack").Select(enemy => enemy.Tile)));
	}

	[Fact]
	public void ACallerKilledInTheSameBlowAsAnotherEnemyCallsNothing()
	{
		// The bloater leaves only its on-killed blightsacks, the overlord nothing.
		foreach (var (caller, left) in new[] { ("Bloater", "b3 d3"), ("Overlord", "") })
		{
			var game = Engine.Start();
			// Rocks on b5 and d5 fill two of c4's diagonals, so a bloater there can only leave
			// blightsacks on b3 and d3.
			Engine.OnlyEnemy(game, "Rock", 1, 4);
			CoreRun.Spawn(game, "Rock", 3, 4);
			// A new turn, as a death earlier in the turn keeps the overlord from calling anyway.
			CoreRun.Skip(game);
			CoreRun.Spawn(game, caller, 2, 3);
			CoreRun.Spawn(game, "Grunt", 2, 2);
			var card = Engine.HandCard(game, "ChessRook");
			card.GainUpgrade(Upgrade.OrthogonalSplash);
			// The rook attacks the grunt on c3 and the orthogonal splash reaches the caller on c4,
			// so both die in one blow.
			CoreRun.Play(game, card, 2, 2);
			Assert.Equal(left, CoreRun.Sq(CoreRun.Enemies(game).Where(enemy => enemy.Id != "EnemyType/Rock").Select(enemy => enemy.Tile)));
		}
	}

	[Fact]
	public void OverlordCallsATentacleOnlyForTheFirstDeathOfATurn()
	{
		var game = Engine.Start();
		var overlord = Engine.OnlyEnemy(game, "Overlord", 4, 4);
		CoreRun.Spawn(game, "Blightsack", 2, 1);
		CoreRun.Spawn(game, "Blightsack", 1, 0);
		CoreRun.Skip(game);
		CoreRun.Play(game, "ChessKing", 2, 1);
		var tentacle = Assert.Single(CoreRun.Enemies(game, "Tentacle"));
		var offset = tentacle.Tile.Position - overlord.Tile.Position;
		// The tentacle appears at most one square from the overlord in each direction.
		Assert.True(Mathf.Abs(offset.x) <= 1 && Mathf.Abs(offset.y) <= 1);
		CoreRun.Play(game, "ChessKing", 1, 0);
		// The second kill of the same turn brings no other tentacle.
		Assert.Single(CoreRun.Enemies(game, "Tentacle"));
	}

	[Fact]
	public void SlugBlightsTheSquareItLeaves()
	{
		var game = Engine.Start();
		var slug = Engine.OnlyEnemy(game, "Slug", 2, 2);
		CoreRun.Skip(game);
		Assert.NotEqual(new Vector2Int(2, 2), slug.Tile.Position);
		Assert.Equal(1, game.Board[2, 2].Blights);
		Assert.Equal(0, slug.Tile.Blights);
	}

	[Fact]
	public void ACantripMakesTheWarlockAttackAtOnceAndStayImmuneForTheTurn()
	{
		var game = Engine.Start();
		var warlock = Engine.OnlyEnemy(game, "Warlock", 2, 2);
		warlock.TelegraphAttacks();
		var card = Engine.HandCard(game, "ChessKing");
		card.GainUpgrade(Upgrade.Cantrip);
		CoreRun.Play(game, card, 1, 0);
		// With cantrip, the king's move to b1 costs no move and the hand still holds 3 cards, but
		// b1 is one of the warlock's border marks, so its attack lands at once and takes lives
		// from 3 to 2.
		Assert.Equal(2, game.Player.Moves);
		Assert.Equal(3, game.Player.Hand.Count);
		Assert.Equal(2, game.Player.Lives);
		Assert.False(warlock.IsVulnerable);
		CoreRun.Skip(game);
		Assert.True(warlock.IsVulnerable);
	}

	// EnemyManager

	[Fact]
	public void DeathsWaitForProcessingAndOnlyFloorEnemiesDropGold()
	{
		var game = Engine.Start();
		var manager = game.EnemyManager;
		var player = game.Player;
		var floorEnemy = CoreRun.Enemies(game).First();
		var tile = floorEnemy.Tile;
		var (count, gold, kills) = (manager.EnemiesCount, player.Gold, player.TotalKills);
		// Damage empties the tile at once, but EnemiesCount, gold and kills change only in
		// ProcessDeaths.
		floorEnemy.GetDamaged(Vector2Int.zero);
		Assert.Null(tile.Unit);
		Assert.Equal(count, manager.EnemiesCount);
		manager.ProcessDeaths();
		Assert.Equal(count - 1, manager.EnemiesCount);
		Assert.Equal(gold + 1, player.Gold);
		Assert.Equal(kills + 1, player.TotalKills);
		// A spawned grunt counts as a kill when it dies but drops no gold.
		CoreRun.Spawn(game, "Grunt", tile.Position.x, tile.Position.y).GetDamaged(Vector2Int.zero);
		manager.ProcessDeaths();
		Assert.Equal(gold + 1, player.Gold);
		Assert.Equal(kills + 2, player.TotalKills);
		var rock = CoreRun.Spawn(game, "Rock", tile.Position.x, tile.Position.y);
		// The rock is not counted in EnemiesCount, and its death adds no kill.
		Assert.Equal(count - 1, manager.EnemiesCount);
		rock.GetDamaged(Vector2Int.zero);
		manager.ProcessDeaths();
		Assert.Equal(kills + 2, player.TotalKills);
	}

	[Fact]
	public void EnemiesAttackBeforeMovingAndTheLossComesAfterEveryAttack()
	{
		var game = Engine.Start(chain: 6);
		var first = Engine.OnlyEnemy(game, "Grunt", 1, 0);
		first.TelegraphAttacks();
		CoreRun.Skip(game);
		// At chain 6 the run starts with 2 lives; the grunt's hit takes one, and the grunt then
		// moves off b1.
		Assert.Equal(1, game.Player.Lives);
		Assert.NotEqual(new Vector2Int(1, 0), first.Tile.Position);
		var moved = first.Tile.Position;
		CoreRun.Spawn(game, "Grunt", 2, 1).TelegraphAttacks();
		CoreRun.Spawn(game, "Grunt", 3, 0).TelegraphAttacks();
		game.Player.SkipTurn();
		// Both grunts' attacks land before the loss, taking lives from 1 to -1, and no enemy moves
		// afterwards, so the first grunt and the one on c2 stay where they were.
		Assert.True(Engine.RunUntil(() => game.State == Game.GameState.Losing));
		Assert.Equal(-1, game.Player.Lives);
		Assert.Equal(moved, first.Tile.Position);
		Assert.Equal("EnemyType/Grunt", game.Board[2, 1].Unit?.Id);
	}
}
