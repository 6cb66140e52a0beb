/*
 * Pool of loot views that gives each popped view a sprite from a shuffled deck of indices, so
 * every sprite is used once before any repeats. Each popped view is also parented under the pool,
 * activated and reset.
 */
using System.Collections.Generic;
using System.Linq;
using Goodies;
using UnityEngine;


namespace Pawnbarian.Presentation
{
    public class LootViewPool : PrefabPool<LootPieceView>
    {
        [SerializeField] private List<Sprite> sprites;
        private Stack<int> indices = new Stack<int>();
        public override LootPieceView Pop()
        {
            var item = base.Pop();

            // The deck is refilled only when it is empty. Example: 3 sprites shuffled to [2,0,1]
            // are pushed in that order and popped as 1, 0, 2.
            if (!indices.Any())
                SetupIndices();
            
            var icon = sprites[indices.Pop()];
            item.Icon.sprite = icon;
            item.transform.SetParent(this.transform);
            item.gameObject.SetActive(true);
            item.Reset();
            
            return item;
        }

        void SetupIndices()
        {
            var randomIndices = Enumerable.Range(0, sprites.Count).ToList();
            randomIndices.Shuffle();

            foreach (var i in randomIndices)
            {
                indices.Push(i);
            }
        }
    }
}
