using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

#if COMPILE_FOR_LIVE
//
//No boring profile stuff for retail, but it can be enabled in the preprocessor flags
//in the properties dialog of each project
//
#else
using StorageDevice = Microsoft.Xna.Framework.Storage.StorageDevice;
#endif

namespace GameStateManagement
{
    /// <summary>
    /// centralized sound data for dance routine, it contains everything
    /// that must be loaded as a static resource when the game is alive.
    /// 
    /// 
    /// NOTE That It is ONLY accessed using static function calls.
    /// 
    /// </summary>
    // -----------------------------------------------------------
    class SharedSounds
    {
        //-------------------------
        //  MEMBER VARIABLES
        //-------------------------
        //  PRIVATE
        static AudioEngine m_Engine;
        static SoundBank m_SoundBank;
        static WaveBank[] m_WaveBank;
        static string[] m_szWaveBanks = 
        {
            "Content\\XACT\\Music.xwb",
            "Content\\XACT\\SoundEffects.xwb"
        };
        static bool m_bContentLoaded = false;

        public static void Initialize()
        {
        }

        public static void LoadContent(ContentManager ContentManager)
        {
            m_Engine = new AudioEngine(@"Content\XACT\Dance.xgs");
            m_SoundBank = new SoundBank(m_Engine, @"Content\XACT\All.xsb");

            m_WaveBank = new WaveBank[m_szWaveBanks.Length];
            for (int i = 0; i < m_szWaveBanks.Length; i++)
            {
                m_WaveBank[i] = new WaveBank(m_Engine, m_szWaveBanks[i]);
            }
            m_bContentLoaded = true;
        }

        public static void PlayCue(string szCue)
        {
            if (!m_bContentLoaded) return;

            m_SoundBank.PlayCue(szCue);
        }

        /// <summary>
        /// Applies the global variables (the "Pitch" curve) to the playing cues and retires
        /// finished ones; called every frame.
        /// </summary>
        public static void Update()
        {
            if (!m_bContentLoaded) return;
            m_Engine.Update();
        }

        public static Cue GetCue(string szCue)
        {
            if (!m_bContentLoaded) return null;
            return m_SoundBank.GetCue(szCue);
        }

        public static void Unload()
        {
            for (int i = 0; i < m_szWaveBanks.Length; i++)
            {
                m_WaveBank[i].Dispose();
            }
            m_SoundBank.Dispose();
            m_Engine.Dispose();

            m_SoundBank = null;
            m_Engine = null;
        }

        public static float GetGlobalVariable(string name)
        {
            return m_Engine.GetGlobalVariable(name);
        }
        public static void SetGlobalVariable(string name, float value)
        {
            m_Engine.SetGlobalVariable(name, value);
        }
    }
}
