using System.Collections.Generic;
using Pawnbarian.Presentation;
using UnityEngine;

namespace Pawnbarian.Core
{
    /// <summary>
    /// This object contains all the static data related to an enemy.
    /// The hp, position, powerups or keepPushing state of an enemy is not tracked in this object; but on the Enemy components
    /// that are placed on the board.
    /// </summary>
    public class EnemyType : ScriptableObject
    {
        [field: SerializeField]
        public Sprite Sprite { get; private set; }
        [field: SerializeField]
        public TargetPattern AttackPattern { get; private set; }
        [field: SerializeField]
        public TargetPattern MovementPattern { get; private set; }
        [field: SerializeField]
        public List<UnitMovementRule> MovementRules { get; private set; }
        [field: SerializeField]
        public int MovementSteps { get; private set; }
        [field: SerializeField]
        public List<TriggerTrait> OnMovingTraits { get; private set; }
        [field: SerializeField]
        public List<TriggerTrait> OnAttackedTraits { get; private set; }
        [field: SerializeField]
        public List<TriggerTrait> OnKilledTraits { get; private set; }
        [field: SerializeField]
        public List<TriggerTrait> OnCantripTraits { get; private set; }
        [field: SerializeField]
        public List<Trait> ImmunityTraits { get; private set; }
        [field: SerializeField]
        public List<Trait> OtherTraits { get; private set; }
        [field: SerializeField]
        public AttackFx AttackFx { get; private set; }
        /// <summary>
        /// Defaults to true, so an asset that never sets this field is yeetable.
        /// </summary>
        [field: SerializeField]
        public bool IsYeetable { get; private set; } = true;
        [field: SerializeField]
        public SplashType Splash { get; private set; } = SplashType.Blood;
        /// <summary>
        /// FMOD event GUID played when this enemy splats; it can be overridden per asset.
        /// </summary>
        public string sfxSplat = "{66a12012-94e0-4575-8db9-76e627bf9eee}";
        public bool isBoss;
        public bool isObstacle;
        public bool isSplashResistant;
        public EnemyAffinity affinity;
        /// <summary>
        /// Another enemy type tied to this one as its herd member; it can be null when unset.
        /// </summary>
        public EnemyType herdMember;
        public float manaCost;

        /// <summary>
        /// Prefixes the asset name with the type name so ids from different asset kinds cannot
        /// collide, e.g. "EnemyType/Ward" for an asset named Ward.
        /// </summary>
        public string Id => $"{typeof(EnemyType).Name}/{name}";
    }
}
