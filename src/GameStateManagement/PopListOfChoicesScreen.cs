using System;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameStateManagement
{
    /// <summary>
    /// This was copied directly from PopChoiceScreen, except it does N
    /// choices instead of just 2.
    /// 
    /// Shows an arbitrary number of choices, and passes the index of the choice 
    /// back to the screen's caller when a choice has been made.    
    /// </summary>    
    class PopListOfChoicesScreen : MenuScreen
    {
        // MenuItemChosen will be fired 
        // when a choice has been made. The first argument is -1 if cancelled. 2nd argument gives PlayerIndex
        public event EventHandler<GenericMenuChoiceEventArgs> MenuItemChosen;

        public PopListOfChoicesScreen(String szTitle)
            : base(szTitle, GLOBALS.fPopupChoicesMenuScale)
        {
            // Flag that there is no need for the game to transition
            // off when the binarySelect screen is exiting.
            IsPopup = true;

            // Both transitions take 0.2 seconds, so the popup appears and leaves quickly.
            TransitionOnTime = TimeSpan.FromSeconds(.2);
            TransitionOffTime = TimeSpan.FromSeconds(.2);
        }

        public void AddMenuEntry(string szText, string szHelpText, object tag)
        {           
            MenuEntry me = new MenuEntry(szText);
            me.HelpText = szHelpText;
            // Every entry shares this one handler. The chosen index is read from selectedEntry,
            // not from the sender.
            me.Selected += new EventHandler<PlayerIndexEventArgs>(meSelected);
            me.Tag = tag;

            MenuEntries.Add(me);
        }

        public void AddMenuEntry(string szText, string szHelpText)
        {
            AddMenuEntry(szText, szHelpText, null);        
        }


        public void SetInitialSelection(int iIndex)
        {
            // An index at or past the end of the list falls back to the first entry.
            if (iIndex < MenuEntries.Count)
            {
                selectedEntry = iIndex;    

            }            
            else
            {
                selectedEntry = 0;
            }
        }

        void meSelected(object sender, PlayerIndexEventArgs e)
        {                                    
            // Raise our event's handler
            GenericMenuChoiceEventArgs ev = new GenericMenuChoiceEventArgs(e.PlayerIndex, selectedEntry, MenuEntries[selectedEntry].Tag);
            // MenuItemChosen is raised directly, so the caller must subscribe before the screen is
            // shown. The entry's Tag is passed along with the index.
            MenuItemChosen(sender, ev);
            
            // The screen closes only after the caller has been told the choice.
            ExitScreen();
        }
        
        public override void LoadContent()
        {        
        }
        
        /// <summary>
        /// The list of choices screen overrides HandleInput so it can make a 
        /// note when a choice has been cancelled
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            // Pressing back or escape will cancel the choice, but not select anything
            if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                // A cancel is reported as index -1, with the player that pressed cancel.
                GenericMenuChoiceEventArgs ev = new GenericMenuChoiceEventArgs(playerIndex, -1);
                MenuItemChosen(this,ev);

                ExitScreen();
            }
            else
            {
                // otherwise, pass it off to our parent HandleInput
                base.HandleInput(input);
            }


        }
       
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (IsActive == false)
            {
                return;
            }

            
        }

        public override void Draw(GameTime gameTime)
        {
            // darken things in the background        
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2/3);
            
            base.Draw(gameTime); 
        }

      
        
        

    }


}
