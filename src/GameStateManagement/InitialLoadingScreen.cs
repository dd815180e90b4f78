/*
 * Runs once per active update until a storage device is chosen: the system storage selector is
 * opened asynchronously and checked again on later updates. A chosen device leads to setting up
 * the device folder, loading the generic data store, creating the network thread manager and
 * loading the dance screen. A cancelled choice shows a message, and the selector opens again on a
 * later update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
namespace GameStateManagement
{ 
    class InitialLoadingScreen : MenuScreen
    {
        /// <summary>
        /// Holds the pending selector call. It is set only while m_bUserIsSelectingDevice is true
        /// and is cleared to null once the call has been ended.
        /// </summary>
        private IAsyncResult m_SelectStorageResult;
        private bool m_bUserIsSelectingDevice;

        public InitialLoadingScreen()
            : base("",GLOBALS.fLoadingScreenScale)
        {
            m_bUserIsSelectingDevice = false;
        }

        private bool DoesStorageDeviceExist()
        {
            return (GLOBALS.StorageDevice != null);
        }

        private void VerifyStorageDeviceExists()
        {
            // Nothing is begun or ended while the guide is showing, and that includes while the
            // selector's own window is open.
            bool bIsVisible = Guide.IsVisible;

            if (!DoesStorageDeviceExist() && !bIsVisible)
            {
                if (!m_bUserIsSelectingDevice)
                {
                    // No callback is given, so completion is found by polling IsCompleted on later
                    // updates.
                    m_SelectStorageResult = Guide.BeginShowStorageDeviceSelector(null, null);
                    m_bUserIsSelectingDevice = true;
                }
                else
                {
                    if (m_SelectStorageResult.IsCompleted)
                    {
                        GLOBALS.StorageDevice = Guide.EndShowStorageDeviceSelector(m_SelectStorageResult);
                        // A null result means the user cancelled, so both fields are reset and the
                        // next poll opens the selector again.
                        if (GLOBALS.StorageDevice == null)
                        {
                            ScreenManager.AddScreen(new MessageBoxScreen("You must select a storage device.\nPress A to continue..."), null);
                            m_bUserIsSelectingDevice = false;
                            m_SelectStorageResult = null;
                        }
                        else
                        {
                            m_SelectStorageResult = null;
                            m_bUserIsSelectingDevice = false;
                            // The folder is set up before the data store is created and loaded
                            // from disk.
                            HELPER.SetUpAbstractionFolder();
                            // The records kept on the device are loaded, then swapped in the background.
                            GLOBALS.DataStoreGeneric = new DataStoreGeneric();
                            GLOBALS.DataStoreGeneric.LoadExistingDataFromDisk();
                            new NETWORKTHREADMANAGER();
                            // Control passes to LoadingScreen.Load with the dance screen as the
                            // next screen, and the polling stops.
                            LoadingScreen.Load(ScreenManager, true, null, new DanceScreen());
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Responds to user input, changing the selected entry and accepting
        /// or cancelling the menu.
        /// </summary>
        public override void HandleInput(InputState input)
        {
          
        }

        /// <summary>
        /// Updates the menu.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // base.Update runs first, so IsActive reflects this frame's transition state before
            // the storage check.
            if (IsActive == false)
            {
                return;
            }

            VerifyStorageDeviceExists();
        }

        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    }
}
