using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pawnbarian.Core
{
    /// <summary>
    /// A dungeon asset: its regular floors in order. The Id is "Dungeon/" plus the asset name.
    /// </summary>
    public class Dungeon : ScriptableObject
    {
        public bool isTutorial;
        public bool disableInDemo;
        public string sfxIntro;
        public GameObject viewPrefab;
        [SerializeField] private List<DungeonFloor> floors = new List<DungeonFloor>();

        public string Id => $"{nameof(Dungeon)}/{name}";
        public int FloorCount => floors.Count;

        /// <summary>
        /// Gauntlet floors, at FloorCount and past it, go through the regular floors again.
        /// </summary>
        public DungeonFloor GetFloor(int floorIndex) => floors[floorIndex % FloorCount];
    }

    /// <summary>
    /// A 5x5 layout of enemy types, written top row first; an empty cell holds no enemy.
    /// </summary>
    [Serializable]
    public class DungeonFloor
    {
        public bool isTutorial;
        public float extraMana;
        [SerializeField] private List<EnemyType> layout = new List<EnemyType>();
        public TraitLayout extraImmuneTraits = new TraitLayout();

        public EnemyType this[int x, int y] => layout.Count == 0 ? null : layout[(4 - y) * 5 + x];
        public IEnumerable<EnemyType> Enemies => layout.Where(enemyType => enemyType != null);
    }

    /// <summary>
    /// An immunity trait per cell, in the same order as the floor's layout; empty for none.
    /// </summary>
    [Serializable]
    public class TraitLayout
    {
        [SerializeField] private List<Trait> cells = new List<Trait>();

        public Trait this[int x, int y] => cells.Count == 0 ? null : cells[(4 - y) * 5 + x];
    }
}
