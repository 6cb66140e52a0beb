namespace Pawnbarian
{
    /// <summary>
    /// The screen, or the dungeon run, that a restarted game opens on.
    /// </summary>
    public enum RestartTarget
    {
        MainMenu,
        CharacterSelect,
        DungeonSelect,
        Dungeon,
    }
}
