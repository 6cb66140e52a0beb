/*
 * Enumerations for the core: card upgrades, hero rules as bit flags, shop price units, game types,
 * enemy affinities and splash kinds.
 */
using System;

namespace Pawnbarian.Core
{
    /// <summary>
    /// Saved by name in run saves, so members keep their names.
    /// </summary>
    public enum Upgrade
    {
        Cantrip,
        Shield,
        DiagonalSplash,
        OrthogonalSplash,
        Purify,
    }

    /// <summary>
    /// Each rule is its own bit, so one value can hold several rules at once.
    /// </summary>
    [Flags]
    public enum PlayerRule
    {
        ShogunCharges = 1 << 0,
        BerserkerCharges = 1 << 1,
        CantripAfterTwoKnights = 1 << 2,
        DirectAttacksAreRanged = 1 << 3,
        EveryOtherAttackRanged = 1 << 4,
        SpawnsWards = 1 << 5,
        PromoteOnMovingIntoTopRow = 1 << 6,
        PromoteOnPlayingFirstMove = 1 << 7,
        PromoteOnStartingInTopRow = 1 << 8,
        PromoteOnStartingTurn = 1 << 9,
        PromoteOnThreePromotablesInHand = 1 << 10,
        TurnGoldIntoCrystals = 1 << 11,
    }

    /// <summary>
    /// The currency a shop item's cost is paid in; the host prints Gold as gold and Life as lives.
    /// </summary>
    public enum CostUnit
    {
        Gold,
        Life,
    }

    public enum GameType
    {
        Chess,
        Shogi,
    }

    public enum EnemyAffinity
    {
        None,
    }

    [Flags]
    public enum SplashType
    {
        Blood = 1 << 0,
        Sparks = 1 << 1,
    }
}
