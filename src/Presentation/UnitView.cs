/*
 * Base view for a board unit. Bind subscribes to the unit's Placed and Moved events, and
 * Initialize supplies the BoardView; both are needed before those events arrive. A placement snaps
 * the unit onto its tile. Moves tween over 0.3 s and are queued, so rapid moves play one after
 * another. It also tints the unit red as an attack source and back.
 */
using DG.Tweening;
using Goodies;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Pawnbarian.Presentation
{
    public abstract class UnitView : MonoBehaviour
    {
        [SerializeField] protected Image image;
        protected BoardView boardView;
        protected Core.Unit unit;
        protected Views views;

        /// <summary>
        /// The head of the queue is the move in flight, so a non-empty queue means an animation is
        /// running.
        /// </summary>
        private Queue<Core.Tile> moveSequence = new Queue<Core.Tile>();

        public Image Image { get => image; }

        protected Tween colorTween;

        /// <summary>
        /// Restores the view for reuse: it kills transform tweens, makes it opaque, recentres and
        /// rescales it, and drops queued moves.
        /// </summary>
        public void Reset()
        {
            gameObject.SetActive(true);
            var t = transform;
            t.DOKill();
            image.SetAlpha(1);
            t.localPosition = Vector3.zero;
            t.localScale = Vector3.one;
            moveSequence.Clear();
        }

        protected void Bind(Views views, Core.Unit unit)
        {
            this.views = views;
            this.unit = unit;
            unit.Placed += OnPlaced;
            unit.Moved += OnMoved;
        }

        protected void Unbind(Views views, Core.Unit unit)
        {
            this.unit = null;
            unit.Placed -= OnPlaced;
            unit.Moved -= OnMoved;
        }

        public void Initialize(BoardView boardView)
        {
            this.boardView = boardView;
        }

        protected virtual void OnPlaced(Core.Tile tile)
        {
            var t = transform;
            // The unit is reparented under its row's container, then moved onto the tile's world
            // position.
            t.SetParent(boardView.UnitRows[unit.Tile.Position.y], false);
            t.position = boardView.ViewsByTile[tile].transform.position;
        }

        /// <summary>
        /// For moves to A and then B: A is queued and animated, and B is queued behind it. When A
        /// completes it is dequeued, and B is dequeued and passed back in. The queue is then empty,
        /// so B animates next.
        /// </summary>
        protected virtual void OnMoved(Core.Tile tile)
        {
            if (moveSequence.Count > 0)
            {
                moveSequence.Enqueue(tile);
                return;
            }

            moveSequence.Enqueue(tile);

            var t = transform;
            t.SetParent(boardView.UnitRows[tile.Position.y], false);

            t.DOMove(boardView.ViewsByTile[tile].transform.position, .3f).OnComplete(() =>
            {
                moveSequence.Dequeue();
                if (moveSequence.Count > 0)
                {
                    OnMoved(moveSequence.Dequeue());
                }
            });
        }

        public void HighlightAsAttackSource()
        {
            colorTween?.KillActive();
            colorTween = image.DOColor(Colors.Red, .2f);
        }

        public void FadeAsAttackSource()
        {
            // A null unit, as after Unbind, or a vulnerable one returns to white; an invulnerable
            // unit returns to gold.
            var colour = unit?.IsVulnerable ?? true ? Colors.White : Colors.Gold;
            colorTween?.KillActive();
            colorTween = image.DOColor(colour, .2f);
        }

        /// <summary>
        /// Grows the unit from zero to full scale over 0.5 s with an overshoot.
        /// </summary>
        public void PopIn()
        {
            transform.localScale = Vector3.zero;
            transform.DOScale(1, .5f).SetEase(Ease.OutBack);
        }
    }
}
