/*
 * Holds the game's shared constants as enums: packed colour values used as voxel colours and as
 * seed states and modifiers, level, screen and cell state codes, win and loss reasons passed as
 * CallData, and constants and state codes for buckyfiber, jumping cancer, circuits and membranes.
 * Levels cast them to int before writing them into cells or comparing them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace GameOfDeath
{
    /// <summary>
    /// Values are packed colour ints as stored in voxel.color, cellState and cellModifier, so a
    /// name is only as distinct as its number. Names that share a value are treated as one by any
    /// comparison or count, and ToString on such a value gives only one of the names.
    /// </summary>
    public enum CellColors
    {
        // base colors
        Null = 0,

        Black = -16777216,
        Red1 = -14745600,
        Red2 = -12648448,
        Red3 = -10551296,
        Red4 = -8454144,
        Red5 = -6356992,
        Red6 = -4259840,
        Red7 = -2162688,
        Red8 = -65536,
        Green1 = -16769280,
        Green2 = -16761088,
        Green3 = -16752896,
        Green4 = -16744704,
        Green5 = -16736512,
        Green6 = -16728320,
        Green7 = -16720128,
        Green8 = -16711936,
        Blue1 = -16777185,
        Blue2 = -16777153,
        Blue3 = -16777121,
        Blue4 = -16777089,
        Blue5 = -16777057,
        Blue6 = -16777025,
        Blue7 = -16776993,
        Blue8 = -16776961,
        Cyan1 = -16769249,
        Cyan2 = -16761025,
        Cyan3 = -16752801,
        Cyan4 = -16744577,
        Cyan5 = -16736353,
        Cyan6 = -16728129,
        Cyan7 = -16719905,
        Cyan8 = -16711681,
        Yellow1 = -14737664,
        Yellow2 = -12632320,
        Yellow3 = -10526976,
        Yellow4 = -8421632,
        Yellow5 = -6316288,
        Yellow6 = -4210944,
        Yellow7 = -2105600,
        Yellow8 = -256,
        Purple1 = -14745569,
        Purple2 = -12648385,
        Purple3 = -10551201,
        Purple4 = -8454017,
        Purple5 = -6356833,
        Purple6 = -4259649,
        Purple7 = -2162465,
        Purple8 = -65281,
        Gray1 = -14737633,
        Gray2 = -12632257,
        Gray3 = -10526881,
        Gray4 = -8421505,
        Gray5 = -6316129,
        Gray6 = -4210753,
        Gray7 = -2105377,
        /// <summary>
        /// Gray8, White and BuckyfiberGrowing all equal -1.
        /// </summary>
        Gray8 = -1,
        White = -1,
        DarkPurple1   = -14286840,
        DarkPurple2   = -13631478,
        DarkPurple3   = -12976115,
        DarkPurple4   = -12451826,
        DarkPurple5   = -11862000,
        HotPixel1     = -8781567,
        HotPixel2     = -7929599,
        HotPixel3     = -6946559,
        HotPixel4     = -5963519,
        HotPixel5     = -4980479,
        HotPixel6     = -3932160,
        HotPixel7     = -2883584,
        HotPixel8     = -524031,
        GrowPixel     = -3800833,

        // derived colors (alpha values)
        RedAcid       = -2130708992,
        RedAlpha88    = -2130771968,
        RedAlpha44    = 1090453504,
        WhiteAlphaCC  = -855638017,
        WhiteAlphaAA  = -1426063361,
        WhiteAlpha88  = -2130706433,
        WhiteAlpha66  = 1627389951,
        WhiteAlpha44  = 1090519039,
        WhiteAlpha22  = 553648127,
        WhiteAlpha11  = 285212671,
        WhiteAlpha08  = 150994943,
        WhiteAlpha04  = 83886079,
        YellowAlphaAA = -1426063616,

        Gray          = -7829368,
        GrayAlpha88   = -2004318072,
        GrayAlpha44   = 1149798536,
        GrayAlpha22   = 579373192,

        Cursor        = -7674625,
        Cursor88      = -2004163329,
        Cursor44      = 1149953279,
        Cursor22      = 579527935,
        Cursor11      = 294315263,

        AcidLight     = -1325400256,

        /// <summary>
        /// GreenSeedStart equals Black, DudSeedEnd and JumpingMatureStart, so counting seeds in the
        /// JumpingMatureStart state counts green seeds in their start state.
        /// </summary>
        GreenSeedStart  = -16777216,
        GreenSeedStart2 = -15663104,
        GreenSeedStart3 = -14548992,
        GreenSeedStart4 = -13434880,
        /// <summary>
        /// GreenSeedEnd shares -65536 with Red8, RedGermGlow, RedGermCenter and CircuitHot.
        /// </summary>
        GreenSeedEnd  = -65536,
        GreenGermCenter = -2130771968,
        GreenGermTrail  = 1090453504,
        BlueGermGlow    = -14810881,
        BlueGermCenter  = -16760065,
        RedGermGlow   = -65536,
        RedGermCenter = -65536,
        RedGermLight  = -61167,
        Membrane      = 301912180,
        MembraneAntibody = 1157550288,
        MembraneAntibodyKiller = -16711936,
        DudSeedStartSlowly = -14540254,
        DudSeedStart  = -15658735,
        DudSeedEnd    = -16777216,
        DaisySeedStart    =  1727987712,
        DaisySeedEnd      = -256,
        DaisySeedDudStart = -16777063,
        DaisySeedDudEnd   = -6710785,

        /// <summary>
        /// JumpingGrowing and JumpingStartSlowly have the same value, so FillTinySeedPod's shell-3
        /// seeds and FillBud's slow buds start identically.
        /// </summary>
        JumpingGrowing  = -14548958,
        JumpingMature   = -12582848,
        JumpingStart      = -12320700,
        JumpingStartQuickly   = -1179410,
        JumpingStartSlowly    = -14548958,
        JumpingStartVerySlowly = -16711680,
        JumpingEnd        = -65281,

        JumpingMatureStart = -16777216,
        JumpingMatureEnd = -16764160,
        JumpingForming  = -10526787,
        JumpingFormingGerms  = -44081219,
        Corrosion1 = 89456640,
        Corrosion2 = -7864320,
        Corrosion3 = -6737152,
        Corrosion4 = -4500208,
        Corrosion5 = -2263274,
        Corrosion6 = -30695,
        Corrosion7 = -26334,

        BuckyfiberGrowing = -1,
        BuckyfiberMature = -1431655681,
        BuckyfiberAntibody = -1722460673,
        BuckyfiberGerm = -1711341568,
        BuckyfiberSeedStart = -10066330,
	    BuckyfiberSeedEnd = -7829249,
        BuckyfiberPopping = -30720,

        TCellCold = -8947713,
        TCellHot  = -11184641,
        
        /// <summary>
        /// CircuitNormal, CircuitSpike, RedAlpha44 and GreenGermTrail share one value, as do
        /// CircuitStructure and CircuitSeedEnd.
        /// </summary>
        CircuitNormal              = 1090453504,
	    CircuitWarm                = -1593901056,
	    CircuitHot                 = -65536,
	    CircuitMelting             = -32768,
	    CircuitStructureMelting        = 1157595136,
	    CircuitMeltingKnockout     = 16744448,
	    CircuitStructure          =  150929544,

	    CircuitSmouldering      =  872362752,
        CircuitSmoulderingKnockout   = 872349696,
        CircuitSpike            = 1090453504,
        CircuitSpikeLight       = -2130739072,

	    CircuitSeedStart           = -1862270977,
	    CircuitSeedEnd             = 150929544,
        CthuluSeedStart            = 561477546,
        CthuluSeedEnd              = 544700330
    }

    public enum CellLevelStates
    {
        Loading,
        Playing,
        Simulating,
        Frozen
    }

    /// <summary>
    /// Members take implicit values from 0 in order, so adding one in the middle renumbers the
    /// rest. Tut4Done is the reason the tutorial level reports on a win.
    /// </summary>
    public enum CellLevelWonReason
    {
        None,
        ContainedAdequately,
        ProtectedAdequately,
        Tut4Done,
        Lev2Done,
        Lev5Done,
        Lev6Done,
        Lev8Done,
        Lev10Done,
        Lev11Done,
        Lev12Done,
        Lev13Done,
        Lev15Done
    }

    /// <summary>
    /// None is 0; the tutorial level reports MembraneFailed and CancerOverrun.
    /// </summary>
    public enum CellLevelLostReason
    {
        None,
        MembraneFailed,
        CancerOverrun,
        SeedOverrun,
        CircuitOverrun
    }

    /// <summary>
    /// Implicit values from 0; the tutorial switches between Help and Playing while its intro runs.
    /// </summary>
    public enum CellScreens
    {
        Transitioning,
        LoadingLevel,
        NewGame,
        Error,
        Playing,
        MainMenu,
        GameOver,
        Exit,
        YouWin,
        ReturnToMainMenu,
        Credits,
        Instructions,
        LoadScreen,
        Help,

        CS01,
        CS02,
        CS03,
        CS04,
        CS05,
        CS06,
        CS07,
        CS08,
        CS09,
        CS10,
        CS11,
        CS12,
        CS13,
        CS14
    }

    public enum CellStates
    {
        Null = 0,
        InertTumor = 1,
        BuddingTumor = 2,
        GrowingTumor = 3
    }

}

/// <summary>
/// Enums in the global namespace used as named integer constants; each use needs an int cast.
/// </summary>
public enum BuckyfiberConstants
{
    FragThreshold = 130
}

/// <summary>
/// Growing, Mature and Budding take 0, 1 and 2, and Forming is set far apart from them. The
/// tutorial writes Budding into budChanges.cellState.
/// </summary>
public enum JumpingCancerStates
{
    Growing,
    Mature,
    Budding,
    Forming = 1111123
}

public enum CircuitModifiers
{
    Normal,
    Joint = 128
}

public enum CircuitConstants
{
    baseAlpha = 64,      // 0b01000000
    overheatAlpha = 151, // 0b10010111
    chargeThreshold = 150,
    StartMelting = 35,
    chargeSpeed = 3
}

/// <summary>
/// Each value is a distinct single bit (Normal is 32, listed first but not the lowest), so states
/// can be combined and tested with bitwise operators.
/// </summary>
public enum CircuitStates
{
    Normal = 32,
    Fading = 1,
    Blocked = 2,
    Melting = 4,
    Structure = 8,
    MeltingInert = 16,
    Smouldering = 64,
    Seeding = 128,
    Singed = 256
}

/// <summary>
/// Normal is 0 and is the state FillMembrane writes.
/// </summary>
public enum MembraneStates
{
    Normal = 0,
    Antibody = 9998765,
    AntibodyKiller = 2,
    Juice = 3,
    JuiceAntibody = 4
}

/// <summary>
/// Single-bit values from 1 to 32, so they can be combined as flags.
/// </summary>
public enum BuckyfiberStates
{
    Growing = 1,
    Mature = 2,
    Antibody = 4,
    Germ = 8,
    Charged = 16,
    Popping = 32
}

/// <summary>
/// Brush view layers: views are sorted by Layer and write in that order, so Over draws after
/// the cells' own floor.
/// </summary>
public enum ViewFloors
{
    Cell = 0,
    Over = 1000
}
