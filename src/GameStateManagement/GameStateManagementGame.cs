#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
#endregion


namespace GameStateManagement
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class GameStateManagementGame : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManagerManager m_GDMManager;

        ScreenManager m_screenManager;
        bool m_bIsWidescreen;



        /// <summary>
        /// Test settings are parsed before InitGraphics, because InitGraphics reads TestParams to
        /// choose between the reference rasteriser and the hardware device.
        /// </summary>
        public GameStateManagementGame(string[] szArgs)
        {
            Content.RootDirectory = "Content";



            /// init all our globals
            GLOBALS.TestSettingsManager = new TESTSETTINGSMANAGER();
            GLOBALS.TestSettingsManager.ParseAndStoreCommandLineParams(szArgs);
            GLOBALS.TestParams = GLOBALS.TestSettingsManager.GetTestParams();

            // Register the Gamer Services Component.
            Components.Add(new GamerServicesComponent(this));
            /// start up all our variables.
            InitGraphics();

            m_screenManager = new ScreenManager(this);
            // Higher DrawOrder draws later, so the debug text (1) and later components appear over
            // the screens (0).
            m_screenManager.DrawOrder = 0; // draw the screens as the lowest

            Components.Add(m_screenManager);
            GLOBALS.g_DebugScreenTextComponent = new DebugScreenTextComponent(this);
            GLOBALS.g_DebugScreenTextComponent.DrawOrder = 1; // draw on top of the screens
            GLOBALS.g_ErrorComponent = new ErrorComponent(this);
            Components.Add(GLOBALS.g_DebugScreenTextComponent);
            Components.Add(GLOBALS.g_ErrorComponent);            
            m_screenManager.AddScreen(new BackgroundScreen(), null);
            m_screenManager.AddScreen(new InitialLoadingScreen(),null);

            // The test executor is added last, after the screens and the error and debug
            // components it may depend on.
            GLOBALS.TestExecutorComponent = new TestExecutorComponent(this, GLOBALS.TestSettingsManager);
            Components.Add(GLOBALS.TestExecutorComponent);
            
        }

        /// <summary>
        /// The device manager must exist before Initialize, since Initialize reads its
        /// GraphicsDevice and preferred back buffer size.
        /// </summary>
        private void InitGraphics()
        {
            GDMTTYPE gdmType;            
            if (GLOBALS.TestParams.m_bUseRefRast)
                gdmType = GDMTTYPE.RefRast;
            else
                gdmType = GDMTTYPE.Hal;

            m_GDMManager = new GraphicsDeviceManagerManager(this, gdmType);


            // Example: 1280x720 gives 1.78, which counts as widescreen, while 800x600 gives 1.33,
            // which does not. The adapter's own IsWideScreen flag can also switch widescreen on,
            // but never off.
            float fMinimumAspectRatioForWidescreen = 1.5f; // anything above this is widescreen.
            GraphicsAdapter g = GraphicsAdapter.DefaultAdapter;
            foreach (GraphicsAdapter ga in GraphicsAdapter.Adapters)
            {
            }

            DisplayMode dm = g.CurrentDisplayMode;
            float fAspectRatio = ((float)dm.Width) / dm.Height;

            if ( fAspectRatio > fMinimumAspectRatioForWidescreen )
            {
                m_bIsWidescreen = true;
            }
            else
            {
                m_bIsWidescreen = false;
            }

            if (g.IsWideScreen)
            {
                m_bIsWidescreen = true;
            }
            
            if ( m_bIsWidescreen )
            {
                m_GDMManager.SetPreferredBackBufferSizes(1920, 1280);
            }
            else
            {
                m_GDMManager.SetPreferredBackBufferSizes(800, 600);
            }
        }




        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // base.Initialize creates the graphics device, so the device and everything built on
            // it are read only after this call.
            base.Initialize();

            GLOBALS.GraphicsDevice = m_GDMManager.GraphicsDevice;
            GLOBALS.ContentManager = Content;
            // Set the notification position to bottom right for the whole game.
            Guide.NotificationPosition = NotificationPosition.BottomRight;                


            AvatarWrapperCustom.Initialize(GLOBALS.GraphicsDevice, Content);

            ///
            /// we initialize all the main variables to 
            ///
            GLOBALS.SharedGraphics = new SharedGraphics();
            GLOBALS.SharedGraphics.Initialize();

            // The logical height comes from the preferred back buffer shape, not the actual
            // viewport. Example: with 800x600 the ratio is 1.33, so the logical height is the
            // logical width times 0.75.
            float fPreferedAspectRatio = ((float)m_GDMManager.PreferredBackBufferWidth) / m_GDMManager.PreferredBackBufferHeight;
            GLOBALS.fLogicalScreenHeight = GLOBALS.fLogicalScreenWidth / fPreferedAspectRatio;
            ScreenMath.Init(GLOBALS.fLogicalScreenWidth,
                GLOBALS.fLogicalScreenHeight,
                m_GDMManager.GraphicsDevice.Viewport.Width,
                m_GDMManager.GraphicsDevice.Viewport.Height);

            ///
            /// Initialize the font engine
            /// 
            SharedFonts.Initialize(GLOBALS.ContentManager);
        }






        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            m_GDMManager.GraphicsDevice.Clear(Color.Black);
            
            // The real drawing happens inside the ScreenManager component.
            base.Draw(gameTime);
        }
    }
}
