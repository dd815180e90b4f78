using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using System.Threading;
using System.Globalization;

namespace GameStateManagement
{
    class PlayCustomMusicChoicesScreen : MenuScreen
    {
        event EventHandler<GenericMenuChoiceEventArgs> MenuItemChosen;

        public PlayCustomMusicChoicesScreen(EventHandler<GenericMenuChoiceEventArgs> handler)
            : this("Media Sources", null, null, handler)
        {
        }

        string m_szTitle;
        object m_ChosenTag;
        string m_szBelowTitle;

        ICollection<MediaSource> m_MediaSources;
        MediaLibrary m_MediaLibrary;
        GenreCollection m_GenreCollection;
        ArtistCollection m_ArtistCollection;
        AlbumCollection m_AlbumCollection;
        PlaylistCollection m_PlaylistCollection;
        SongCollection m_SongCollection;

        bool m_StartedThreadYet;
        Thread m_Thread;

        int m_iThreadProgress;
        int m_iThreadTotalItems;

        bool m_bKillThread = false;

        bool m_bCoveredByOtherScreen = false;

        public PlayCustomMusicChoicesScreen(string p_szTitle, object Source, object ChosenTag, EventHandler<GenericMenuChoiceEventArgs> handler)
            : base(p_szTitle, GLOBALS.fBrowseMusicScale)
        {
            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
#if WINDOWS
            CultureInfo cultureInfo = new CultureInfo("en-us");
#endif
            string szDefaultText = "Loading...";
            string szDefaultHelpText = "";

            MenuItemChosen += handler;

            m_szTitle = p_szTitle;
            m_ChosenTag = ChosenTag;

            switch (m_szTitle)
            {
                case "Media Sources":
                    {
                        m_MediaSources = MediaSource.GetAvailableMediaSources();

                        foreach (MediaSource mediaSource in m_MediaSources)
                        {
                            string szHelpText = "";

                            szHelpText = (mediaSource.MediaSourceType == MediaSourceType.LocalDevice) ? "Music on your Xbox 360" : "Music on a PC";

                            AddMenuEntry(mediaSource.Name, szHelpText);
                            m_szBelowTitle = m_MediaSources.Count.ToString() + " Media Sources Found";
                        }
                        AddMenuEntry("Back", "Go back to previous menu");
                    }
                    break;
                case "Categories":
                    {
                        MediaSource mediaSource = (MediaSource)Source;
                        m_MediaLibrary = new MediaLibrary(mediaSource);
                        AddMenuEntry("Genre", "");
                        AddMenuEntry("Artist", "");
                        AddMenuEntry("Album", "");
                        AddMenuEntry("Playlist", "");
                        AddMenuEntry("Back", "Go back to previous menu");
                    }
                    break;

                case "Genre":
                    m_GenreCollection = (GenreCollection)Source;
                    m_iThreadTotalItems = m_GenreCollection.Count;

                    for (int i = 0; i < m_GenreCollection.Count; ++i)
                    {
                        AddMenuEntry(szDefaultText, szDefaultHelpText);
                    }
                    AddMenuEntry("Back", "Go back to previous menu");
                    break;
                case "Artists":
                    m_ArtistCollection = (ArtistCollection)Source;
                    m_iThreadTotalItems = m_ArtistCollection.Count;

                    for (int i = 0; i < m_ArtistCollection.Count; ++i)
                    {
                        AddMenuEntry(szDefaultText, szDefaultHelpText);
                    }
                    AddMenuEntry("Back", "Go back to previous menu");
                    break;
                case "Albums":

                    m_AlbumCollection = (AlbumCollection)Source;
                    m_iThreadTotalItems = m_AlbumCollection.Count;

                    for (int i = 0; i < m_AlbumCollection.Count; ++i)
                    {
                        AddMenuEntry(szDefaultText, szDefaultHelpText);
                    }

                    AddMenuEntry("Back", "Go back to previous menu");
                    break;
                case "Playlists":
                    m_PlaylistCollection = (PlaylistCollection)Source;
                    m_iThreadTotalItems = m_PlaylistCollection.Count;

                    for (int i = 0; i < m_PlaylistCollection.Count; ++i)
                    {
                        AddMenuEntry(szDefaultText, szDefaultHelpText);
                    }
                    AddMenuEntry("Back", "Go back to previous menu");
                    break;

                case "Songs":
                    m_SongCollection = (SongCollection)Source;
                    m_iThreadTotalItems = m_SongCollection.Count;

                    for (int i = 0; i < m_SongCollection.Count; ++i)
                    {
                        AddMenuEntry(szDefaultText, szDefaultHelpText);
                    }
                    AddMenuEntry("Back", "Go back to previous menu");
                    break;
            }
        }

        string NameOrUntitled(string szName)
        {
            return szName == "" ? "[Untitled]" : szName;
        }

        public void ThreadProc()
        {
            Thread.CurrentThread.SetProcessorAffinity(GLOBALS.iMediaThreadAffinity);

            while (!m_bKillThread)
            {
                if (m_iThreadProgress >= m_iThreadTotalItems)
                {
                    m_bKillThread = true;
                    return;
                }
                if (m_bCoveredByOtherScreen)
                {
                    Thread.Sleep(300);
                }
                else
                {

                    switch (m_szTitle)
                    {
                        case "Media Sources":
                        case "Categories":
                            m_bKillThread = true;
                            break;

                        case "Genre":
                            {
                                Genre genre = m_GenreCollection[m_iThreadProgress];

                                menuEntries[m_iThreadProgress].Text = NameOrUntitled(genre.Name);
                            }
                            break;
                        case "Artists":
                            {
                                Artist artist = m_ArtistCollection[m_iThreadProgress];

                                menuEntries[m_iThreadProgress].Text = NameOrUntitled(artist.Name);
                            }
                            break;
                        case "Albums":
                            {
                                Album album = m_AlbumCollection[m_iThreadProgress];

                                String szHelpText = "";

                                menuEntries[m_iThreadProgress].Text = NameOrUntitled(album.Name);
                                menuEntries[m_iThreadProgress].HelpText = szHelpText;
                            }
                            break;
                        case "Playlists":
                            {
                                Playlist playlist = m_PlaylistCollection[m_iThreadProgress];

                                string szHelpText = "";

                                menuEntries[m_iThreadProgress].Text = NameOrUntitled(playlist.Name);
                                menuEntries[m_iThreadProgress].HelpText = szHelpText;
                            }
                            break;
                        case "Songs":
                            {
                                Song song = m_SongCollection[m_iThreadProgress];

                                string szHelpText = "";

                                szHelpText += "Duration: ";
                                szHelpText += HELPER.HoursMinutesString(song.Duration);

                                menuEntries[m_iThreadProgress].Text = NameOrUntitled(song.Name);
                                menuEntries[m_iThreadProgress].HelpText = szHelpText;
                            }
                            break;
                    } // switch

                    m_iThreadProgress++;
                    Thread.Sleep(200);
                }//else if not covered by other screen
            }//while
        }

        private void AddMenuEntry(string szText, string szHelpText, object tag)
        {
            MenuEntry menuEntry = new MenuEntry(szText);
            menuEntry.HelpText = szHelpText;
            menuEntry.Selected += meSelected;
            menuEntry.Tag = tag;
            this.MenuEntries.Add(menuEntry);
        }
        private void AddMenuEntry(string szText, string szHelpText)
        {
            AddMenuEntry(szText, szHelpText, null);
        }

        private void ReturnBailOut()
        {
            GenericMenuChoiceEventArgs e;

            e = new GenericMenuChoiceEventArgs(ControllingPlayer.Value, -1, null);

            ExitScreen();
            MenuItemChosen(this, e);
        }

        private void ReturnSong(Song song)
        {
            GenericMenuChoiceEventArgs e;

            e = new GenericMenuChoiceEventArgs(ControllingPlayer.Value, -2, song);

            ExitScreen();
            MenuItemChosen(this, e);

            m_bKillThread = true;
        }
        private void ReturnSongCollection(SongCollection songCollection)
        {
            GenericMenuChoiceEventArgs e;

            e = new GenericMenuChoiceEventArgs(ControllingPlayer.Value, -2, songCollection);

            ExitScreen();
            MenuItemChosen(this, e);

            m_bKillThread = true;
        }

        void InternalChoiceHandler(object sender, GenericMenuChoiceEventArgs args)
        {
            if (args.ChoiceIndex == -1)
                return;

            MenuItemChosen(this, args);

            ExitScreen();
        }

        void meSelected(object sender, PlayerIndexEventArgs e)
        {
            PlayCustomMusicChoicesScreen pcmScreen = null;

            if (selectedEntry == MenuEntries.Count - 1)
            {
                //back
                ReturnBailOut();
                return;
            }

            switch (m_szTitle)
            {
                case "Media Sources":
                    {
                        MediaSource mediaSource = null;

                        int i = 0;
                        foreach (MediaSource check in m_MediaSources)
                        {
                            if (i == selectedEntry)
                            {
                                mediaSource = check;
                                break;
                            }
                            ++i;
                        }

                        pcmScreen = new PlayCustomMusicChoicesScreen("Categories", mediaSource, null, InternalChoiceHandler);
                    }
                    break;
                case "Categories":
                    {
                        switch (selectedEntry)
                        {
                            case 0:
                                m_GenreCollection = m_MediaLibrary.Genres;
                                pcmScreen = new PlayCustomMusicChoicesScreen("Genre", m_GenreCollection, null, InternalChoiceHandler);
                                break;
                            case 1:
                                m_ArtistCollection = m_MediaLibrary.Artists;
                                pcmScreen = new PlayCustomMusicChoicesScreen("Artists", m_ArtistCollection, null, InternalChoiceHandler);
                                break;
                            case 2:
                                m_AlbumCollection = m_MediaLibrary.Albums;
                                pcmScreen = new PlayCustomMusicChoicesScreen("Albums", m_AlbumCollection, null, InternalChoiceHandler);
                                break;
                            case 3:
                                m_PlaylistCollection = m_MediaLibrary.Playlists;
                                pcmScreen = new PlayCustomMusicChoicesScreen("Playlists", m_PlaylistCollection, null, InternalChoiceHandler);
                                break;
                            case 4:
                                m_SongCollection = m_MediaLibrary.Songs;
                                pcmScreen = new PlayCustomMusicChoicesScreen("Songs", m_SongCollection, null, InternalChoiceHandler);
                                break;
                        }
                    }
                    break;

                case "Artists":
                    {
                        Artist artist = m_ArtistCollection[selectedEntry];

                        pcmScreen = new PlayCustomMusicChoicesScreen("Albums", artist.Albums, null, InternalChoiceHandler);
                    }
                    break;

                case "Genre":
                    {
                        Genre genre = m_GenreCollection[selectedEntry];

                        pcmScreen = new PlayCustomMusicChoicesScreen("Albums", genre.Albums, null, InternalChoiceHandler);
                    }
                    break;
                case "Albums":
                    {
                        Album album = m_AlbumCollection[selectedEntry];

                        pcmScreen = new PlayCustomMusicChoicesScreen("Songs", album.Songs, null, InternalChoiceHandler);
                    }
                    break;
                case "Playlists":
                    {
                        Playlist playlist = m_PlaylistCollection[selectedEntry];

                        pcmScreen = new PlayCustomMusicChoicesScreen("Songs", playlist.Songs, null, InternalChoiceHandler);
                    }
                    break;
                case "Songs":
                    {
                        Song song = m_SongCollection[selectedEntry];

                        ReturnSong(song);
                    }
                    break;
            }

            if (pcmScreen != null)
            {
                ScreenManager.AddScreen(pcmScreen, e.PlayerIndex);
            }
        }

        void YPressed()
        {
            if (selectedEntry == menuEntries.Count - 1)
                return;
            switch (m_szTitle)
            {
                case "Artists":
                    {
                        Artist artist = m_ArtistCollection[selectedEntry];

                        ReturnSongCollection(artist.Songs);
                    }
                    break;
                case "Genre":
                    {
                        Genre genre = m_GenreCollection[selectedEntry];

                        ReturnSongCollection(genre.Songs);
                    }
                    break;
                case "Albums":
                    {
                        Album album = m_AlbumCollection[selectedEntry];

                        ReturnSongCollection(album.Songs);
                    }
                    break;
                case "Playlists":
                    {
                        Playlist playlist = m_PlaylistCollection[selectedEntry];

                        ReturnSongCollection(playlist.Songs);
                    }
                    break;
                case "Songs":
                    {
                        Song song = m_SongCollection[selectedEntry];

                        ReturnSong(song);
                    }
                    break;
            }
        }

        public override void LoadContent()
        {
        }

        public override void UnloadContent()
        {
            m_bKillThread = true;
            base.UnloadContent();
        }

        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            if (input.IsNewButtonPress(Buttons.Y, ControllingPlayer, out playerIndex))
            {
                YPressed();
                return;
            }

            if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                ReturnBailOut();
                return;
            }

            base.HandleInput(input);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            m_bCoveredByOtherScreen = coveredByOtherScreen ? true : otherScreenHasFocus;


            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (!IsActive)
                return;

            if ((IsActive) && (m_StartedThreadYet == false))
            {
                m_StartedThreadYet = true;
                m_Thread = new Thread(new ThreadStart(ThreadProc));

                m_Thread.Name = "Media Library Thread";
                m_Thread.Priority = ThreadPriority.BelowNormal;

                m_Thread.Start();
            }
        }

        public void DrawHelp()
        {

            if (selectedEntry == menuEntries.Count - 1)
                return;

            float fHelpStringBorderWidth = 8.0f;


            float fHelpScaleFactor = 1f * 0.2f;
            eFonts eHelpFont = eFonts.Miramonte_Bold;
            float fGotoNextScreenGlyphHeight = ScreenMath.ScaleFactorVs800() * ScreenMath.ScreenToLogicalSize(SharedFonts.m_Fonts[(int)eHelpFont].LineSpacing * fHelpScaleFactor);

            float fGotoNexthelpY = GLOBALS.fLogicalScreenHeight * GLOBALS.fSafeAreaPercentage / 2f - fGotoNextScreenGlyphHeight * 1 - fHelpStringBorderWidth;
            float fBeginXZero = -(GLOBALS.fLogicalScreenWidth * GLOBALS.fSafeAreaPercentage) / 2f + fHelpStringBorderWidth / 2f;
            Vector2 helpStringUpperLeft = new Vector2(fBeginXZero, fGotoNexthelpY);
            Vector2 helpStringVerticalOffset = new Vector2(5f, -fGotoNextScreenGlyphHeight / 2f);

            List<TEXTUREANDSTRING> strings = new List<TEXTUREANDSTRING>();

            if (HELPER.StringsAreIdenticalI(m_szTitle, "Artists") ||
                HELPER.StringsAreIdenticalI(m_szTitle, "Genre") ||
                HELPER.StringsAreIdenticalI(m_szTitle, "Albums") ||
                HELPER.StringsAreIdenticalI(m_szTitle, "Playlists"))
            {
                strings.Add(new TEXTUREANDSTRING(SharedGraphics.m_texButtonY, "Play All Songs In Selected Item"));
                ScreenManager.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                HELPER.DrawHelpGlyphs(ScreenManager.SpriteBatch, strings, helpStringUpperLeft, helpStringVerticalOffset, eFontJustification.Left, fHelpStringBorderWidth, fHelpScaleFactor, Color.White);
                ScreenManager.SpriteBatch.End();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha);

            DrawHelp();

            base.Draw(gameTime);
        }
    }
}
