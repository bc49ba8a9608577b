/*
 * Declares the named constants shared across the game: achievement identifiers, cell densities,
 * collision kinds, input devices, entity types, network data tags, game and menu modes, render
 * layers, server stages and unlockables. Each member is given an explicit number, so its value
 * stays fixed if members are reordered.
 */
namespace MeteorMadness
{
    /// <summary>
    /// Values skip 3 and 9, so the eleven members do not form a contiguous range from 0 to 12.
    /// </summary>
    public enum Achievements
    {
        DAMN = 0,
        HALFWAY = 1,
        THE_END = 2,
        FOR_SCIENCE = 4,
        RACER = 5,
        TIMED = 6,
        DO_OVER = 7,
        BLACK_HOLE = 8,
        CLEAN = 10,
        REVERIE = 11,
        MULTIPLAYER = 12
    }

    public enum CellDensity
    {
        DENSITY_LIGHT = 0,
        DENSITY_MEDIUM = 1,
        DENSITY_HEAVY = 2,
        DENSITY_WARPZONE = 3,
        DENSITY_MISC = 4
    }

    public enum CollisionType
    {
        COL_TAKEDMG = 0,
        COL_GIVEDMG = 1,
        COL_SOLID = 2,
        COL_BOUNCE = 3,
        COL_ITEM = 4,
        COL_OTHER = 5
    }

    public enum ControlInput
    {
        CONTROL_GAMEPAD = 0,
        CONTROL_KEYBOARD = 1,
        CONTROL_MOUSE = 2
    }

    public enum EntityBroadcastType
    {
        StateChange = 0,
        Spawn = 1,
        Remove = 2
    }

    /// <summary>
    /// NONE is 0, the default value of an unset field of this type.
    /// </summary>
    public enum EntityExistentialChange
    {
        NONE = 0,
        DESTROY = 1
    }

    public enum EntityType
    {
        SmallMeteor = 0,
        MediumMeteor = 1,
        LargeMeteor = 2,
        BoostItemSmall = 3,
        BoostItemFill = 4,
        BlackHole = 5,
        Comet = 6,
        SpikeBall = 7
    }

    public enum GameMode
    {
        GAME_ARCADE = 0,
        GAME_PRACTICE = 1,
        GAME_MULTI = 2,
        GAME_AUTO = 3,
        GAME_UNCHAINED = 4,
        GAME_HARD = 5
    }

    public enum HighScoreMode
    {
        MODE_ENTER = 0,
        MODE_SHOW = 1
    }

    public enum LobbyMenuMode
    {
        Create = 0,
        Browse = 1,
        Wait = 2,
        DirectConnect = 3
    }

    /// <summary>
    /// The single member has the value 6, not 0, so a default-initialised MessageIndex matches no
    /// named member.
    /// </summary>
    public enum MessageIndex
    {
        MESSAGE_DISCONNECT = 6
    }

    /// <summary>
    /// Contiguous from 0 to 10, one tag for each kind of data.
    /// </summary>
    public enum NetDataFormat
    {
        PlayerData = 0,
        EntityMove = 1,
        DumpCell = 2,
        EntityDestroy = 3,
        ControlData = 4,
        ReadySignal = 5,
        StartGameSignal = 6,
        StartRaceSignal = 7,
        FinishRaceSignal = 8,
        EndGameSignal = 9,
        PlayerPositionUpdate = 10
    }

    /// <summary>
    /// Numbers rise from background to foreground.
    /// </summary>
    public enum RenderLayer
    {
        LAYER_BG = 0,
        LAYER_MID = 1,
        LAYER_FG = 2
    }

    /// <summary>
    /// Members are numbered in the order of the stages they name: waiting for a client, waiting to
    /// start, then running.
    /// </summary>
    public enum ServerMode
    {
        WAIT_FOR_CLIENT = 0,
        WAIT_TO_START = 1,
        RUNNING = 2
    }

    public enum Unlockable
    {
        UNLOCKABLE_VERSUS_MODE = 0,
        UNLOCKABLE_GAME_CREDITS = 1,
        UNLOCKABLE_GAMEMODE_UNCHAINED = 2,
        UNLOCKABLE_FREEPLAY = 3
    }
}
