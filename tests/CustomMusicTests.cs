/*
 * Drives the running game through GameHarness to check dancing to a generated music library. The
 * static field builds that library once, writing WAV tones and encoding them with oggenc, and
 * points DANCE_MUSIC_LIBRARY at it. The constructor waits for the dance screen and gets it ready,
 * and Dispose returns the game to canned music and the old trial setting. Each test picks menu
 * entries, then checks MediaPlayer's song or the dance state read by reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SCENEMANAGEMENT;
using Xunit;

namespace GameStateManagement.Tests
{
    /// <summary>
    /// Dancing to the player's own music, as the game joins DanceScreen, DanceChoicesScreen and
    /// PlayCustomMusicChoicesScreen: a library of generated 30 s tones, a quiet hum, a roaring
    /// buzz and a buzz after silence, laid out as genre/artist/album plus a playlist; the trial switched off.
    /// Menu entries are found by their text and picked with the d-pad and A, as a player would.
    /// </summary>
    public class CustomMusicTests : IDisposable
    {
        /// <summary>
        /// Song names double as file names and menu texts, and AssertPlaying compares them with
        /// ActiveSong.Name.
        /// </summary>
        const string QUIET = "Quiet Hum";
        const string LOUD = "Roaring Buzz";
        const string LATE = "Buzz After Silence";
        /// <summary>
        /// LetPlay(SILENT_SECONDS - 1) stops one second before this song's sound begins.
        /// </summary>
        const int SILENT_SECONDS = 4;
        /// <summary>
        /// A static initializer runs once per class, so every test shares one library.
        /// </summary>
        static readonly string s_szLibrary = MakeLibrary();
        /// <summary>
        /// Trial setting found at construction, put back by Dispose.
        /// </summary>
        readonly bool m_bOldTrial;

        /// <summary>Square waves as 16-bit mono WAV, after iSilentSeconds of silence, turned into
        /// Ogg Vorbis by Debian's oggenc.</summary>
        static void WriteTone(string szOgg, double fAmplitude, int iSilentSeconds = 0)
        {
            // 44100 samples a second for 30 s gives 1,323,000 samples, the 30 s duration
            // AssertPlaying checks.
            const int RATE = 44100, SAMPLES = RATE * 30;
            string szWav = Path.ChangeExtension(szOgg, ".wav");
            using (BinaryWriter w = new BinaryWriter(File.Create(szWav)))
            {
                // The RIFF size is 36 header bytes plus the data, at 2 bytes a sample.
                w.Write("RIFF"u8); w.Write(36 + SAMPLES * 2); w.Write("WAVEfmt "u8); w.Write(16);
                // PCM format 1, one channel, byte rate RATE × 2, block align 2, 16 bits a sample.
                w.Write((short)1); w.Write((short)1); w.Write(RATE); w.Write(RATE * 2); w.Write((short)2); w.Write((short)16);
                w.Write("data"u8); w.Write(SAMPLES * 2);
                for (int i = 0; i < SAMPLES; i++)
                {
                    // The sign of a 220 Hz sine makes a square wave; amplitude 0.5 gives about
                    // ±16383. With 4 silent seconds, the first 176,400 samples are 0.
                    w.Write((short)(i < iSilentSeconds * RATE ? 0 : fAmplitude * short.MaxValue * Math.Sign(Math.Sin(2 * Math.PI * 220 * i / RATE))));
                }
            }
            // oggenc must be on the PATH; a non-zero exit fails the test.
            Process p = Process.Start("oggenc", new[] { "-Q", "-o", szOgg, szWav });
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
            File.Delete(szWav);
        }

        static string MakeLibrary()
        {
            // The process id keeps the folders of separate test runs apart.
            string szRoot = Path.Combine(Path.GetTempPath(), "dance-music-" + Environment.ProcessId);
            // Genre, artist and album folders, which the Genre, Artist and Album menus lead
            // through.
            string szAlbum = Path.Combine(szRoot, "Chiptune", "Synth Lab", "Test Tones");
            Directory.CreateDirectory(szAlbum);
            // The tiny amplitude keeps the quiet tone below the loudness the dance waits for, and
            // 0.5 goes above it.
            WriteTone(Path.Combine(szAlbum, QUIET + ".ogg"), 0.002);
            WriteTone(Path.Combine(szAlbum, LOUD + ".ogg"), 0.5);
            Directory.CreateDirectory(Path.Combine(szRoot, "Chiptune", "Synth Lab", "Wait For It"));
            WriteTone(Path.Combine(szRoot, "Chiptune", "Synth Lab", "Wait For It", LATE + ".ogg"), 0.5, SILENT_SECONDS);
            // Paths are relative to the library root; LOUD is listed first, which the playlist
            // test expects to play first.
            File.WriteAllLines(Path.Combine(szRoot, "Party Mix.m3u"), new[] { "#EXTM3U", "Chiptune/Synth Lab/Test Tones/" + LOUD + ".ogg", "Chiptune/Synth Lab/Test Tones/" + QUIET + ".ogg" });
            Environment.SetEnvironmentVariable("DANCE_MUSIC_LIBRARY", szRoot);
            return szRoot;
        }

        public CustomMusicTests()
        {
            GameHarness.Dance();
            // A PlayMusicScreen on top is dismissed with B so that input reaches the dance
            // screen's menus.
            if (GameHarness.Get(() => GameHarness.Top<PlayMusicScreen>()) != null)
            {
                GameHarness.Press(Buttons.B);
            }
            m_bOldTrial = Guide.SimulateTrialMode;
            GameHarness.Do(() => Guide.SimulateTrialMode = false);
            // Waits until the game sees the trial switched off and that screen is gone.
            GameHarness.FramesUntil(() => !TrialMode.IsTrialMode && GameHarness.Top<PlayMusicScreen>() == null);
        }

        public void Dispose()
        {
            GameHarness.Do(() =>
            {
                // Back to canned music, as the dance screen starts.
                MediaPlayer.Stop();
                // The private SwitchCustomMusicOnOff(false) is invoked by reflection on the top
                // DanceScreen.
                typeof(DanceScreen).GetMethod("SwitchCustomMusicOnOff", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(GameHarness.Top<DanceScreen>(), new object[] { false });
                // Leftover choice screens are exited so the next test starts at the dance screen.
                foreach (GameScreen s in GameHarness.Screens.GetScreens().Where(s => s is PlayCustomMusicChoicesScreen || s is DanceChoicesScreen))
                {
                    s.ExitScreen();
                }
                Guide.SimulateTrialMode = m_bOldTrial;
            });
            GameHarness.FramesUntil(() => TrialMode.IsTrialMode == m_bOldTrial && GameHarness.Top<PlayCustomMusicChoicesScreen>() == null);
        }

        /// <summary>Waits for the top menu to show szEntry, moves to it with the d-pad and presses A.</summary>
        static void Choose(string szEntry)
        {
            // Find steps frames until the entry shows; MoveTo reaches it with the d-pad.
            GameHarness.MoveTo(GameHarness.Find(e => e.Text == szEntry));
            GameHarness.Press(Buttons.A);
        }

        /// <summary>Music, Browse My Own Music, the library, then the given entries.</summary>
        static void Browse(params string[] entries)
        {
            // The library appears as an entry named after its folder, the last part of
            // s_szLibrary.
            foreach (string szEntry in new[] { "Music", "[Browse My Own Music...]", Path.GetFileName(s_szLibrary) }.Concat(entries))
            {
                Choose(szEntry);
            }
        }

        static DanceState State()
        {
            // m_DanceState is private and is read by reflection; callers run this through Get or
            // FramesUntil, on the game's thread.
            return (DanceState)GameHarness.Field(GameHarness.Top<DanceScreen>(), "m_DanceState");
        }

        static void AssertPlaying(string szSong)
        {
            // Both choice screens must close first, so that the pick has taken effect.
            GameHarness.FramesUntil(() => GameHarness.Top<PlayCustomMusicChoicesScreen>() == null && GameHarness.Top<DanceChoicesScreen>() == null);
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
            Assert.Equal(szSong, MediaPlayer.Queue.ActiveSong.Name);
            // Compared to zero decimal places, the nearest whole second.
            Assert.Equal(30, MediaPlayer.Queue.ActiveSong.Duration.TotalSeconds, 0);
        }

        /// <summary>Runs frames for about the given time, so that the song plays on.</summary>
        static void LetPlay(double fSeconds)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // A Stopwatch measures the wait, since each frame is a fixed 1/60 s step however long
            // it really takes; 100000 frames is only a cap.
            GameHarness.FramesUntil(() => sw.Elapsed.TotalSeconds > fSeconds, 100000);
        }

        [Fact]
        public void GenreLeadsThroughItsAlbumToASong()
        {
            Browse("Genre", "Chiptune", "Test Tones", QUIET);
            AssertPlaying(QUIET);
        }

        [Fact]
        public void ArtistLeadsThroughItsAlbumToASong()
        {
            Browse("Artist", "Synth Lab", "Test Tones", LOUD);
            AssertPlaying(LOUD);
        }

        [Fact]
        public void AlbumLeadsToItsSongs()
        {
            Browse("Album", "Test Tones", QUIET);
            AssertPlaying(QUIET);

            // Browse cancelled: the same menu's next pick is the game's own song
            Choose("Music");
            Choose("[Browse My Own Music...]");
            GameHarness.Press(Buttons.B);
            // After B cancels the browse, the same menu's next pick is a canned song.
            Choose("The Bounce");
            GameHarness.FramesUntil(() => GameHarness.Top<DanceChoicesScreen>() == null);
            // m_iCurrentlyPlayingCannedMusic indexes the shared animations to find the menu name
            // of what plays.
            Assert.Equal("The Bounce", GLOBALS.SharedAnimations.m_FullAnimationData[GameHarness.Get(() => (int)GameHarness.Field(GameHarness.Top<DanceScreen>(), "m_iCurrentlyPlayingCannedMusic"))].szMenuName);
        }

        [Fact]
        public void PlaylistLeadsToItsSongsInItsOwnOrder()
        {
            Browse("Playlist", "Party Mix");
            // A further A press on the menu the playlist opens is needed before LOUD plays.
            GameHarness.Press(Buttons.A);
            AssertPlaying(LOUD);
        }

        [Fact]
        public void AvatarsWaitWhileTheQuietSongPlays()
        {
            Browse("Album", "Test Tones", QUIET);
            AssertPlaying(QUIET);
            LetPlay(1);
            Assert.Equal(DanceState.WaitingForLoudness, GameHarness.Get(State));
            // The measured volume must stay under 0.01 times the default high threshold.
            Assert.True(GameHarness.Get(HELPER.Volume) < 0.01f * GLOBALS.iVolumeThreshholdHighDefault);
        }

        [Fact]
        public void AvatarsGoFromWaitingToDancingOnTheLoudSong()
        {
            Browse("Album", "Test Tones", LOUD);
            // Right after the pick the avatars still wait, and up to 3000 frames are allowed to
            // reach Dancing.
            Assert.Equal(DanceState.WaitingForLoudness, GameHarness.Get(State));
            GameHarness.FramesUntil(() => State() == DanceState.Dancing, 3000);
            Assert.True(GameHarness.Get(HELPER.Volume) > 0.01f * GLOBALS.iVolumeThreshholdHighDefault);
        }

        [Fact]
        public void AvatarsDanceWhenTheLoudPartIsHeardNotBefore()
        {
            Browse("Album", "Wait For It", LATE);
            AssertPlaying(LATE);
            // Three of the four silent seconds pass, so the sound has not begun yet.
            LetPlay(SILENT_SECONDS - 1);
            Assert.Equal(DanceState.WaitingForLoudness, GameHarness.Get(State));
            Stopwatch sw = Stopwatch.StartNew();
            // Stops at Dancing or after 5 s, so the loud part must be heard within that time.
            GameHarness.FramesUntil(() => State() == DanceState.Dancing || sw.Elapsed.TotalSeconds > 5, 100000);
            Assert.Equal(DanceState.Dancing, GameHarness.Get(State));
        }

        [Fact]
        public void ShouldersMoveBetweenTheSongsOfTheItemPlayed()
        {
            Browse("Album");
            // Y on the album menu plays the highlighted album, which starts with QUIET.
            GameHarness.Press(Buttons.Y);
            AssertPlaying(QUIET);
            // The right shoulder moves to the album's next song, and the left shoulder back.
            GameHarness.Press(Buttons.RightShoulder);
            Assert.Equal(LOUD, MediaPlayer.Queue.ActiveSong.Name);
            GameHarness.FramesUntil(() => State() == DanceState.Dancing, 3000);
            GameHarness.Press(Buttons.LeftShoulder);
            Assert.Equal(QUIET, MediaPlayer.Queue.ActiveSong.Name);
            LetPlay(1);
            // Back on QUIET, the avatars return to waiting.
            Assert.Equal(DanceState.WaitingForLoudness, GameHarness.Get(State));
        }
    }
}
