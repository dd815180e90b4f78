using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Input;

namespace GameStateManagement
{
    /// <summary>
    /// Popup menu for either dance songs or synchronization options; the title string decides which
    /// entries are built and how a choice is reported.
    /// </summary>
    class DanceChoicesScreen : MenuScreen
    {
        #region Events


        public event EventHandler<NestedMenuChoiceEventArgs> MenuItemsChosen;

        #endregion

        #region Members
        private List<int> m_PreviousChoices;
        private String m_szTitle;

        #endregion
        public DanceChoicesScreen(string p_szTitle, List<int> PreviousChoices) : base(p_szTitle,GLOBALS.fDanceChoicesMenuScale)
        {
            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
            m_szTitle = p_szTitle;

            // The title must match these strings exactly; any other title builds an empty menu.
            switch( m_szTitle)
            {
                   // These are what we consider dances.
                case "Start Dance":
                    for (int i = 0; i < GLOBALS.SharedAnimations.m_FullAnimationData.Count; i++)
                    {
                        bool bEnabled = true;
                        if (TrialMode.IsTrialMode == true)
                        {
                            // In trial mode only the first iNumTrialSongs songs stay selectable;
                            // the rest are shown but disabled.
                            if (i >= GLOBALS.iNumTrialSongs)
                            {
                                // for the trial version, don't let them select other than the trial songs.
                                bEnabled = false;
                            }
                        }

                        FullAnimation CurItem = GLOBALS.SharedAnimations.m_FullAnimationData[i];
                        AddMenuEntry(bEnabled, CurItem.szMenuName, CurItem.szMenuHelpText);
                    }

                    // Add the User Music at the end, then it is index GLOBALS.SharedAnimations.m_FullAnimationData.Count
                    AddMenuEntry(!TrialMode.IsTrialMode, "[Browse My Own Music...]", "Avatars will dance to music on your Xbox 360 or a PC");

                    break;

                // These are what we consider options.  They are 'special'
                case "Synchronization":
                    AddMenuEntry( true, "Dance Normally", "Dancers instructed to \"Dance To The Music\"\nwill dance to this song.");
                    AddMenuEntry( true, "Synchronize All Dancers", "Everyone starts the selected dance");
                    break;

            }

            // The earlier choices passed in are added to and sent out with this menu's pick, so
            // the caller gets the whole path.
            m_PreviousChoices = PreviousChoices;
        }
        public DanceChoicesScreen(string szTitle) :this(szTitle,null)
        {

        }
        private void AddMenuEntry(bool bEnabled, string szText, string szHelpText, object tag)
        {
            MenuEntry menuEntry = new MenuEntry(szText);
            menuEntry.HelpText = szHelpText;
            menuEntry.Selected += meSelected;
            menuEntry.Enabled = bEnabled;
            menuEntry.Tag = tag;

            MenuEntries.Add(menuEntry);
        }
        private void AddMenuEntry(bool bEnabled, string szText, string szHelpText)
        {
            AddMenuEntry(bEnabled,szText, szHelpText, null);
        }

        public void SetInitialSelection(int iIndex)
        {
            // Any index past the end falls back to the first entry; a negative index is not
            // checked.
            if (iIndex < (MenuEntries.Count) )
            {
                this.selectedEntry = iIndex;
            }
            else
            {
                this.selectedEntry = 0;
            }
        }

        private void CustomMusicSelected(object sender, GenericMenuChoiceEventArgs args)
        {
            // -1 from the custom music screen means cancel; this menu stays open and reports
            // nothing, and Browse's index comes off the choices again.
            if (args.ChoiceIndex == -1)
            {
                // Canceled
                m_PreviousChoices.RemoveAt(m_PreviousChoices.Count - 1);
                return;
            }
            List<int> choices = new List<int>();
            // -2 tells the listener the player chose custom music rather than a song index.
            choices.Add(-2);
            NestedMenuChoiceEventArgs MyArgs = new NestedMenuChoiceEventArgs(args.PlayerIndex, choices, args.UserObject);
            // MenuItemsChosen is raised with no null check, so a listener must subscribe before
            // any choice is made.
            MenuItemsChosen(sender, MyArgs);
            ExitScreen();
        }

        /// <summary>
        /// Event handler for when the this is selected.
        /// </summary>
        void meSelected(object sender, PlayerIndexEventArgs e)
        {
            if (m_PreviousChoices == null)
            {
                m_PreviousChoices = new List<int>();
            }

            // The selected index is added even when Browse leads to the buy screen or to the
            // custom music popup; cancelling the popup removes it.
            m_PreviousChoices.Add(selectedEntry);

            switch (m_szTitle)
            {
                   // These are what we consider dances.
                case "Start Dance":
                    // In trial mode Browse is added disabled, so this trial branch only runs if a
                    // disabled entry can still be selected.
                    if (selectedEntry == MenuEntries.Count - 1)     // Filler for last item ( "BROWSE" )
                    {
                        if (TrialMode.IsTrialMode == true)
                        {
                            // now tell the user they need to get the full version.
                            HELPER.PostBuyScreen(this.ScreenManager, e.PlayerIndex);

                            // remove ourselves.
                            ExitScreen();
                        }
                        else
                        {
                            // This child screen, will send the NestedMenuChoiceEventArgs message with -1 for the song id if it is cancelled.
                            PlayCustomMusicChoicesScreen NextMenu = new PlayCustomMusicChoicesScreen(new EventHandler<GenericMenuChoiceEventArgs>(this.CustomMusicSelected));
                            ScreenManager.AddScreen(NextMenu, e.PlayerIndex);         // Do not exit, we are going to a popup.
                        }
                    }
                    else
                    {
                        NestedMenuChoiceEventArgs choicesMade = new NestedMenuChoiceEventArgs(e.PlayerIndex, m_PreviousChoices);
                        MenuItemsChosen(sender, choicesMade);

                        ExitScreen();
                    }
                    break;

                // These are what we consider options.  They are 'special'
                case "Synchronization":
                    NestedMenuChoiceEventArgs NextArgs = new NestedMenuChoiceEventArgs(e.PlayerIndex, m_PreviousChoices);
                    MenuItemsChosen(sender, NextArgs);
                    ExitScreen();
                    break;
            }
        }
        public override void LoadContent()
        {
        }
        public override void HandleInput(InputState input)
        {
            PlayerIndex inputPlayerIndex;

            if (input.IsMenuCancel(ControllingPlayer, out inputPlayerIndex))
            {
                // Cancel reports a one-item list holding -1, not the earlier choices.
                List<int> choices = new List<int> { -1};

                // ControllingPlayer.Value throws if the screen was added with no controlling
                // player.
                NestedMenuChoiceEventArgs choicesMade = new NestedMenuChoiceEventArgs(this.ControllingPlayer.Value, choices);
                MenuItemsChosen(this, choicesMade);

                ExitScreen();
            }
            else
            {
                base.HandleInput(input);
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            // This menu darkens the backdrop to two thirds of the transition alpha, less than the
            // XML screen does.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            base.Draw(gameTime);
        }
    }
 }
