/*
 * Holds the player's run state (lives, shields, moves, gold, charges and the Decklist, Deck, Hand
 * and Discarded piles) and drives the player's side of fighting and shopping. ProcessFightingTurn
 * starts StartFightingTurn, which grants moves and draws a hand. It then waits until input closes
 * and mid-turn triggers are done, and EndFightingTurn clears moves and discards the hand. PlayCard
 * sends each play to PlayFightingMove or PlayShopMove; a fighting play resolves attacks and
 * splash, checks for a win, discards the card, and then either cantrips or spends a move. Spending
 * the last move closes input and ends the wait. Charges serve two rules: ShogunCharges earns them
 * on kills and spends them in one burst through ConsumeCharges, while BerserkerCharges earns them
 * from damage and spends one per cantrip. State changes are reported through events.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text;
using UnityEngine;
using Goodies;

namespace Pawnbarian.Core
{
    public class Player : Unit
    {
        /// <summary>
        /// Piece id compared with the played card and with hand cards by the CantripAfterTwoKnights
        /// rule in TryTriggerKnightPower.
        /// </summary>
        private const string knightId = "Piece/ChessKnight";
        
        /// <summary>
        /// Saved run state passed to the constructor; null there means a fresh run, otherwise
        /// totals, lives, gold and card upgrades are restored from it.
        /// </summary>
        private Game.RunSaveData runData;
        
        /// <summary>
        /// True from ConsumeCharges until the burst has processed its deaths, so kills caused by
        /// the burst do not earn new Shogun charges.
        /// </summary>
        private bool IsSpendingCharges;
        /// <summary>
        /// Set after the first fighting play of a turn and cleared in EndFightingTurn. It is read
        /// before being set, which limits ward spawning and PromoteOnPlayingFirstMove to the first
        /// play.
        /// </summary>
        private bool playedMoveThisTurn;
        /// <summary>
        /// Counts fighting plays this floor; PlayCard raises it after the play resolves,
        /// ResetCharges zeroes it, and its parity drives IsRanged.
        /// </summary>
        private int movesMadeThisFloor;
        /// <summary>
        /// Knights played this turn, counted by TryTriggerKnightPower and zeroed at the end of
        /// StartFightingTurn.
        /// </summary>
        private int playedKnightsCount;
        /// <summary>
        /// Holds the card for the synchronous body of PlayFightingMove; written only through the
        /// CardBeingPlayed setter.
        /// </summary>
        private Card cardBeingPlayed;
        /// <summary>
        /// Offsets added by TriggerGraspMove and resolved together by ProcessGraspMove after the
        /// next play, then cleared; they are also dropped on a win.
        /// </summary>
        private List<Vector2Int> GraspMoves = new List<Vector2Int>();
        
        private Action ChangedMoveCount;
        private Action StartingFightingTurn;
        
        public PlayerType Type { get; }
        public int Lives { get; private set; }
        public int MaxLives { get; private set; }
        public int Shields { get; private set; }
        public int Moves { get; private set; }
        public int Gold { get; private set; }
        public int Charges { get; private set; }
        public int TotalTurns { get; private set; }
        public int TotalKills { get; private set; }
        public int TotalDamageTaken { get; private set; }
        public int TotalDamageShielded { get; private set; }
        
        public List<Card> Decklist { get; }
        public List<Card> Deck { get; private set; }
        public List<Card> Hand { get; }
        public List<Card> Discarded { get; }
        
        public override string Id => Type.Id;
        public bool IsAcceptingInput { get; private set; }
        public bool IsTrapped { get; set; }
        public bool TriggeredCantripThisTurn { get; set; }
        /// <summary>
        /// The counter is read before PlayCard increments it, so the first fighting play of a floor
        /// sees 0 (melee), the second sees 1 (ranged), the third sees 2 (melee), and so on.
        /// </summary>
        public bool IsRanged { get { return Type.HasRule(PlayerRule.EveryOtherAttackRanged) && movesMadeThisFloor % 2 == 1;  } }
        
        private bool isFirstTurn = true;
        
        /// <summary>
        /// Builds the player from its type and, if present, saved run data.
        /// </summary>
        public Player(Game game, PlayerType type, Game.RunSaveData runData) : base(game)
        {
            Type = type;
            
            // Each type card is wrapped in a new Card. Deck is a second list over the same Card
            // objects, so upgrades given to Decklist cards also show on Deck entries.
            Decklist = type.Decklist.Select(card => new Card(card)).ToList();
            Deck = Decklist.ToList();
            Hand = new List<Card>();
            Discarded = new List<Card>();
            
            this.runData = runData;
            
            // Tutorial gold is set first; when runData exists, its saved gold replaces this value
            // below.
            if (game.Dungeon.isTutorial)
            {
                Gold = 10;
            }
            
            // Fresh run: chain level 6 or above starts the player at 2 lives while MaxLives stays
            // at the type's value, for example 2 of 5.
            if (runData == null)
            {
                MaxLives = type.Lives;
                if (game.ChainLevel >= 6)
                {
                    Lives = 2;
                }
                else
                {
                    Lives = MaxLives;
                }
            }
            else
            {
                Gold = runData.gold;
                Lives = runData.lives;
                MaxLives = runData.maxLives;
                TotalKills = runData.totalKills;
                TotalTurns = runData.totalTurns;
                TotalDamageTaken = runData.totalDamageTaken;
                TotalDamageShielded = runData.totalDamageShielded;
                
                // Saved entry i supplies upgrades for Decklist[i], so the saved decklist must have
                // at least as many entries as the type's decklist, in the same order.
                for (int i = 0; i < Decklist.Count; i++)
                {
                    foreach (string upgrade in runData.decklist[i].upgrades)
                    {
                        Upgrade upgradeObj;
                        Enum.TryParse(upgrade, out upgradeObj);
                        
                        Decklist[i].GainUpgrade(upgradeObj);
                    }
                }
            }
        }
        
        public event Action GainedEmptyMaxLife;
        public event Action GainedMaxLife;
        public event Action GainedLife;
        public event Action LostLife;
        public event Action<bool> GainedShield;
        public event Action<Unit, Vector2Int> GotHitInShield;
        public event Action LostShield;
        public event Action GainedMove;
        public event Action LostMove;
        public event Action StartedAcceptingInput;
        public event Action StoppedAcceptingInput;
        public event Action GainedGold;
        public event Action LostGold;
        
        public event Action<Card> DrewSomeCard;
        public event Action<Card> DiscardedSomeCard;
        public event Action<Tile, Vector2Int[]> SplashAttacked;
        
        public event Action GotStuck;
        public event Action GotUnstuck;

        public event Action TriggeredCantrip;
        
        public event Action EndedFightingTurn;
        
        public event Action<Unit, Vector2Int> Grasped;
        public event Action GraspedMoved;
        public event Action GraspedDamaged;
        
        public event Action PromotedCard;
        
        public event Action BoughtUpgrade;
        
        public event Action AvoidedDeath;
        
        public event Action ChangedCharges;
        
        public event Action GotTrapped;
        public event Action GotUntrapped;
        
        public event Action ActivatedAction;
        
        public event Action PurifiedTile;
        
        public event Action<Tile, Tile> ShotArrow;
        
        private Card CardBeingPlayed
        {
            set
            {
                cardBeingPlayed = value;
            }
        }
        
        /// <summary>
        /// Only the Fighting and Shopping states act; in any other state the play is ignored. The
        /// floor counter rises after the play, so IsRanged inside the play reads the count from
        /// before it.
        /// </summary>
        public void PlayCard(Card card, Tile targetTile)
        {
            switch (game.State)
            {
                case Game.GameState.Fighting:
                    PlayFightingMove(card, targetTile);
                    movesMadeThisFloor++;
                    break;
                
                case Game.GameState.Shopping:
                    PlayShopMove(card, targetTile);
                    break;
            }
        }
        
        /// <summary>
        /// Shop plays cost no move and discard nothing. Any unit on the target is hit as a direct
        /// attack with the raw offset, the player moves there, and deaths are processed.
        /// </summary>
        private void PlayShopMove(Card card, Tile targetTile)
        {
            Vector2Int direction = targetTile.Position - Tile.Position;
            targetTile.Unit?.GetAttacked(direction, true);
            
            Move(targetTile);
            
            game.EnemyManager.ProcessDeaths();
        }
        
        /// <summary>
        /// Counts kills only while fighting. A Shogun charge is added unless a charge burst is
        /// currently being spent.
        /// </summary>
        public void KilledEnemy()
        {
            if (game.State != Game.GameState.Fighting)
            {
                return;
            }
            
            TotalKills++;

            if (!Type.HasRule(PlayerRule.ShogunCharges))
            {
                return;
            }

            if (IsSpendingCharges)
            {
                return;
            }
            
            Charges += 1;
            ChangedCharges?.Invoke();
        }
        
        /// <summary>
        /// Needs the Shogun rule and at least one move left; any charge count, including 0, is
        /// allowed. The flag is set before the burst starts so kills it causes are not re-counted.
        /// </summary>
        public void ConsumeCharges()
        {
            if (!Type.HasRule(PlayerRule.ShogunCharges))
            {
                return;
            }

            if (Moves <= 0)
            {
                return;
            }
            
            ActivatedAction?.Invoke();
            
            IsSpendingCharges = true;
            
            game.StartCoroutine(TriggerChargesCoroutine());
        }
        
        /// <summary>
        /// Resolves one fighting play in a fixed order: attack or shot, movement, splash, deaths,
        /// win check, discard, cantrip or move cost, promotions, then queued mid-turn triggers.
        /// </summary>
        private void PlayFightingMove(Card card, Tile targetTile)
        {
            CardBeingPlayed = card;
            
            // The Shield upgrade grants its shield before any attack resolves.
            if (card.HasUpgrade(Upgrade.Shield))
            {
                GainShield();
            }
            
            // Snapshot of the alternating-ranged rule; the direct-attack rule can add to it only
            // when the target holds an enemy.
            bool isRanged = IsRanged;
#pragma warning disable 168
            if (targetTile.Unit is Enemy enemy)
            {
                isRanged |= Type.HasRule(PlayerRule.DirectAttacksAreRanged);
                
                // Each axis is reduced to -1, 0 or 1. A knight jump of (1,2) becomes (1,1) and
                // (-2,0) becomes (-1,0); a 0 axis stays 0 because the clamp yields 0 before the
                // sign is applied.
                Vector2Int direction = targetTile.Position - Tile.Position;
                
                int absoluteX = Mathf.Abs(direction.x);
                int absoluteY = Mathf.Abs(direction.y);
                
                int normalizedX = (int)Mathf.Sign(direction.x) * Mathf.Clamp(absoluteX, 0, 1);
                int normalizedY = (int)Mathf.Sign(direction.y) * Mathf.Clamp(absoluteY, 0, 1);
                direction = new Vector2Int(normalizedX, normalizedY);
                
                enemy.GetAttacked(direction, true);
            }
            
            // From chain level 2, a melee play blights the tile being left. It is added before
            // Move, so it lands on the origin tile.
            if (Tile != null && game.ChainLevel >= 2 && !isRanged)
            {
                Tile.AddBlight(true);
            }
            
            // A ranged play leaves the player in place and only raises ShotArrow; otherwise the
            // player moves onto the target tile.
            if (isRanged)
            {
                ShotArrow?.Invoke(Tile, targetTile);
            }
            else
            {
                Tile oldTile = Tile;
                Move(targetTile);

                if (Type.HasRule(PlayerRule.SpawnsWards))
                {
                    // A ward is left on the tile vacated by the first move of the turn, provided
                    // the player had a tile.
                    if (!playedMoveThisTurn && oldTile != null)
                    {
                        game.EnemyManager.SpawnWard(oldTile);
                    }
                }
            }

            // Both splash upgrades give all neighbors, one gives its own set, and none gives an
            // empty array that skips the event and loop.
            Vector2Int[] directions;
            if (card.HasUpgrade(Upgrade.OrthogonalSplash) && card.HasUpgrade(Upgrade.DiagonalSplash))
            {
                directions = Board.Neighbors;
            }
            else if (card.HasUpgrade(Upgrade.OrthogonalSplash))
            {
                directions = Board.Orthogonals;
            }
            else if (card.HasUpgrade(Upgrade.DiagonalSplash))
            {
                directions = Board.Diagonals;
            }
            else
            {
                directions = new Vector2Int[0];
            }

            if (directions.Length > 0)
            {
                SplashAttacked?.Invoke(targetTile, directions);
            }

            // Splash checks positions around the target, not the player, skips off-board ones, and
            // hits enemies as indirect attacks using the offset as direction.
            foreach (Vector2Int direction in directions)
            {
                Vector2Int position = targetTile.Position + direction;
                if (!game.Board.IsInbounds(position))
                {
                    continue;
                }
            
                if (game.Board[position].Unit is Enemy splashEnemy)
                {
                    splashEnemy.GetAttacked(direction, false);
                }
            }
#pragma warning restore 168
            
            // Deaths from the main and splash attacks are processed together before the win check.
            game.EnemyManager.ProcessDeaths();
            
            // On a win the rest is skipped: the card stays in hand, no move is spent, and pending
            // grasps are dropped.
            if (game.TryTriggerWin())
            {
                GraspMoves.Clear();
                StopAcceptingInput();
                return;
            }
            
            // Demoted before discard so a promotion does not carry into the discard pile.
            card.TryDemote();
            Discard(card);
            
            // Runs after Discard has removed the played card, so the knight upgrades below change
            // only the other knights still in hand.
            TryTriggerKnightPower(card);
            
            // A cantrip play draws instead of spending a move; under the Berserker rule it also
            // spends one charge.
            if (card.HasUpgrade(Upgrade.Cantrip))
            {
                TriggerCantrip();
                ClearCantripIfApplicable(card);
                
                TryTriggerBerserkerPower();
            }
            else
            {
                // Spending the last move closes input, which lets ProcessFightingTurn move toward
                // ending the turn.
                LoseMove();
            }
            
            if (Type.HasRule(PlayerRule.PromoteOnPlayingFirstMove))
            {
                if (!playedMoveThisTurn)
                {
                    TryPromote();
                }
            }
            playedMoveThisTurn = true;

            // Uses the tile after this play; for a ranged play that is the unchanged starting
            // tile.
            if (Type.HasRule(PlayerRule.PromoteOnMovingIntoTopRow))
            {
                if (Tile.Position.y == game.Board.Height - 1)
                {
                    TryPromote();
                }
            }
            
            if (Type.HasRule(PlayerRule.PromoteOnThreePromotablesInHand))
            {
                if (Hand.Count(c => c.piece.promotesTo != null) >= 3)
                {
                    TryPromote();
                }
            }

            CardBeingPlayed = null;

            // The grasp step is queued before the trigger pass starts, so pending grasps resolve
            // within this play's trigger processing.
            game.QueueMidTurnTrigger(ProcessGraspMove());
            game.StartCoroutine(game.ProcessMidTurnTriggers(card.HasUpgrade(Upgrade.Purify)));
        }
        
        /// <summary>
        /// Also zeroes the floor play counter, so the alternating-ranged parity starts on a melee
        /// play again.
        /// </summary>
        public void ResetCharges()
        {
            Charges = 0;
            ChangedCharges?.Invoke();
            
            movesMadeThisFloor = 0;
            ChangedMoveCount?.Invoke();
        }
        
        /// <summary>
        /// Strips upgrades only from cards in Deck, not from the hand or discard pile; those cards
        /// are the same objects as the Decklist entries.
        /// </summary>
        public void ClearUpgrades()
        {
            foreach (Card card in Deck)
            {
                card.LoseAllUpgrades();
            }
        }
        
        /// <summary>
        /// True when any hand card's piece has at least one move from the player's tile; an empty
        /// hand gives false.
        /// </summary>
        private bool PossibleMovesExist()
        {
            return Hand.Select(card => card.piece.PossibleMoves(game.Board, Tile.Position)).Any(moves => moves.Any());
        }
        
        /// <summary>
        /// An empty deck is refilled from the discard pile, shuffled with the game's gameplay
        /// random source. If the discard pile is empty too, Deck[0] throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void DrawFromDeck()
        {
            if (Deck.Count == 0)
            {
                foreach (Card card in Discarded)
                {
                    card.InvokeReshuffled();
                }
                Deck.AddRange(Discarded);
                Deck.Shuffle(game.GameplayRandom);
                Discarded.Clear();
            }
            
            Card cardToDraw = Deck[0];
            Deck.RemoveAt(0);
            
            Draw(cardToDraw);
        }
        
        private void Draw(Card card)
        {
            Hand.Add(card);
            
            DrewSomeCard?.Invoke(card);
            card.InvokeDrawn();
        }
        
        /// <summary>
        /// With addToDiscard false the card leaves the hand without entering any pile, as the shop
        /// hand needs.
        /// </summary>
        private void Discard(Card card, bool addToDiscard = true)
        {
            Hand.Remove(card);
            
            if (addToDiscard)
            {
                Discarded.Add(card);
            }
            card.InvokeDiscarded();
            
            DiscardedSomeCard?.Invoke(card);
        }
        
        /// <summary>
        /// Lives change at once; only the fill-up events are spread over time. A full bar returns
        /// early with no events.
        /// </summary>
        internal void HealAllLives()
        {
            int missingLives = MaxLives - Lives;
            
            if (missingLives == 0)
            {
                return;
            }

            Lives = MaxLives;
            
            game.StartCoroutine(TriggerLifeHealAnimation(missingLives));
        }
        
        /// <summary>
        /// After a 0.5 s pause raises one GainedLife per missing life, 0.1 s apart; 3 missing lives
        /// finish after about 0.8 s.
        /// </summary>
        private IEnumerator TriggerLifeHealAnimation(int missingLives)
        {
            yield return CachedWaits.WaitForSeconds(0.5f);
            
            for (int i = 0; i < missingLives; i++)
            {
                GainedLife?.Invoke();
                yield return CachedWaits.WaitForSeconds(0.1f);
            }
        }
        
        /// <summary>
        /// Draws only while the hand holds fewer than 3 cards; a hand of 2 draws one, a hand of 3
        /// or more draws none. The enemy cantrip traits run as a queued mid-turn trigger.
        /// </summary>
        private void TriggerCantrip()
        {
            if (Hand.Count < 3)
            {
                DrawFromDeck();
            }
            
            TriggeredCantripThisTurn = true;
            
            game.QueueMidTurnTrigger(game.EnemyManager.TriggerOnCantripTraits());
            TriggeredCantrip?.Invoke();
        }
        
        /// <summary>
        /// With the rule, the first knight played in a turn gives Cantrip to the knights still in
        /// hand, and the second removes it again; later knights change nothing.
        /// </summary>
        private void TryTriggerKnightPower(Card playedCard)
        {
            if (!Type.HasRule(PlayerRule.CantripAfterTwoKnights))
            {
                return;
            }
            
            if (playedCard.piece.Id != knightId)
            {
                return;
            }
            
            playedKnightsCount++;
            
            if (playedKnightsCount == 1)
            {
                foreach (Card card in Hand.Where(card => card.piece.Id == knightId))
                {
                    card.GainUpgrade(Upgrade.Cantrip);
                }
            }
            else if (playedKnightsCount == 2)
            {
                foreach (Card card in Hand.Where(card => card.piece.Id == knightId))
                {
                    card.LoseUpgrade(Upgrade.Cantrip);
                }
            }
        }
        
        /// <summary>
        /// When the type's upgrade pool offers Cantrip, the played card keeps it; otherwise it is
        /// removed after this use.
        /// </summary>
        private void ClearCantripIfApplicable(Card card)
        {
            if (Type.UpgradePool.Contains(Upgrade.Cantrip))
                {
                    return;
                }
                
                card.LoseUpgrade(Upgrade.Cantrip);
        }
        
        /// <summary>
        /// Turn-end version over the whole hand; it runs before the hand is discarded so granted
        /// cantrips do not carry into later draws.
        /// </summary>
        private void ClearCantripsIfApplicable()
        {
            if (Type.UpgradePool.Contains(Upgrade.Cantrip))
            {
                return;
            }
            
            foreach (Card card in Hand)
            {
                card.LoseUpgrade(Upgrade.Cantrip);
            }
        }
        
        /// <summary>
        /// Spends one Berserker charge per cantrip, then re-evaluates, so the cantrip that drops
        /// charges to 0 strips Cantrip from the whole hand.
        /// </summary>
        private void TryTriggerBerserkerPower()
        {
            if (!Type.HasRule(PlayerRule.BerserkerCharges))
            {
                return;
            }
            
            Charges -= 1;
            if (Charges < 0)
            {
                Debug.LogError($"Charges fell below 0!");
            }
            
            ChangedCharges?.Invoke();
            
            TryAdjustBerserkerPower();
        }
        
        /// <summary>
        /// While charges are positive, every hand card gains Cantrip; at 0 or below, all lose it.
        /// Called after drawing at turn start and after every Berserker charge change.
        /// </summary>
        private void TryAdjustBerserkerPower()
        {
            if (!Type.HasRule(PlayerRule.BerserkerCharges))
            {
                return;
            }
            
            if (Charges > 0)
            {
                foreach (Card card in Hand)
                {
                    card.GainUpgrade(Upgrade.Cantrip);
                }
            }
            else
            {
                foreach (Card card in Hand)
                {
                    card.LoseUpgrade(Upgrade.Cantrip);
                }
            }
        }
        
        /// <summary>
        /// Source is a board position; the hit direction runs from it to the player. A shield
        /// absorbs the hit whole, so lives drop only with no shields left.
        /// </summary>
        public override void GetAttacked(Vector2Int source, bool isDirectHit)
        {
            Vector2Int direction = Tile.Position - source;
            
            if (Shields > 0)
            {
                GetHitInShield(direction);
            }
            else
            {
                GetDamaged(direction);
            }
        }
        
        /// <summary>
        /// Same routing, but state changes now while events wait for the given coroutine to finish.
        /// </summary>
        public void GetAttacked(Vector2Int source, Coroutine eventDelayCoroutine)
        {
            Vector2Int direction = Tile.Position - source;

            if (Shields > 0)
            {
                GetHitInShield(direction, eventDelayCoroutine);
            }
            else
            {
                GetDamaged(direction, eventDelayCoroutine);
            }
        }
        
        /// <summary>
        /// Raises both values, so the number of missing lives is unchanged.
        /// </summary>
        public void GainMaxLife()
        {
            MaxLives += 1;
            Lives += 1;
            
            GainedMaxLife?.Invoke();
        }

        /// <summary>
        /// Capped: at full lives nothing changes and no event fires.
        /// </summary>
        public void GainLife()
        {
            if (Lives >= MaxLives)
            {
                return;
            }
            
            Lives += 1;
            
            GainedLife?.Invoke();
        }

        /// <summary>
        /// Under the Berserker rule each unshielded hit earns a charge, which can re-grant Cantrip
        /// to the hand.
        /// </summary>
        public override void GetDamaged(Vector2Int direction)
        {
            TotalDamageTaken++;
            LoseLife();
            
            base.GetDamaged(direction);
            
            if (!Type.HasRule(PlayerRule.BerserkerCharges))
            {
                return;
            }
            
            Charges += 1;
            ChangedCharges?.Invoke();
            
            TryAdjustBerserkerPower();
        }
        
        /// <summary>
        /// Lives drop at once; the tutorial rescue, LostLife and Berserker charge wait for the
        /// delay coroutine. During that wait a tutorial player's Lives can read 0.
        /// </summary>
        public void GetDamaged(Vector2Int direction, Coroutine eventDelayCoroutine)
        {
            TotalDamageTaken++;
            Lives -= 1;
            
            game.StartCoroutine(GetDamagedEvents(direction, eventDelayCoroutine));
        }

        private IEnumerator GetDamagedEvents(Vector2Int direction, Coroutine eventDelayCoroutine)
        {
            yield return eventDelayCoroutine;

            base.GetDamaged(direction);
            
            if (Lives <= 0 && game.Dungeon.isTutorial)
            {
                Lives = 1;
                
                AvoidedDeath?.Invoke();
                yield break;
            }
            
            LostLife?.Invoke();
            
            if (!Type.HasRule(PlayerRule.BerserkerCharges))
            {
                yield break;
            }
            
            Charges += 1;
            ChangedCharges?.Invoke();
            
            TryAdjustBerserkerPower();
        }

        /// <summary>
        /// In the tutorial, lives never stay at 0: they are set back to 1 and AvoidedDeath replaces
        /// LostLife.
        /// </summary>
        private void LoseLife()
        {
            Lives -= 1;

            if (Lives <= 0 && game.Dungeon.isTutorial)
            {
                Lives = 1;
                
                AvoidedDeath?.Invoke();
                return;
            }
            
            LostLife?.Invoke();
        }
        
        /// <summary>
        /// Shields stack with no cap; each absorbs one hit and all are cleared at turn start and
        /// when shopping.
        /// </summary>
        public void GainShield(bool withSound = true)
        {
            Shields += 1;
            
            GainedShield?.Invoke(withSound);
        }
        
        private void GetHitInShield(Vector2Int direction)
        {
            TotalDamageShielded++;
            LoseShield();
            
            GotHitInShield?.Invoke(this, direction);
        }
        
        /// <summary>
        /// Shield count and total change at once; the local coroutine raises both events only after
        /// the delay coroutine finishes.
        /// </summary>
        private void GetHitInShield(Vector2Int direction, Coroutine eventDelayCoroutine)
        {
            TotalDamageShielded++;
            Shields -= 1;
            
            game.StartCoroutine(TriggerEvents());

            IEnumerator TriggerEvents()
            {
                yield return eventDelayCoroutine;
                LostShield?.Invoke();
                
                GotHitInShield?.Invoke(this, direction);
            }
        }
        
        private void LoseShield()
        {
            Shields -= 1;
            
            LostShield?.Invoke();
        }
        
        private void GainMove()
        {
            Moves += 1;
            GainedMove?.Invoke();
        }
        
        /// <summary>
        /// Input closes exactly when moves reach 0, which ends the turn wait in ProcessFightingTurn
        /// once triggers are done.
        /// </summary>
        private void LoseMove()
        {
            Moves -= 1;
            LostMove?.Invoke();
            
            if (Moves == 0)
            {
                StopAcceptingInput();
            }
        }
        
        public void PurifyTile()
        {
            Tile.RemoveBlight();
            Tile.RemoveBlight();
            Tile.RemoveBlight();
            
            PurifiedTile?.Invoke();
        }

        /// <summary>
        /// Values are captured before the delay. With MaxLives 3 and Lives 2, three empty slots
        /// appear 0.05 s apart, then two lives fill 0.1 s apart.
        /// </summary>
        public IEnumerator PrepareGame(float delay)
        {
            int maxLives = MaxLives;
            int lives = Lives;
            
            yield return CachedWaits.WaitForSeconds(delay);

            for (int i = 0; i < maxLives; i++)
            {
                GainedEmptyMaxLife?.Invoke();
                yield return CachedWaits.WaitForSeconds(0.05f);
            }
            
            for (int i = 0; i < lives; i++)
            {
                GainedLife?.Invoke();
                yield return CachedWaits.WaitForSeconds(0.1f);
            }
        }
        
        /// <summary>
        /// Runs one fighting turn and returns once the turn has ended; outside the Fighting state
        /// it does nothing.
        /// </summary>
        public IEnumerator ProcessFightingTurn()
        {
            if (game.State != Game.GameState.Fighting)
            {
                yield break;
            }
            
            // This is started without being awaited, so moves and cards are gained over time while
            // input is already open; the turn ends only after it. A loss is raised from inside it.
            var startingTurn = game.StartCoroutine(StartFightingTurn());
            
            // Unity runs a started coroutine up to its first yield before StartCoroutine returns,
            // so a loss from zero lives has already been raised when this check runs.
            if (game.State == Game.GameState.Losing)
            {
                yield break;
            }
            
            StartAcceptingInput();
            
            // Input closes through the last move, SkipTurn, a win or a charge burst; the turn
            // waits for that and for any mid-turn triggers.
            while (IsAcceptingInput || game.IsProcessingMidTurnTriggers)
            {
                yield return null;
            }

            yield return CachedWaits.WaitForSeconds(0.5f);
            yield return startingTurn;
            
            yield return EndFightingTurn();
        }
        
        /// <summary>
        /// Raises GotStuck when no hand card can move from the current tile, otherwise GotUnstuck.
        /// </summary>
        public void CheckForPossibleMoves()
        {
            if (PossibleMovesExist())
            {
                GotUnstuck?.Invoke();
            }
            else
            {
                GotStuck?.Invoke();
            }
        }
        
        /// <summary>
        /// Moves come one per 0.1 s before any card is drawn. The hand size is one lower on the
        /// tutorial's first turn and one lower when trapped, which also frees the player; a size of
        /// 3 with both gives 1 card.
        /// </summary>
        private IEnumerator StartFightingTurn()
        {
            if (Lives <= 0)
            {
                game.TriggerLoss();
                yield break;
            }
            
            TotalTurns++;
            
            StartingFightingTurn?.Invoke();
            
            ClearShields();
            
            for (int i = 0; i < Type.Moves; i++)
            {
                GainMove();
                yield return CachedWaits.WaitForSeconds(0.1f);
            }
            
            int handSize = Type.HandSize;
            if (game.Dungeon.isTutorial)
            {
                if (isFirstTurn)
                {
                    handSize--;
                    isFirstTurn = false;
                }
            }
            if (IsTrapped)
            {
                handSize--;
                
                GetUntrapped();
            }
            
            for (int i = 0; i < handSize; i++)
            {
                DrawFromDeck();
                yield return CachedWaits.WaitForSeconds(0.1f);
            }
            
            // Re-applied after drawing so newly drawn cards match the current Berserker charge.
            TryAdjustBerserkerPower();

            // Each promotion rule that matches promotes one card, so several rules can promote
            // several cards in one turn start.
            if (Type.HasRule(PlayerRule.PromoteOnStartingInTopRow))
            {
                if (Tile.Position.y == game.Board.Height - 1)
                {
                    TryPromote();
                }
            }
            if (Type.HasRule(PlayerRule.PromoteOnStartingTurn))
            {
                TryPromote();
            }
            if (Type.HasRule(PlayerRule.PromoteOnThreePromotablesInHand))
            {
                if (Hand.Count(c => c.piece.promotesTo != null) >= 3)
                {
                    TryPromote();
                }
            }
            
            CheckForPossibleMoves();
            
            // Reset at the end so the knight rule counts from zero each turn.
            playedKnightsCount = 0;
        }
        
        /// <summary>
        /// Moves are drained first, raising LostMove per move and closing input at 0. Cantrips are
        /// stripped before the hand is discarded into Discarded, and GotUnstuck clears any stuck
        /// state.
        /// </summary>
        private IEnumerator EndFightingTurn()
        {
            ClearMoves();
            ClearCantripsIfApplicable();
            TriggeredCantripThisTurn = false;
            playedMoveThisTurn = false;
            
            yield return game.StartCoroutine(ClearHand(true));
            GotUnstuck?.Invoke();
            EndedFightingTurn?.Invoke();
        }
        
        /// <summary>
        /// The shop hand is drawn straight from the type's shopping cards, not the deck, and
        /// cleared without discarding, so those cards never enter the deck piles.
        /// </summary>
        public IEnumerator ProcessShopping()
        {
            GetUntrapped();
            ClearShields();
            
            Move(game.Board.FloorEntranceTile);
            
            foreach (Card card in Type.ShoppingHand)
            {
                Draw(card);
                yield return CachedWaits.WaitForSeconds(0.1f);
            }
            
            StartAcceptingInput();
            
            // Waits until the player reaches the floor exit, or the run exit when the game is not
            // a shop.
            while (Tile != game.Board.FloorExitTile && (Tile != game.Board.RunExitTile || game.IsShop))
            {
                yield return null;
            }
            
            StopAcceptingInput();
            
            yield return game.StartCoroutine(ClearHand(false));
        }
        
        /// <summary>
        /// Uses LoseMove so each lost move raises its event and input closes at 0.
        /// </summary>
        private void ClearMoves()
        {
            while (Moves > 0)
            {
                LoseMove();
            }
        }
        
        public void ClearShields()
        {
            while (Shields > 0)
            {
                LoseShield();
            }
        }
        
        /// <summary>
        /// Rebuilds Deck as a new list in Decklist order without shuffling, raising Reshuffled for
        /// discarded cards and demoting the rebuilt deck.
        /// </summary>
        public void ResetDeck()
        {
            foreach (Card card in Discarded)
            {
                card.InvokeReshuffled();
            }
            
            Deck = Decklist.ToList();
            Discarded.Clear();
            
            foreach (Card card in Deck)
            {
                card.TryDemote();
            }
            foreach (Card card in Discarded)
            {
                card.TryDemote();
            }
        }
        
        /// <summary>
        /// Walks from the end so removing cards does not shift the indexes still to visit; each
        /// discard is 0.1 s apart.
        /// </summary>
        private IEnumerator ClearHand(bool addToDiscard)
        {
            for (int i = Hand.Count - 1; i >= 0; i--)
            {
                Card card = Hand[i];
                Discard(card, addToDiscard);
                yield return CachedWaits.WaitForSeconds(0.1f);
            }
        }
        
        /// <summary>
        /// Ignored when input is closed, outside fighting, or on the tutorial's first floor;
        /// otherwise drains moves, which closes input and ends the turn.
        /// </summary>
        public void SkipTurn()
        {
            if (!IsAcceptingInput)
            {
                return;
            }
            
            if (game.State != Game.GameState.Fighting)
            {
                return;
            }

            if (game.Dungeon.isTutorial && game.FloorIndex == 0)
            {
                return;
            }
            
            while (Moves > 0)
            {
                LoseMove();
            }
        }
        
        public void StartAcceptingInput()
        {
            IsAcceptingInput = true;
            StartedAcceptingInput?.Invoke();
        }
        
        public void StopAcceptingInput()
        {
            IsAcceptingInput = false;
            StoppedAcceptingInput?.Invoke();
        }
        
        /// <summary>
        /// Promotes only the first promotable card in hand order; with none, nothing happens and no
        /// event fires.
        /// </summary>
        private void TryPromote()
        {
            Card card = Hand.FirstOrDefault(c => c.piece.promotesTo != null);
            if (card == null)
            {
                return;
            }
            
            card.Promote();
            PromotedCard?.Invoke();
        }
        
        /// <summary>
        /// Uses a shared builder that is cleared first, then caches the text and clears the dirty
        /// flag so it is not rebuilt until marked dirty again.
        /// </summary>
        protected override string BuildTooltip()
        {
            StringBuilder builder = Strings.NestedStringBuilder;
            builder.Clear();
            
            builder.Append("<style=\"H1\">");
            builder.Append(DisplayName);
            builder.AppendLine("</style>");
            
            builder.Append("<i>");
            builder.Append(FlavorText);
            builder.Append("</i>");
            
            builder.Append("<style=\"Spacer\">");
            builder.Append(RulesText);
            
            tooltipText = builder.ToString();
            isTooltipDirty = false;
            
            return tooltipText;
        }

        public void GainGold(int amount = 1)
        {
            Gold += amount;
            GainedGold?.Invoke();
        }
        
        /// <summary>
        /// No floor is applied here; Gold drops by the full amount.
        /// </summary>
        public void LoseGold(int amount = 1)
        {
            Gold -= amount;
            LostGold?.Invoke();
        }
        
        /// <summary>
        /// Offsets pile up until the next play's queued ProcessGraspMove resolves them together.
        /// </summary>
        public void TriggerGraspMove(Vector2Int direction)
        {
            GraspMoves.Add(direction);
        }
        
        public void InvokeBoughtUpgrade()
        {
            BoughtUpgrade?.Invoke();
        }
        
        public void GetUntrapped()
        {
            if (!IsTrapped)
            {
                return;
            }
            
            IsTrapped = false;
            GotUntrapped?.Invoke();
        }
        
        public void GetTrapped()
        {
            if (IsTrapped)
            {
                return;
            }
            
            IsTrapped = true;
            GotTrapped?.Invoke();
        }

        /// <summary>
        /// A single grasp into an empty or ward square pulls the player one step, for example (0,1)
        /// onto an empty square above. Any other case, including two grasps or an off-board square,
        /// hits the player once per grasp.
        /// </summary>
        private IEnumerator ProcessGraspMove()
        {
            if (GraspMoves.Count == 0)
            {
                yield break;
            }

            yield return CachedWaits.WaitForSeconds(0.25f);

            // Only the first offset decides the target square; it matters only when there is
            // exactly one grasp.
            Vector2Int graspedPosition = Tile.Position + GraspMoves.First();
            
            foreach (Vector2Int graspMove in GraspMoves)
            {
                Grasped?.Invoke(this, graspMove);
            }
            
            bool emptySquare = game.Board.IsInbounds(graspedPosition) && game.Board[graspedPosition].Unit == null;
            bool wardSquare = game.Board.IsInbounds(graspedPosition) && game.Board[graspedPosition].Unit is Enemy {Id: "EnemyType/Ward"};

            if (GraspMoves.Count == 1 && (emptySquare || wardSquare))
            {
                if (wardSquare)
                {
                    // A ward in the way is damaged and deaths processed before the player moves
                    // onto its square.
                    game.Board[graspedPosition].Unit.GetDamaged(Vector2Int.zero);
                    game.EnemyManager.ProcessDeaths();
                }
                
                Move(game.Board[graspedPosition]);
                GraspedMoved?.Invoke();
                
                if (Type.HasRule(PlayerRule.PromoteOnMovingIntoTopRow))
                {
                    if (Tile.Position.y == game.Board.Height - 1)
                    {
                        TryPromote();
                    }
                }
            }
            else
            {
                for (int i = 0; i < GraspMoves.Count; i++)
                {
                    // The source is the grasping square, so the hit direction handed to
                    // GetAttacked is the reverse of the offset.
                    Vector2Int source = Tile.Position + GraspMoves[i];
                    GetAttacked(source, true);
                    GraspedDamaged?.Invoke();

                    yield return CachedWaits.WaitForSeconds(0.1f);
                }
            }
            
            GraspMoves.Clear();
            yield return CachedWaits.WaitForSeconds(0.25f);
        }
        
        /// <summary>
        /// Closes input and marks mid-turn processing, then spends all charges at once. Every burst
        /// promotes and gives a shield; 1 charge splashes diagonals, 2 or more all neighbors, 4 or
        /// more add charges minus 3 shields, and 3 or more cantrip instead of costing a move.
        /// </summary>
        private IEnumerator TriggerChargesCoroutine()
        {
            StopAcceptingInput();
            game.IsProcessingMidTurnTriggers = true;
            
            // Snapshot taken before zeroing. With 5 charges: promote, 1 + 2 = 3 shields, splash
            // all neighbors, then cantrip. With 0: promote, one shield, no splash, and a move is
            // spent.
            int charges = Charges;
            Charges = 0;
            
            yield return CachedWaits.WaitForSeconds(0.1f);
            TryPromote();
            
            yield return CachedWaits.WaitForSeconds(0.1f);
            GainShield();
            if (charges >= 4)
            {
                int extraShields = charges - 3;
                for (int i = 0; i < extraShields; i++)
                {
                    yield return CachedWaits.WaitForSeconds(0.1f);
                    GainShield();
                }
            }
            
            if (charges >= 1)
            {
                yield return CachedWaits.WaitForSeconds(0.1f);
            }

            Vector2Int[] directions;
            if (charges >= 2)
            {
                directions = Board.Neighbors;
            }
            else if (charges >= 1)
            {
                directions = Board.Diagonals;
            }
            else
            {
                directions = new Vector2Int[0];
            }

            if (directions.Length > 0)
            {
                SplashAttacked?.Invoke(Tile, directions);
            }

            foreach (Vector2Int direction in directions)
            {
                Vector2Int position = Tile.Position + direction;
                if (!game.Board.IsInbounds(position))
                {
                    continue;
                }
            
                if (game.Board[position].Unit is Enemy enemy)
                {
                    enemy.GetAttacked(direction, false);
                }
            }
            
            game.EnemyManager.ProcessDeaths();
            
            // Cleared only after deaths are processed so kills from this burst do not refill
            // charges.
            IsSpendingCharges = false;
            
            // On a win the mid-turn flag is cleared here and input stays closed; no move is spent.
            if (game.TryTriggerWin())
            {
                GraspMoves.Clear();
                game.IsProcessingMidTurnTriggers = false;
                yield break;
            }
            
            if (charges >= 3)
            {
                yield return CachedWaits.WaitForSeconds(0.1f);
                TriggerCantrip();
            }
            else
            {
                LoseMove();
            }
            
            yield return CachedWaits.WaitForSeconds(0.1f);
            
            // Input reopens once the burst is over, while moves are left.
            if (Moves > 0)
            {
                StartAcceptingInput();
            }
            
            // Grasps pending from the burst resolve in a new trigger pass, as after a card play.
            game.QueueMidTurnTrigger(ProcessGraspMove());
            game.StartCoroutine(game.ProcessMidTurnTriggers(false));
            
            // Charges were already zeroed at the start; observers are notified only after the
            // burst completes.
            ChangedCharges?.Invoke();
        }
    }
}
