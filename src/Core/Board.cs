/*
 * Holds one floor's grid of tiles, creating one tile per position at construction, with fixed
 * entrance, exit and run-exit tiles, a bounds check, and the direction offsets that traits add to
 * positions. Its per-turn coroutine makes the player take one hit for each blight on the player's
 * tile. It also relays square-notation toggles and spark-trait triggers to listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Goodies;
using UnityEngine;

namespace Pawnbarian.Core
{
    public class Board
    {
        public event Action SquareNotationToggled;
        public event Action<Tile> TriggeredSparkTraits;

        public void InvokeTriggeredSparkTraits(Tile tile) => TriggeredSparkTraits?.Invoke(tile);

        readonly Tile[,] tiles;
        private Game game;

        private readonly Tile floorEntranceTile;
        private readonly Tile floorExitTile;
        private readonly Tile runExitTile;

        public Tile FloorEntranceTile => floorEntranceTile;
        public Tile FloorExitTile => floorExitTile;
        public Tile RunExitTile => runExitTile;

        private readonly int width;
        private readonly int height;

        public int Width => width;
        public int Height => height;

        public Board(Game game, int width, int height)
        {
            this.width = width;
            this.height = height;

            tiles = new Tile[Width, Height];
            for (int x = 0; x < Width; x++)
            {
                for (int y = 0; y < Height; y++)
                {
                    tiles[x, y] = new Tile(game, new Vector2Int(x, y));
                }
            }

            // These fixed indices need a board at least 3 wide and 5 high; smaller sizes throw
            // here.
            floorEntranceTile = tiles[2, 0];
            floorExitTile = tiles[2, 4];
            runExitTile = tiles[2, 2];

            this.game = game;
        }

        /// <summary>
        /// Neither indexer checks bounds; the trait code that uses them tests IsInbounds first.
        /// </summary>
        public Tile this[Vector2Int position] => tiles[position.x, position.y];
        public Tile this[int x, int y] => tiles[x, y];

        public bool IsInbounds(Vector2Int position) => 0 <= position.x && position.x < Width && 0 <= position.y && position.y < Height;

        /// <summary>
        /// Each access builds a fresh array, so a caller that changes one can't affect later reads.
        /// </summary>
        public static Vector2Int[] Orthogonals => new Vector2Int[] {
            new Vector2Int(0, 1), new Vector2Int(1, 0), new Vector2Int(0, -1), new Vector2Int(-1, 0)
        };
        public static Vector2Int[] Diagonals => new Vector2Int[] {
            new Vector2Int(1, 1), new Vector2Int(1, -1), new Vector2Int(-1, -1), new Vector2Int(-1, 1)
        };
        /// <summary>
        /// The offsets run clockwise from straight up, which sets the tie order wherever the first
        /// best neighbor is taken.
        /// </summary>
        public static Vector2Int[] Neighbors => new Vector2Int[] {
            new Vector2Int(0, 1), new Vector2Int(1, 1), new Vector2Int(1, 0), new Vector2Int(1, -1),
            new Vector2Int(0, -1), new Vector2Int(-1, -1), new Vector2Int(-1, 0), new Vector2Int(-1, 1)
        };

        /// <summary>
        /// Casting the 2D array yields tiles with y varying fastest: (0,0), (0,1), and so on, then
        /// (1,0).
        /// </summary>
        public IEnumerable<Tile> Tiles => tiles.Cast<Tile>();

        public void ClearBlight()
        {
            foreach (Tile t in tiles)
            {
                t.RemoveAllBlight();
            }
        }

        public IEnumerator ProcessTurn(bool isFirstTurn)
        {
            if (isFirstTurn) yield break;
            if (game.Player.Tile.Blights == 0) yield break;

            // The blight count is reread on each step. With 2 blights the player is hit twice, 0.1
            // seconds apart, and each attack passes the position one square below the player.
            for (int i = 0; i < game.Player.Tile.Blights; i++)
            {
                yield return CachedWaits.WaitForSeconds(.1f);
                game.Player.GetAttacked(game.Player.Tile.Position + Vector2Int.down, true);
            }
        }
        public void InvokeSquareNotationToggled() => SquareNotationToggled?.Invoke();
    }
}
