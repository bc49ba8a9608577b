using Microsoft.Xna.Framework.Content;

/// <summary>
/// A library containing entities used by a specific level.  This is used internally by the game to get an approximate
/// size of all entities that will be loaded at the start of a level, before they are actually loaded.  This allows for a single soft 
/// loading screen, rather than many abrupt pauses throughout the level cycle.
/// </summary>
public class LevelUsedEntityTypes
{
    /// <summary>
    /// Each flag marks that a level uses that entity type, so its assets can be loaded at the start
    /// during one loading screen.
    /// </summary>
    private bool smallMeteor;
    public bool SmallMeteor
    {
        get { return smallMeteor; }
        set { smallMeteor = value; }
    }
    
    private bool mediumMeteor;
    public bool MediumMeteor
    {
        get { return mediumMeteor; }
        set { mediumMeteor = value; }
    }

    private bool largeMeteor;
    public bool LargeMeteor
    {
        get { return largeMeteor; }
        set { largeMeteor = value; }
    }

    private bool boostItemSmall;
    public bool BoostItemSmall
    {
        get { return boostItemSmall; }
        set { boostItemSmall = value; }
    }

    private bool boostItemFill;
    public bool BoostItemFill
    {
        get { return boostItemFill; }
        set { boostItemFill = value; }
    }

    private bool blackHole;
    public bool BlackHole
    {
        get { return blackHole; }
        set { blackHole = value; }
    }

    private bool comet;
    public bool Comet
    {
        get { return comet; }
        set { comet = value; }
    }

}
