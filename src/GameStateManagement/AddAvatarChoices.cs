/*
 * A popup menu screen that serves three steps of an add-avatar flow, picked by its title string:
 * the top-level avatar menu, a dance choice, and a count picker. Choosing an entry appends to a
 * list of choice indices and pushes the next step. Before exiting, it passes this screen's
 * MenuItemsChosen subscribers on to that step, so the handler wired to the first screen hears the
 * final result. Each AddAvatarChoices step stores the list object it is given, so the steps append
 * to one shared list. The count step ends the chain by raising MenuItemsChosen with that list and
 * the tag, while cancelling raises it with a list holding only -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GameStateManagement
{
    class AddAvatarChoices : MenuScreen
    {
        public event EventHandler<NestedMenuChoiceEventArgs> MenuItemsChosen;
        /// <summary>
        /// Count shown on the How Many? step; on the other steps it stays -1 and is never read.
        /// </summary>
        int m_iAvatarsToAdd = -1;
        /// <summary>
        /// Choices collected so far, shared by reference with the next AddAvatarChoices in the
        /// chain; if the constructor got null, a new list is created on the first selection.
        /// </summary>
        List<int> m_PreviousChoices;
        List<string> m_szBaseMenuNames;
        string m_szTitle;
        object m_ChosenTag;
        /// <summary>
        /// Upper bound for the count step; a value of zero also blocks the two add entries on the
        /// top-level menu.
        /// </summary>
        int m_iMaxAvailableAvatars;
        public AddAvatarChoices(string p_szTitle, List<int> PreviousChoices, object ChosenTag, int iMaxAvailableAvatars)
            :base(p_szTitle, GLOBALS.fAddAvatarMenuScale)
        {
            m_szBaseMenuNames = new List<string>();
            m_iMaxAvailableAvatars = iMaxAvailableAvatars;

            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);

            m_szTitle = p_szTitle;
            m_ChosenTag = ChosenTag;
            // Which entries are built depends only on the title; a title other than the three
            // handled here builds no entries.
            if (m_szTitle == "Avatars")
            {
                AddMenuEntry("Choose Avatar...", "Pick an avatar to add", null);
                AddMenuEntry("Add Random Avatars", "Add random avatars to the scene", null);
                AddMenuEntry("Remove All Avatars", "Remove all avatars from the scene", null);
                SetMenuText();
            }
            if (m_szTitle == "Choose Avatar Dance")
            {
                AddMenuEntry("Dance To The Music", "Dance to the music that is currently playing.");
                AddMenuEntry("Choose a random dance move", "Don't follow the herd! Ignore the music and dance to your own beat.");
                foreach(FullAnimation fa in GLOBALS.SharedAnimations.m_FullAnimationData)
                {
                    AddMenuEntry(fa.szMenuName, fa.szMenuHelpText);
                }
                // Restores the dance entry picked last time; entries 0 and 1 are the music and
                // random choices, so animation entries start at index 2.
                selectedEntry = GLOBALS.iLastAvatarAddDanceChoice;
            }
            if (m_szTitle == "How Many?")
            {
                MENUENTRYINFO entryInfo = new MENUENTRYINFO(
                        GLOBALS.vLargeAvatarCount,
                        GLOBALS.fLargeAvatarCountSize,
                        Color.Red, eFontJustification.Center);

                // When the stored last count is -1, the initial default count is used instead.
                if (GLOBALS.iLastAvatarCountChoice == -1)
                {
                    m_iAvatarsToAdd = GLOBALS.iInitialAvatarCountChoice;
                }
                else
                {
                    m_iAvatarsToAdd = GLOBALS.iLastAvatarCountChoice;
                }

                // Either count, stored or default, is clamped to the room left.
                if(m_iAvatarsToAdd > m_iMaxAvailableAvatars)
                {
                    m_iAvatarsToAdd = m_iMaxAvailableAvatars;
                }
                // The single entry starts with empty text; SetMenuText fills in the count right
                // after.
                AddMenuEntry("", "Number of avatars to add.", entryInfo);    
                SetMenuText();
            }

            m_PreviousChoices = PreviousChoices;
        }

        public void SetMenuText()
        {
            switch (m_szTitle)
            {
                case "Avatars":
                    break;
                case "Choose Avatar Dance":
                    break;
                case "How Many?":
                    // Shows the count between angle brackets (a count of 5 becomes "<5>") and
                    // clears the help text set when the entry was added.
                    MenuEntries[0].Text = "<" + m_iAvatarsToAdd.ToString() + ">";
                    MenuEntries[0].HelpText = "";
                    MenuEntries[0].SetScale(GLOBALS.fLargeAvatarCountSize);
                    break;
            }
        }

        /// <summary>
        /// Starts a chain with no prior choices and no tag; the choice list is then created on the
        /// first selection.
        /// </summary>
        public AddAvatarChoices(String szTitle, int iMaxAvatarsToAdd): this(szTitle, null, null, iMaxAvatarsToAdd)
        {

        }

        void AddMenuEntry(string szText, string szHelpText, object tag)
        {
            // Create an entry.
            MenuEntry Entry = new MenuEntry(szText);
            Entry.HelpText = szHelpText;

            // Hook up to the Selected event.
            Entry.Selected += meSelected;
            Entry.SmallIncrease += meSmallIncrease;
            Entry.SmallDecrease += meSmallDecrease;
            Entry.Tag = tag;
            // Add the entry to the screen.
            MenuEntries.Add(Entry);
        }

        void AddMenuEntry(string szText, string szHelpText)
        {
            AddMenuEntry(szText, szHelpText, null);
        }

        public void SetInitialSelection(int iIndex)
        {
            // Indices past the end fall back to the first entry; with 3 entries, an index of 5
            // selects entry 0.
            if (iIndex < MenuEntries.Count)
            {
                selectedEntry = iIndex;
            }
            else
            {
                selectedEntry = 0;
            }
        }

        void meSmallIncrease(object sender, PlayerIndexEventArgs e)
        {
            if (m_szTitle == "How Many?")
            {
                m_iAvatarsToAdd++;
                // Ceiling clamp: with a max of 4, increasing at 4 gives 5, which is pulled back to
                // 4.
                if (m_iAvatarsToAdd > m_iMaxAvailableAvatars)
                {
                    m_iAvatarsToAdd = m_iMaxAvailableAvatars;
                }
                SetMenuText();
            }
        }

        void meSmallDecrease(object sender, PlayerIndexEventArgs e)
        {
            if (m_szTitle == "How Many?")
            {
                m_iAvatarsToAdd--;
                // The count never drops below 1, so decreasing at 1 leaves it at 1.
                if (m_iAvatarsToAdd < 1)
                {
                    m_iAvatarsToAdd = 1;
                }
                SetMenuText();
            }
        }

        void meSelected(object sender, PlayerIndexEventArgs e)
        {
            if(m_PreviousChoices == null)
            {
                m_PreviousChoices = new List<int>();
            }

            NestedMenuChoiceEventArgs MCEArgs = null;
            switch (m_szTitle)
            {
                case "Avatars":
                    // Only the two add entries are blocked when no room is left, and Remove All
                    // stays available. BailOut already exits this screen, hence the early return.
                    if (selectedEntry == 0 || selectedEntry == 1)
                    {
                        if(m_iMaxAvailableAvatars == 0)
                        {
                            ScreenManager.AddScreen(new MessageBoxScreen("Cannot add any more avatars."), null);
                            BailOut();
                            return;
                        }
                    }
                    m_PreviousChoices.Add(selectedEntry);
                    switch (selectedEntry)
                    {
                        case 0:
                            AddAvatarPickAvatar a = new AddAvatarPickAvatar("Choose An Avatar", m_PreviousChoices, m_iMaxAvailableAvatars);
                            // Subscribes the next screen with this screen's current handlers so
                            // the final result reaches whoever subscribed to the first screen.
                            a.MenuItemsChosen += MenuItemsChosen;
                            ScreenManager.AddScreen(a, null);
                            break;
                        case 1:
                            AddAvatarChoices nextMenu = new AddAvatarChoices("Choose Avatar Dance", m_PreviousChoices, null, m_iMaxAvailableAvatars);
                            nextMenu.MenuItemsChosen += MenuItemsChosen;
                            ScreenManager.AddScreen(nextMenu, null);
                            break;
                        case 2:
                            m_PreviousChoices.Add(selectedEntry);
                            // Remove All ends the chain at once with a null choice list and a
                            // string tag, skipping the dance and count steps.
                            MCEArgs = new NestedMenuChoiceEventArgs(
                                e.PlayerIndex,
                                null,
                                "RemoveAllAvatars"
                                );
                           MenuItemsChosen(sender, MCEArgs);
                            break;
                    }
                    break;
                case "Choose Avatar Dance":
                    m_PreviousChoices.Add(selectedEntry);
                    AddAvatarChoices an = new AddAvatarChoices("How Many?", m_PreviousChoices, m_ChosenTag, m_iMaxAvailableAvatars);
                    an.MenuItemsChosen += MenuItemsChosen;
                    ScreenManager.AddScreen(an, null);
                    break;
                case "How Many?":
                    // The count is appended after the earlier indices; Add Random Avatars, dance
                    // entry 0 and a count of 3 give [1, 0, 3].
                    m_PreviousChoices.Add(m_iAvatarsToAdd);
                    MCEArgs = new NestedMenuChoiceEventArgs(
                        e.PlayerIndex,
                        m_PreviousChoices,
                        m_ChosenTag
                        );
                   MenuItemsChosen(sender, MCEArgs);
                    break;
                default:
                    // Unknown titles return without exiting the screen.
                    return;
            }

            // Each handled step closes itself after pushing the next screen or raising the result.
            ExitScreen();
        }

        public override void LoadContent()
        {

        }
        void BailOut()
        {
            // The cancel result is a fresh list holding only -1, sent with PlayerIndex.Four, not
            // the accumulated choices.
            List<int> lsChoices = new List<int>();
            lsChoices.Add(-1);
            NestedMenuChoiceEventArgs MCEArgs = new NestedMenuChoiceEventArgs(
                PlayerIndex.Four,
                lsChoices);
            MenuItemsChosen(this, MCEArgs);
            ExitScreen();
        }
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;
            // Cancel is checked before the base menu handling, so base.HandleInput is skipped for
            // that frame.
            if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                BailOut();
                return;
            }
            base.HandleInput(input);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            // Darkens what lies behind the popup to two-thirds of the current transition alpha
            // before the menu draws on top.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            base.Draw(gameTime);
        }
    }
}
