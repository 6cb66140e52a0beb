/*
 * Tracks the loot spawned on a floor as a stack of gold and crystal pieces and raises events so
 * other code can show each change. SpawnFloorLoot fills the stack, GatherLoot later pops the
 * pieces one at a time and counts gathered gold into VirtualGold, and Gain credits a piece to the
 * player, turning gold into real gold and a crystal into life. VirtualGold therefore counts gold
 * that has been gathered but not yet passed through Gain.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pawnbarian.Core
{
    public class LootManager
    {
        private Game game;
        private readonly Stack<LootPiece> floorLoot = new();
        public Stack<LootPiece> FloorLoot => floorLoot;

        /// <summary>
        /// Gathering a gold piece adds one and Gain removes one, so it holds gold still on its way
        /// to the player.
        /// </summary>
        public int VirtualGold { get; private set; }
        public event System.Action GoldAmountCalculated;
        public event System.Action<Gold, int> SpawnedLootGold;
        public event System.Action<Gold, Tile> SpawnedBoardGold;
        public event System.Action<Crystal> SpawnedLootCrystal;
        public event System.Action<LootPiece> PoppedPiece;
        public event System.Action<LootPiece> GatheredPiece;

        public LootManager(Game game)
        {
            this.game = game;
        }

        /// <summary>
        /// Floor gold never drops below this, however many enemies the floor holds.
        /// </summary>
        private const int MinGold = 3;
        private const int BaseGold = 13;

        public int Gold { get; private set; }

        public void SpawnFloorLoot(DungeonFloor floor, int floorIndex)
        {
            // Only normal floors get loot. A crystal is pushed first, so it sits at the bottom of
            // the stack and is gathered last.
            if (!game.IsFloorNormal)
                return;
            
            // Tutorial floors get a fixed ten gold, whatever their enemies or mana.
            if (floor.isTutorial)
            {
                SpawnLootCrystal();
                Gold = 10;
                GoldAmountCalculated?.Invoke();
                for (var i = 0; i < Gold; i++)
                    SpawnLootGold(i);

                return;
            }
            
            SpawnLootCrystal();
            var enemyCount = floor.Enemies.Count();
            var extraMana = Mathf.RoundToInt(floor.extraMana / 2f);
            // Extra mana and deeper floors add gold and each enemy takes one away; e.g. 2 extra
            // mana, index 3 and 10 enemies give 13 + 1 + 3 - 10 = 7, and a result below 3 is
            // raised to 3.
            var gold = BaseGold + extraMana + floorIndex - enemyCount;
            Gold = Mathf.Max(MinGold, gold);
            GoldAmountCalculated?.Invoke();
            for (var i = 0; i < Gold; i++)
            {
                // With this rule every third slot becomes a crystal instead, so 7 slots give 5
                // gold and 2 crystals.
                if (game.Player.Type.HasRule(PlayerRule.TurnGoldIntoCrystals) && (i + 1) % 3 == 0)
                    SpawnLootCrystal();
                else
                    SpawnLootGold(i);
            }
        }

        /// <summary>
        /// Board gold never enters the stack; it is reported as gathered at once and only adds to
        /// VirtualGold.
        /// </summary>
        public void SpawnAndGatherBoardGold(Tile tile)
        {
            var gold = new Gold();
            SpawnedBoardGold?.Invoke(gold, tile);
            GatheredPiece?.Invoke(gold);
            VirtualGold += 1;
        }

        private void SpawnLootGold(int index)
        {
            var piece = new Gold();
            floorLoot.Push(piece);
            SpawnedLootGold?.Invoke(piece, index);
        }
        
        private void SpawnLootCrystal()
        {
            var piece = new Crystal();
            floorLoot.Push(piece);
            SpawnedLootCrystal?.Invoke(piece);
        }

        /// <summary>
        /// Removes the most recently spawned piece; an empty stack is left as it is.
        /// </summary>
        public void PopLast()
        {
            if (!FloorLoot.Any())
                return;
            
            var piece = FloorLoot.Pop();
            PoppedPiece?.Invoke(piece);
        }

        /// <summary>
        /// Coroutine that empties the stack one piece every 0.1 seconds, newest piece first.
        /// </summary>
        public IEnumerator GatherLoot()
        {
            while (FloorLoot.Any())
            {
                yield return Goodies.CachedWaits.WaitForSeconds(0.1f);
                var piece = FloorLoot.Pop();
                GatheredPiece?.Invoke(piece);
                // Crystals are gathered too but leave VirtualGold unchanged.
                if (piece is Gold)
                    VirtualGold += 1;
            }
        }

        public void Gain(LootPiece piece)
        {
            switch (piece)
            {
                // The type name is qualified because inside this class Gold refers to the int
                // property.
                case Pawnbarian.Core.Gold:
                    game.Player.GainGold(1);
                    VirtualGold -= 1;
                    break;
                case Crystal:
                    game.Player.GainLife();
                    break;
            }
        }
    }
    
    public abstract class LootPiece
    {
    }

    public class Gold : LootPiece
    {
    }
    
    public class Crystal : LootPiece
    {
    }
}
