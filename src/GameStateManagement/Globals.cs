/*
 * Holds the game's shared settings as static members of GLOBALS. These include medal bit flags,
 * network and test timing constants, menu titles and scales, camera and avatar defaults, the dance
 * speed table with its index limits, and colour and name arrays indexed by enums. GLOBALS also
 * holds static references to shared services such as the graphics device, content manager and data
 * stores, which start null or unset here, and mutable values such as remembered menu choices.
 * Several arrays work only while they keep the same order and length as an enum or a sibling
 * array. TEXTUREANDSTRING pairs a button texture with a label for rows of help glyphs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Input;
namespace GameStateManagement
{
    class GLOBALS
    {
        /// <summary>
        /// Not a const, unlike the width below, so it can change at run time; it starts at 0.
        /// </summary>
        public static float fLogicalScreenHeight = 0;
        public static string szAlphabet = "abcdefghijklmnopqrstuvwxyz";
        public static string szAllLettersAndDigits = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        /// <summary>
        /// Each medal is one bit, bits 0 to 11, so one uint holds any set of them; (flags &amp;
        /// uiMedalRated100) != 0 tests a single medal.
        /// </summary>
        public const uint uiMedalRated5 = 1 << 0;
        public const uint uiMedalRated20 = 1 << 1;
        public const uint uiMedalRated100 = 1 << 2;
        public const uint uiMedalRated500 = 1 << 3;
        public const uint uiMedalRated1000 = 1 << 4;
        public const uint uiMedalRated5000 = 1 << 5;
        public const uint uiMedalRated10000 = 1 << 6;
        public const uint uiMedalRated50000 = 1 << 7;
        public const uint uiMedalRatedEachCat1 = 1 << 8;
        public const uint uiMedalRatedEachCat5 = 1 << 9;
        public const uint uiMedalRatedEachCat20 = 1 << 10;
        public const uint uiMedalRatedEachCat40 = 1 << 11;
        /// <summary>
        /// 0xFFF covers exactly bits 0 to 11, the twelve flags above, matching uiNumMedals; adding
        /// a medal means changing both.
        /// </summary>
        public const uint uiMedalMask = 0xFFF;
        public const uint uiNumMedals = 12;
        public const uint uiAvatarTransitionTime = 500;
        public const float fAvatarDescFontSize = 0.5f;
        public const float fLogicalScreenWidth = 200;
        /// <summary>
        /// Unset is the value that eRatingCategory's own comment marks invalid, so a placeholder
        /// never names a real category.
        /// </summary>
        public const eRatingCategory PlaceholderRatingCategory = eRatingCategory.Unset;
        public const int iPlaceholderRatingValue = 0; // not 5
        public const uint uiGamerTagLength = 16;
        public const uint uiCommentLength = 128;
        public const int iNumTestAvatarsKindaRandom = 10;
        public const int iNumTestRatingsKindaRandom = 10;
        public const int iNumTestAvatarsTotallyRandom = 1000;
        public const int iNumTestRatingsTotallyRandom = 20;
        public const int iSleepWaitingForDatastores = 200;
        public const int iSleepWaitingForEligibleGamer = 1000;
        public const int iSleepWaitingForSomeoneToJoinSession = 10;
        public const int iNumRecentNetworkConnectionsToTrack = 100;
        public const int iNumRandomDSGamerTagsToSendFromGenericStore = 10;
        public const int iNumRatingsToSendAtOnce = 1000;
        public const uint uiTimeoutWaitForAck = 20000; // 20 seconds
        public const uint uiGamerJoinTimeout = 5000; // how long to wait for remote gamer to join session. needs to be longer for mp dance
        public enum TestDataType
        {
            KindaRandom, // like the user sitting in seattle playing with the game on ihits
            TotallyRandom, // aka for network wars
            RANDOMNAMES, // names drawn from HELPAVATAR's test list
        }

        public enum TestDataInputMechanism
        {
            Filter, // filter command line parameters and load them from a file
        }


        public const int iHousecleaningPercentage = 30; // percentage of ratings that get changed when we do Housekeeping
        public const float fDebugTextX = 0.0f;
        public const float fDebugTextY = -46.0f; // offscreen!!
        public const float fDebugTextSize = 0.25f;
        public const float fDebugTextSpacing = 5.0f;
        public const string szSynchDancersTitle = "Synchronize To Dance Move";
        public const string szDanceScreenTitle = "Start Dance";
        public const string szSynchronizeScreenTitle = "Synchronization";
        public const string szAddAvatarTitle = "Avatars";
        public const string szAddAvatarCount = "How Many?";
        public const string szChooseAvatarDance = "Choose Avatar Dance";
        public const string szChooseAvatar = "Choose An Avatar";
        public const string szChooseRandomDanceMove = "Choose a random dance move";
        public const string szDanceToTheMusic = "Dance To The Music";
        public const string szMusicSources = "Media Sources";
        public const string szMusicCategories = "Categories";
        public const string szMusicGenres = "Genre";
        public const string szMusicAlbums = "Albums";
        public const string szMusicArtists = "Artists";
        public const string szMusicSongs = "Songs";
        public const string szMusicPlaylists = "Playlists";
        public const float fExtraMenuSpaceFactor = 1.2f;
        public const float fHelpGlyphExtraSpacingFactor = 1.2f;
        public const float fStandardHelpGlyphButtonSize = 7.0f;
        public const string szBack = "Go back to previous menu";

        /// <summary>
        /// Shared service references; they start null or default here.
        /// </summary>
        public static TESTSETTINGSMANAGER TestSettingsManager = null;
        public static TESTSETTINGSMANAGER.PARAMS TestParams = null;
        public static TestExecutorComponent TestExecutorComponent = null;
        public static GraphicsDevice GraphicsDevice;
        public static ContentManager ContentManager;
        public static SharedGraphics SharedGraphics;
        public static SharedAnimations SharedAnimations;
        public static DataStoreGeneric DataStoreGeneric = null;
        public static DataStoreUser DataStoreUser = null;
        public static StorageDevice StorageDevice = null;
        public static OPTIONS Options;
        public static GameStateManagementGame Game;
        public static string szTitleName = "Options";
        public static string szDataStoreGeneric = "DataStoreGeneric.glo";
        public static string szOptionsFileName = "Options.txt";
        public static DebugScreenTextComponent g_DebugScreenTextComponent = null;
        public static ErrorComponent g_ErrorComponent = null;
        public static bool bGameEnded = false;
        public static int iLogLevel = 2; // shows up in output window I think

        public static int iMainThreadProcessorAffinity = 1; // cpu #
        public static int iNetworkThreadProcessorAffinity = 1;
        public static int iMediaThreadAffinity = 4;

        /// <summary>
        /// Static initializers run in textual order, so M_PI must stay above DEGTORAD or DEGTORAD
        /// would be computed from 0. Degrees times DEGTORAD gives radians, e.g. 90 × 0.0174533 ≈
        /// 1.5708.
        /// </summary>
        public static float M_PI = 3.141592f;
        public static float DEGTORAD = (float)(M_PI / 180.0);


        public static float fSafeAreaPercentage = 0.8f;

        public static float fHelpTextSize = 0.2f;

        public static float m_fDefaultClipPlaneNear = 0.01f;
        public static float m_fDefaultClipPlaneFar = 10000.0f;
        /// <summary>
        /// The closest and furthest distances bound a range of 10 to 90, which holds the default of
        /// 50.
        /// </summary>
        public static float fClosestDistanceToAvatar = 10.0f;
        public static float fFurthestDistanceToAvatar = 90.0f;
        public static float fDefaultDistanceToAvatar = 50.0f;
        public static float fLowestCameraAngle = 0.015f;
        public static float fLowestCameraY = 2.0f;
        public static float fAvatarBubbleRadius = 8.0f;
        public static float fAvatarArenaWidth = 80.0f;
        public static float fAvatarArenaHeight = 200.0f;

        /// <summary>
        /// Y of 5 is the height the avatar pick screen's camera both sits at and looks at.
        /// </summary>
        public static Vector3 vDefaultCameraFocus = new Vector3(0.0f, 5.0f, 0.0f); // top view of the avatar
        public static Vector3 InitialCameraPosition = new Vector3(0.0f, 7.0f, -35.0f);
        /// <summary>
        /// Vector3 is a struct, so this copies the focus value during static initialization; later
        /// changes to vDefaultCameraFocus don't move InitialCameraInterest, and this line must stay
        /// below it.
        /// </summary>
        public static Vector3 InitialCameraInterest = vDefaultCameraFocus;

        public static readonly int iMaxAvatarsOnScreen = 50;
        public static float fAvatarScale = 6.0f;
        /// <summary>
        /// Parallel to szCameraControlTypesHelpText, three entries each: index i names the mode
        /// whose help text is at index i there.
        /// </summary>
        public static readonly string[] szCameraControlTypes =
        {
            "Orbit",
            "Auto-Orbit",
            "Free Roaming",
        };

        public static readonly string[] szCameraControlTypesHelpText =
        {
            "Camera rotates around center of arena",
            "Camera rotates automatically",
            "First-person style controls",
        };

        public static readonly string szGameName = "Avatar Boogie";

        // dance speed options
        public static readonly int[] iDanceSpeedsCannedMusic = new int[] {
            -100, -90, -80, -70, -60, -50, -40, -30, -20, -10, // zero is 10; every 10 pct is 1 index
            0, 10, 20, 30, 40, 50, 60, 70, 80, 90, 100, // 100% is #20
            110, 120, 130, 140, 150, 160, 170, 180, 190, 200,
        };
        /// <summary>
        /// This index and the zero, maximum and default indices below are tied to the table's step
        /// and range; changing the table shifts all four.
        /// </summary>
        public static readonly int iMaxTrialDanceSpeedCannedIndex = 25; // 150%
        /// <summary>
        /// Must point at the 0 entry of iDanceSpeedsCannedMusic.
        /// </summary>
        public static readonly int iZeroDanceSpeedCannedIndex = 10; // position in above array that is "0%"
        public static readonly int iMaxDanceSpeedCannedIndex = 30; // 200%
        public static readonly int iDefaultDanceSpeedCannedIndex = 20; // 100%

        /// <summary>
        /// Custom speeds use the canned table's range of -100 to 200, its 150 trial cap, its 100
        /// default and its step of 10, but expressed directly in percent instead of as indices.
        /// </summary>
        public static readonly int iDefaultDanceSpeedCustom = 100;
        public static readonly int iMinDanceSpeedCustom = -100;
        public static readonly int iMaxDanceSpeedCustom = 200;
        public static readonly int iMaxTrialDanceSpeedCustom = 150;
        public static readonly int iCustomDanceSpeedGranularity = 10;

        public static Vector2 vSpeedBarSize = new Vector2(50, 10);
        public static Color cSpeedBarBackground = new Color(255, 255, 255, 128);
        public enum PictureMode
        {
            Default,
            Black,
            Red,
            Orange,
            Yellow,
            Green,
            Blue,
            Purple,
            Gray,
            MAX,
        }

        /// <summary>
        /// Indexed by (int)PictureMode: ten colours for the ten enum values including MAX, so the
        /// order here must follow the enum.
        /// </summary>
        public static readonly Color[] PictureModeColors = new Color[]
        {
            Color.Black,
            Color.Black, // black default
            Color.Red,
            Color.Orange,
            Color.Yellow,
            Color.Green,
            Color.Blue,
            Color.Purple,
            Color.Gray,
            Color.Black, // mask for video is black and for some reason doesn't set when game launches
        };

        public static string szRealNameForDefault = "Dance Floor";
        public static readonly string szRandomAvatarName = "Random";

        public static readonly int iAssumedBones = 71;

        //monochrome color
        public static readonly Color MenuColorUnselected = Color.White;
        public static readonly Color MenuColorUnselectedDisabled = Color.Gray;
        public static readonly Color MenuColorSelected = Color.Red;
        public static readonly Color MenuColorSelectedDisabled = Color.DarkRed;


        public static readonly int iNumTrialSongs = 2;

        public static readonly float fMenuScaleAddForSelected = 0.1f; // intentionally outside safearea: we want to give more room for text....
        public static readonly float fLoadingScreenScale = 0.2f;
        public static readonly float fMainDanceMenuScale = 0.25f;
        public static readonly float fDanceChoicesMenuScale = 0.25f;
        /// <summary>
        /// Passed as the menu scale to MenuScreen by AddAvatarPickAvatar's constructor.
        /// </summary>
        public static readonly float fAddAvatarMenuScale = 0.25f;
        public static readonly float fPopupChoicesMenuScale = 0.25f;
        public static readonly float fSettingsMenuScale = 0.2f;
        public static readonly float fBrowseMusicScale = 0.2f;
        public static readonly Vector2 vMenuShadowOffset = new Vector2(0.25f, 0.25f);
        public static readonly float fTitleMenuScale = 0.4f;
        public static readonly float fMessageBoxScale = 0.3f;
        public static readonly int iDefaultScrollWindowSize = 11;

        /// <summary>
        /// Plain mutable statics, so any change lasts for the rest of the run; the count choice
        /// starts at -1 while the initial count is 5.
        /// </summary>
        public static int iLastAvatarAddChoice = 0;
        public static int iLastAvatarAddDanceChoice = 0;
        public static int iLastAvatarCountChoice = -1;
        public static int iInitialAvatarCountChoice = 5;

        public static float fMediaPlayerVolume = 0.55f;
        public static double fDefaultMenuDelayLR = 250;

        public static readonly Vector2 vLargeAvatarCount = new Vector2(0, 0);
        public static readonly float fLargeAvatarCountSize = 1.4f;


        public static readonly Vector3
            vStandingAvatarOffset = new Vector3(0, 0.35f, 0.0f);

        /// <summary>
        /// AddAvatarPickAvatar switches the ScreenManager to 60 while it is active and puts this
        /// value back when it selects or bails out.
        /// </summary>
        public static int iDefaultAutoRepeatFrequency = 3; // higher is slower, lower is faster.

        public static readonly string szAnimationContentRootPath = "AnimationDataCustom";
        public static readonly string szDanceFloorScenePath = @"Content\SceneLists\";
        /// <summary>
        /// File names paired by index with szDanceFloorNames; both hold three entries and must be
        /// reordered together. szDanceFloorScenePath ends in a backslash, so a name can follow it
        /// directly.
        /// </summary>
        public static readonly string[] szDanceFloors =
        {
            "DanceFloor.xml",
            "Street.xml",
            "OutDoors.xml",
        };

        public static readonly string[] szDanceFloorNames = new string[]
    {
        "Dance Heaven",
        "Mean Streetz",
        "The Great Outdoors",
    };

        public static int iVolumeThreshholdMin = 1;
        public static int iVolumeThreshholdMax = 30;
        public static int iVolumeThreshholdLowDefault = 0;
        public static int iVolumeThreshholdHighDefault = 10;
        /// <summary>
        /// The avatar pick screen's own field of view of 20 falls inside this range of 15 to 60.
        /// </summary>
        public static int iFieldOfViewMin = 15;
        public static int iFieldOfViewMax = 60;
        public static int iNumberOfAvatarsOnScreen = 1;

        public static readonly Vector2 vLogo = new Vector2(55, -43);
        public static readonly float fLogoSize = 50;

        public static string szOptionsMenuName = "Options";
        public static string szCreatingAvatars = "Creating Avatars";

        public static int iShowCreatingAvatarsScreenThreshhold = 5;

        /// <summary>
        /// Built from szGameName, which is declared above, so the name is already set when this
        /// static string is formed.
        /// </summary>
        public static string szGuideWarning =
            "You are playing custom music via the\nXbox 360 Guide. You can't play\n" + szGameName + "'s music while doing this.\nBring up the Xbox 360 Guide and stop\ncustom music playback to enable playback\nof " + szGameName + "'s music tracks.";

        //
        // Allow a little buffer between the theoretical range of the gamepad
        // and the dead zone value, in case the user could never quite
        // produce a large enough input to get to the dead zone.
        //
        public static float fDeadZone = 0.5f;

        public enum eGender
        {
            Female,
            Male,
            All,
            Unset,
        }
        /// <summary>
        /// Names Female, Male and All in enum order; eGender.Unset has no entry here.
        /// </summary>
        public static string[] szGenders =
        {
            "Female",
            "Male",
            "All",
        };
        #region Various helper methods

        /// <summary>
        /// Looks up the name by the enum's integer value, so it depends on szRatingCategories
        /// following eRatingCategory's order.
        /// </summary>
        string ToString(eRatingCategory cat)
        {
            return szRatingCategories[(int)cat];
        }
        #endregion

        /// <summary>
        /// Six real categories come first, then MAX, which equals their count, then Unset; only the
        /// first six have names in szRatingCategories.
        /// </summary>
        public enum eRatingCategory
        {
            Hottest,
            WhiteTrash,
            CoolestDuds,
            TackiestClothes,
            MostWholesome,
            MostEvil,
            MAX,
            Unset, // invalid value only used for initalization
        }

        public static string[] szRatingCategories =
        {
            "Hottest",
            "Most White Trash",
            "Coolest Duds",
            "Tackiest Clothes",
            "Most Wholesome-Looking",
            "Most Evil-Looking",
        };
    }

    /// <summary>
    /// Holds a texture and a label together by value; AddAvatarPickAvatar.DrawHelp builds a list of
    /// these for HELPER.DrawHelpGlyphs.
    /// </summary>
    struct TEXTUREANDSTRING
    {
        public Texture2D tex;
        public string sz;

        public TEXTUREANDSTRING(Texture2D p_tex, string p_sz)
        {
            tex = p_tex;
            sz = p_sz;
        }
    }
}
