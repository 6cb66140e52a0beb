/*
 * Describes one playable character as a ScriptableObject asset. It exposes the inspector-set
 * cards, upgrades, counts, sound ids and sprites through properties whose setters are private, so
 * other classes only read them. Id is derived from the asset name, and HasRule tests the
 * character's rule flags.
 */
namespace Pawnbarian
{
    using System.Collections.Generic;
    using UnityEngine;

    public class PlayerType : ScriptableObject
    {
        [SerializeField]
        public bool disableInDemo;

        /// <summary>
        /// Flags value that can combine several PlayerRule members; read only through HasRule.
        /// </summary>
        [SerializeField]
        private Core.PlayerRule rules;

        [SerializeField]
        private GameObject viewPrefab;

        public GameObject ViewPrefab { get { return viewPrefab; } private set { viewPrefab = value; } }

        [SerializeField]
        private List<Core.Card> decklist;

        public List<Core.Card> Decklist { get { return decklist; } private set { decklist = value; } }

        [SerializeField]
        private List<Core.Upgrade> upgradePool;

        public List<Core.Upgrade> UpgradePool { get { return upgradePool; } private set { upgradePool = value; } }

        [SerializeField]
        private List<Core.Card> shoppingHand;

        public List<Core.Card> ShoppingHand { get { return shoppingHand; } private set { shoppingHand = value; } }

        [SerializeField]
        private int lives;

        public int Lives { get { return lives; } private set { lives = value; } }

        [SerializeField]
        private int handSize;

        public int HandSize { get { return handSize; } private set { handSize = value; } }

        [SerializeField]
        private int moves;

        public int Moves { get { return moves; } private set { moves = value; } }

        [SerializeField]
        private string sfxIntro;
        public string SfxIntro { get { return sfxIntro; } private set { sfxIntro = value; } }
        [SerializeField]
        private string sfxDamage;
        public string SfxDamage { get { return sfxDamage; } private set { sfxDamage = value; } }

        public Sprite deadSprite;
        public Sprite deadEyesSprite;

        /// <summary>
        /// An asset named Pawnbarian yields "PlayerType/Pawnbarian", the same form
        /// Settings.SelectedCharacter stores and uses as its default.
        /// </summary>
        public string Id { get { return $"{nameof(PlayerType)}/{name}"; } }

        /// <summary>
        /// HasFlag is true only when every bit of rule is set in rules, so a combined argument
        /// needs all of its flags. A zero-valued rule always returns true.
        /// </summary>
        public bool HasRule(Core.PlayerRule rule)
        {
            return rules.HasFlag(rule);
        }
    }
}
