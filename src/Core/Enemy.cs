/*
 * Enemy unit whose behaviour comes from its EnemyType: Initialize copies the type's trait lists,
 * and EvaluateTraits merges them and sets each trait's active flag, which in turn sets
 * vulnerability through the immunity traits. Each turn the enemy marks the tiles it threatens
 * (TelegraphAttacks), hits any Player standing on them (PerformAttack) and moves (PerformMove).
 * Damage does not remove the enemy at once: GetDamaged queues the death with EnemyManager, whose
 * ProcessDeaths later calls Die. EnemyManager calls Initialize, then Place, then EvaluateTraits,
 * so the trait state is only valid after that last call.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using Goodies;
using UnityEngine;
using Random = System.Random;

namespace Pawnbarian.Core
{
    public class Enemy : Unit
    {
        private EnemyManager enemyManager;
        /// <summary>
        /// Tiles this enemy has marked with an attack; for a boss at chain level 10 or more each
        /// tile appears twice, matching the doubled AddAttack calls.
        /// </summary>
        private readonly List<Tile> attackTargets = new();
        /// <summary>
        /// An entry means the trait belongs to this enemy, and its value is whether it is active;
        /// EvaluateTraits clears and refills it.
        /// </summary>
        private Dictionary<Trait, bool> isActiveByTrait = new();
        private readonly Dictionary<Trait, object> extraTriggerRegistrar = new();

        private List<TriggerTrait> onMovingTraits;
        private List<TriggerTrait> onAttackedTraits;
        private List<TriggerTrait> onKilledTraits;
        private List<TriggerTrait> onCantripTraits;
        private List<Trait> immunityTraits;
        private List<Trait> otherTraits;
        private List<Trait> allTraits = new();

        private EnemyType type;
        private bool dropsGold;

        public Enemy(Game game) : base(game)
        { }

        public List<Tile> AttackTargets => attackTargets;

        public EnemyType Type
        {
            get => type;
            private set => type = value;
        }
        public override string Id => Type.Id;
        public Dictionary<Trait, object> ExtraTriggerRegistrar => extraTriggerRegistrar;

        // To be populated when known traits of this enemy type are read
        public List<Trait> AllTraits
        {
            get => allTraits;
            private set => allTraits = value;
        }
        public bool HasAnyOnCantripTraits => onCantripTraits.Any();

        public bool DropsGold
        {
            get => dropsGold;
            set => dropsGold = value;
        }
        public bool HasSparkTrait => onCantripTraits.Any();
        public event Action<Player, float> Attacked;
        public event Action<Trait> TraitActivated;
        public event Action<Trait> TraitDeactivated;
        public event Action BecameVulnerable;
        public event Action BecameImmune;
        public event Action SparkTraitTriggered;

        /// <summary>
        /// Indexes the map directly, so a trait without an entry throws KeyNotFoundException; check
        /// HasTrait first when unsure.
        /// </summary>
        public bool IsTraitActive(Trait trait)
        {
            return isActiveByTrait[trait];
        }

        /// <summary>
        /// True for any trait with an entry, whether active or not.
        /// </summary>
        public bool HasTrait(Trait trait)
        {
            return isActiveByTrait.ContainsKey(trait);
        }

        /// <summary>
        /// Enemies are reused from EnemyManager's pool, so every per-spawn field is reset here; the
        /// activation map and AllTraits stay stale until EvaluateTraits runs.
        /// </summary>
        public void Initialize(EnemyType type)
        {
            Type = type;
            enemyManager = game.EnemyManager;

            // Copied into new lists so that AddImmuneTrait on one enemy leaves the EnemyType's
            // shared lists untouched.
            onMovingTraits = new List<TriggerTrait>(Type.OnMovingTraits);
            onAttackedTraits = new List<TriggerTrait>(Type.OnAttackedTraits);
            onKilledTraits = new List<TriggerTrait>(Type.OnKilledTraits);
            onCantripTraits = new List<TriggerTrait>(Type.OnCantripTraits);
            immunityTraits = new List<Trait>(Type.ImmunityTraits);
            otherTraits = new List<Trait>(Type.OtherTraits);
            // Floor enemies get true afterwards from SpawnFloorEnemies; any other spawn keeps
            // false.
            DropsGold = false;
            isTooltipDirty = true;
        }

        /// <summary>
        /// Merges the lists in a fixed order, and Distinct keeps the first occurrence, so a trait
        /// found in two lists is evaluated and shown only once, at its earliest position.
        /// </summary>
        private void BuildAllTraitsList()
        {
            AllTraits.Clear();
            AllTraits.AddRange(immunityTraits);
            AllTraits.AddRange(onMovingTraits);
            AllTraits.AddRange(onAttackedTraits);
            AllTraits.AddRange(onKilledTraits);
            AllTraits.AddRange(onCantripTraits);
            AllTraits.AddRange(otherTraits);
            AllTraits = AllTraits.Distinct().ToList();
        }

        /// <summary>
        /// Immune enemies ignore every hit, and splash-resistant types ignore hits that are not
        /// direct. If any on-attacked trait is active, all active ones fire and the enemy takes no
        /// damage.
        /// </summary>
        public override void GetAttacked(Vector2Int direction, bool isDirectHit)
        {
            if (!IsVulnerable)
            {
                return;
            }
            if (Type.isSplashResistant && !isDirectHit)
            {
                return;
            }

            // Reactive/Teleporting
            var activeOnAttackedTraits = onAttackedTraits.Where(t => isActiveByTrait[t]).ToList();
            if (activeOnAttackedTraits.Any())
            {
                foreach (var trigger in activeOnAttackedTraits)
                {
                    trigger.Trigger(game, this, direction);
                }
                // not taking damage
            }
            else
            {
                GetDamaged(direction);
            }
        }

        /// <summary>
        /// Frees the tile at once but defers the actual death: EnemyManager.ProcessDeaths later
        /// calls Die and returns the enemy to the pool.
        /// </summary>
        public override void GetDamaged(Vector2Int direction)
        {
            Tile.GetExited(this);
            enemyManager.QueueDeath(this, direction);
            base.GetDamaged(direction);
        }

        /// <summary>
        /// Attacks are cleared first so the marked tiles no longer show this enemy. On-killed
        /// traits fire only while the game is Fighting. Every trait is deactivated before any is
        /// unregistered, so all TraitDeactivated events are raised before the extra triggers are
        /// removed.
        /// </summary>
        public void Die(Vector2Int direction)
        {
            ClearAttacks();

            if (game.State == Game.GameState.Fighting)
            {
                // Explosive
                var activeTriggers = onKilledTraits.Where(t => isActiveByTrait[t]).ToList();
                foreach (var trigger in activeTriggers)
                {
                    trigger.Trigger(game, this, direction);
                }
            }

            foreach (var trait in AllTraits)
            {
                SetTraitActive(trait, false);
            }
            foreach (var trait in AllTraits)
            {
                trait.UnregisterExtraTriggers(game, this);
            }
        }

        /// <summary>
        /// Writes the name as H1, the flavor text in italics, then each trait's name as H2 and its
        /// description. It caches the result and clears the dirty flag, which SetTraitActive and
        /// Initialize set again.
        /// </summary>
        protected override string BuildTooltip()
        {
            // The shared builder may still hold earlier text, so it is cleared before use.
            StringBuilder stringBuilder = Strings.NestedStringBuilder;
            stringBuilder.Clear();
            stringBuilder.Append("<style=\"H1\">");
            stringBuilder.Append(DisplayName);
            stringBuilder.AppendLine("</style>");

            stringBuilder.Append("<i>");
            stringBuilder.Append(FlavorText);
            stringBuilder.Append("</i>");

            foreach (var trait in AllTraits)
            {
                var traitIsActive = isActiveByTrait[trait];
                stringBuilder.Append("<style=\"Spacer\">");
                stringBuilder.Append("<style=\"H2\">");
                stringBuilder.Append(trait.DisplayName);
                stringBuilder.AppendLine("</style>");
                stringBuilder.Append(trait.Description);
            }

            tooltipText = stringBuilder.ToString();
            isTooltipDirty = false;
            return tooltipText;
        }

        /// <summary>
        /// Does nothing when the type has no pattern or attacks are already marked, so callers must
        /// call ClearAttacks before re-aiming. Each offset is relative to the current tile: an
        /// enemy at (2,2) with offset (0,-1) targets (2,1), and targets off the board are dropped.
        /// </summary>
        public void TelegraphAttacks()
        {
            if (Type.AttackPattern == null)
            {
                return;
            }
            if (AttackTargets.Any())
            {
                return;
            }


            foreach (var relativeTarget in Type.AttackPattern)
            {
                var target = Tile.Position + relativeTarget;
                if (game.Board.IsInbounds(target))
                {
                    var targetTile = game.Board[target];
                    targetTile.AddAttack(this);
                    AttackTargets.Add(targetTile);

                    // A boss at chain level 10 or more marks each tile twice, so PerformAttack
                    // reports two hits on a Player standing there.
                    if (game.ChainLevel >= 10 && Type.isBoss)
                    {
                        targetTile.AddAttack(this);
                        AttackTargets.Add(targetTile);
                    }
                }
            }
        }

        public void ClearAttacks()
        {
            if (!AttackTargets.Any())
            {
                return;
            }

            foreach (var target in AttackTargets)
            {
                target.RemoveAttack(this);
            }
            AttackTargets.Clear();
        }

        /// <summary>
        /// Raises Attacked once for each marked entry holding a Player, staggered by 0.1 s per hit
        /// (the third hit waits 0.2 s). It returns whether any hit happened, and ProcessTurn uses
        /// that to decide whether to pause.
        /// </summary>
        public bool PerformAttack()
        {
            int attackCount = 0;
            foreach (var target in AttackTargets)
            {
                var targetUnit = target.Unit as Player;
                if (targetUnit != null)
                {
                    var delay = attackCount * 0.1f;
                    Attacked?.Invoke(targetUnit, delay);
                    attackCount++;
                }
            }

            return attackCount > 0;
        }

        /// <summary>
        /// On-moving traits get the displacement: moving from (1,1) to (1,3) passes (0,2). The old
        /// marks are cleared before the move and redone from the new tile.
        /// </summary>
        public override void Move(Tile tile)
        {
            ClearAttacks();
            foreach (var trigger in onMovingTraits)
            {
                trigger.Trigger(game, this, (tile.Position - Tile.Position));
            }

            base.Move(tile);

            TelegraphAttacks();
        }

        /// <summary>
        /// Coroutine that takes up to MovementSteps steps. Each step builds candidates from
        /// in-bounds, unoccupied pattern tiles and passes them through each movement rule in turn,
        /// each rule getting the previous rule's output. If no candidate is left, it stops early;
        /// otherwise it moves to a random tile drawn from GameplayRandom. Attacks are marked once,
        /// from the final tile, even when the type cannot move.
        /// </summary>
        public IEnumerator PerformMove()
        {
            ClearAttacks();

            if (Type.MovementPattern == null)
            {
                TelegraphAttacks();
                yield break;
            }

            for (var i = 0; i < Type.MovementSteps; i++)
            {
                var potentialMoves = Type.MovementPattern
                    .Select(relativeTarget => Tile.Position + relativeTarget)
                    .Where(target => game.Board.IsInbounds(target))
                    .Select(target => game.Board[target])
                    .Where(tile => tile.Unit == null) // does not allow enemies to enter tiles occupied by another enemy
                    .ToList();

                foreach (var rule in Type.MovementRules)
                {
                    potentialMoves = rule.ChooseMoves(game, this, potentialMoves);
                }

                if (potentialMoves.Count == 0)
                {
                    break;
                }

                var chosenTile = potentialMoves.RandomElement(game.GameplayRandom);
                foreach (var trigger in onMovingTraits)
                {
                    trigger.Trigger(game, this, (chosenTile.Position - Tile.Position));
                }

                // base.Move is used so the marks are not cleared and redone after every step.
                base.Move(chosenTile);

                yield return CachedWaits.WaitForSeconds(0.25f);

                if (Type.MovementSteps >= 2)
                {
                    yield return CachedWaits.WaitForSeconds(0.1f);
                }
            }

            TelegraphAttacks();
        }

        /// <summary>
        /// A call that matches the stored state does nothing; a trait with no entry is always
        /// recorded and its event raised. Changing an immunity trait recomputes vulnerability.
        /// </summary>
        public void SetTraitActive(Trait trait, bool isActive)
        {
            if (isActiveByTrait.TryGetValue(trait, out bool isCurrentlyActive) && isCurrentlyActive == isActive)
            {
                return;
            }

            isActiveByTrait[trait] = isActive;
            isTooltipDirty = true;

            if (immunityTraits.Contains(trait))
            {
                EvaluateImmunity();
            }

            if (isActive)
            {
                TraitActivated?.Invoke(trait);
            }
            else
            {
                TraitDeactivated?.Invoke(trait);
            }
        }

        /// <summary>
        /// The map is cleared first, so every trait's first SetTraitActive raises an event.
        /// Continuous traits work out their own state; the others start at IsInitiallyActive.
        /// </summary>
        public void EvaluateTraits()
        {
            BuildAllTraitsList();
            isActiveByTrait.Clear();
            foreach (var trait in AllTraits)
            {
                trait.RegisterExtraTriggers(game, this);
                if (trait is IContinuousTrait continuousTrait)
                {
                    continuousTrait.Evaluate(game, this);
                }
                else
                {
                    SetTraitActive(trait, trait.IsInitiallyActive);
                }
            }
        }

        /// <summary>
        /// The enemy is immune if any immunity trait that has an entry is active. Traits not yet
        /// evaluated are skipped, since EvaluateTraits triggers this part-way through its loop.
        /// </summary>
        void EvaluateImmunity()
        {
            var isImmuneRightNow = immunityTraits
                .Where(trait => isActiveByTrait.ContainsKey(trait))
                .Any(trait => isActiveByTrait[trait]);

            SetVulnerability(!isImmuneRightNow);
        }

        /// <summary>
        /// Events fire only on an actual change of vulnerability.
        /// </summary>
        void SetVulnerability(bool isVulnerable)
        {
            if (isVulnerable == IsVulnerable)
            {
                return;
            }

            IsVulnerable = isVulnerable;

            if (isVulnerable)
            {
                BecameVulnerable?.Invoke();
            }
            else
            {
                BecameImmune?.Invoke();
            }
        }

        /// <summary>
        /// Must be called before EvaluateTraits for the trait to enter AllTraits and the activation
        /// map; SpawnEnemy keeps that order.
        /// </summary>
        public void AddImmuneTrait(Trait trait)
        {
            immunityTraits.Add(trait);
        }

        /// <summary>
        /// Raises the event, waits 0.6 s, then fires every on-cantrip trait without reading its
        /// active flag.
        /// </summary>
        public IEnumerator TriggerOnCantripTraits(Vector2Int direction)
        {
            SparkTraitTriggered?.Invoke();
            yield return CachedWaits.WaitForSeconds(0.6f);
            foreach (var trait in onCantripTraits)
            {
                trait.Trigger(game, this, direction);
            }
        }
    }
}
