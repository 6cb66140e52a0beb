/*
 * Asset describing a piece: its sprites, promotion and demotion links, and a list of moves, each a
 * step direction with flags for moving, attacking and repeating. PossibleMoves walks each move
 * across a board from a start square and yields the squares it can land on, with the ward enemy
 * type handled specially. Display name and description are looked up through localization keyed by
 * the asset name.
 */
using System.Collections.Generic;
using Lean.Localization;
using UnityEngine;

namespace Pawnbarian.Core
{
    public class Piece : ScriptableObject
    {
        public Sprite largeSprite;
        public Sprite smallSprite;
        public Piece promotesTo;
        public Piece demotesTo;
        public List<PieceMove> moves;
        [field: SerializeField]
        public string InlineSprite { get; private set; }

        public GameType gameType;

        public string Id => $"{typeof(Piece).Name}/{name}";
        public string DisplayName => LeanLocalization.GetTranslationText(Id);
        public string Description => LeanLocalization.GetTranslationText(Id + "Description");

        /// <summary>
        /// Id of the ward enemy type; any move may land on a vulnerable ward, and a move carries on
        /// past a ward.
        /// </summary>
        private const string wardId = "EnemyType/Ward";

        public IEnumerable<Vector2Int> PossibleMoves(Board board, Vector2Int start)
        {
            foreach (var move in moves)
            {
                // last tracks the latest landing square; the do-while runs once for a
                // non-repeatable move and keeps stepping for a repeatable one until a break.
                var last = start;
                var next = last + move.direction;
                do
                {
                    // Leaving the board ends this move's line.
                    if (!board.IsInbounds(next))
                        break;
                    var occupant = board[next].Unit;
                    // Empty squares are only reachable by moves that can move. An attack-only move
                    // passes over an empty square without landing on it.
                    if (occupant == null && move.isMove)
                    {
                        last = next;
                        if (last != start)
                            yield return last;
                        next += move.direction;
                        continue;
                    }
                    // An occupant can be landed on by an attack move, or by any move when it is a
                    // ward.
                    if (occupant != null && (move.isAttack || occupant.Id == wardId))
                    {
                        // An invulnerable occupant is not yielded but still stops the line, unless
                        // it is a ward.
                        if (occupant.IsVulnerable)
                        {
                            last = next;
                            if (last != start)
                                yield return last;
                        }
                        // Stepping past a ward lets a repeatable move go on, e.g. a repeatable (1,
                        // 0) move yields the ward and then the empty square beyond it.
                        if (occupant.Id != wardId)
                            break;
                        next += move.direction;
                    }
                    // Any other occupant blocks a move that cannot take it.
                    else if (occupant != null)
                        break;
                    else
                        next += move.direction;
                } while (move.isRepeatable);
            }
        }

        /// <summary>
        /// Replaces all moves with single move-only jumps to every offset up to four squares away
        /// on each axis, 80 in total.
        /// </summary>
        private void GenerateGhostMoves()
        {
            moves.Clear();
            for (var x = -4; x <= 4; x++)
            {
                for (var y = -4; y <= 4; y++)
                {
                    // The zero offset is skipped because it would never leave the start square.
                    if (x == 0 & y == 0)
                        continue;
                    moves.Add(new PieceMove()
                    {
                        direction = new Vector2Int(x, y),
                        isAttack = false,
                        isMove = true,
                        isRepeatable = false,
                    });
                }
            }
        }
    }
    
    /// <summary>
    /// Serializable so the move list can be edited on the asset; direction is a step relative to
    /// the piece.
    /// </summary>
    [System.Serializable]
    public class PieceMove
    {
        public bool isAttack;
        public bool isMove;
        public bool isRepeatable;
        public Vector2Int direction;
    }
}
