/*
 * Small shared enums and plain data structs used across the game's screens: menu visibility and
 * screen transition states, network session roles, input and camera modes, dance and animation
 * states, credit lines, background bitmaps, text items and font choices. None of them carry
 * behaviour, so they only bundle values passed between other classes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameStateManagement
{
    internal struct MenuVisibility
    {
        public MenuVisibilityState state;
        public bool bVisible;
        public float fMenuAlpha;
    }

    internal enum NETWORKSTATE
    {
        WaitingForJoin,
        PlayerJoined,
        SessionEnded
    }
    internal enum NETWORKTYPE
    {
        Host,
        Client
    }

    internal enum InputMode
    {
        Camera,
        Pointer
    }

    public enum FRAMEADVANCECOMMAND
    {
        DoNothing,
        Forward,
        Backward
    }

    public enum AnimationSource
    {
        Preset,
        Custom,
    }
    internal struct CREDITLINE
    {
        public string sz;
        public eFontJustification eJust;
        public float fSize;
    }
    internal struct CREDITSETTINGS
    {
        public float fDefaultFontSize;
        public float fLineSpacing;
        public float fScrollPerSecond;
    }
    internal enum DanceState
    {
        Uninitialized,
        WaitingForPlay,
        WaitingForLoudness,
        Dancing,
        Paused,
        Yawning,
        /// <summary>
        /// Enum values run from 0, so MAX equals the number of states before it, 6, and can size
        /// arrays or bound loops over them.
        /// </summary>
        MAX
    }
    internal enum AnimationType
    {
        PingPong,
        Looping,
    }

    internal enum CameraControlType
    {
        OrbitManual,
        OrbitAuto,
        FreeRoam,
        /// <summary>
        /// MAX here equals 3, the number of camera control types listed before it.
        /// </summary>
        MAX
    }
    internal enum AutoOrbitDirection
    {
        Right,
        Left
    }

    internal enum DATASTORETYPE
    {
        DataStoreUser,
        DataStoreGeneric,
    }

    // Used to store whatever we've read in from the background xml
    internal struct BITMAPITEM
    {
        public Texture2D tex;
        public string szName;
        public Vector2 vPos;
        public float fSize;
    }

    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }

    /// <summary>
    /// MonoGame has no reference rasteriser: every type makes the same hardware device.
    /// </summary>
    public enum GDMTTYPE
    {
        Hal,
        /// <summary>
        /// Because RefRast and XBOX360 share Hal's value, a switch over this enum can use only one
        /// of the three as a case label; duplicates do not compile.
        /// </summary>
        RefRast = Hal,
        XBOX360 = Hal,
    }

    /// <summary>
    /// Like CREDITLINE, this holds a string with a size and justification, and it adds a position
    /// and a font choice.
    /// </summary>
    internal struct TEXTITEM
    {
        public Vector2 vPos;
        public float fSize;
        public eFonts font;
        public eFontJustification eJust;
        public string szText;        
    }

    public enum eFontJustification
    {
        Center,
        Left
    }

    public enum eFonts
    {
        Miramonte_Bold,
        Gamefont,
        /// <summary>
        /// MAX equals 2, the number of fonts listed before it.
        /// </summary>
        MAX
    }
}
