using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using System.Threading;

namespace GameStateManagement
{
    // --------------------------------------------------------------------
    /// <summary>
    /// centralized animation data for dance routine, loads up all animations
    /// and draws the loading progress while doing so.
    /// This data will NEVER be resources, just class data that the user software really
    /// doesn't every touch.
    /// </summary>
    class SharedAnimations
    {
        //-------------------------
        //  MEMBER VARIABLES
        //-------------------------
        //  PUBLIC
        public List<FullAnimation> m_FullAnimationData = new List<FullAnimation>();

        //  PRIVATE
        private readonly string m_szXMLFile = "Content\\XML\\Animations.XML";
        private ScreenManager screenManager;
        private int iLoadingPercentage;

        /// <summary>
        /// lookup into the loaded animations, if we find a match, return index,
        /// else return -1
        /// </summary>
        /// <param name="szName"></param>
        /// <returns></returns>
        public int GetAnimationIndex(string szName)
        {
            // Linear search comparing names through HELPER.StringsAreIdenticalI, so the first
            // matching entry wins.
            for (int i = 0; i < m_FullAnimationData.Count; i++)
            {
                if (HELPER.StringsAreIdenticalI(m_FullAnimationData[i].szName, szName))
                {
                    //  we found a match at i
                    return i;
                }

            }

            //  no matches found!
            return -1;
        }

        /// <summary>
        /// return the number of animations loaded.
        /// </summary>
        public int Count
        {
            get
            {
                return m_FullAnimationData.Count;
            }
        }

        /// <summary>
        /// Draws and presents a frame directly, because loading blocks the normal game loop.
        /// </summary>
        private void DrawAFrame(int iPercentage)
        {
            SpriteBatch p_SpriteBatch = screenManager.SpriteBatch;

            GLOBALS.GraphicsDevice.Clear(Color.Black);
            p_SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            // draw the backdrop
            HELPER.DrawSprite(p_SpriteBatch, SharedGraphics.m_HelpScreen, ScreenMath.m_vLogicalScreenDims.X, Vector2.Zero, 0, SpriteEffects.None, Color.White);
            // Shows the iLoadingPercentage field; the iPercentage argument is not what gets drawn.
            SharedFonts.DrawString(p_SpriteBatch, eFonts.Miramonte_Bold, "Loading: " + iLoadingPercentage + "%", new Vector2(0, -35), Color.White,
                0.5f * ScreenMath.ScaleFactorVs800(), eFontJustification.Center);
            p_SpriteBatch.End();
            // Present is called by hand since no Draw cycle runs during loading.
            GLOBALS.GraphicsDevice.Present();

        }

        //  set of routines to load and save XML file
        private void LoadFullAnimationData()
        {
            // Loads synchronously; a missing file or malformed XML throws out of Initialize.
            // TitleContainer finds the file beside the program and takes the backslashes.
            XElement k = XElement.Load(TitleContainer.OpenStream(m_szXMLFile));
            IEnumerable<XElement> FULLANIMATIONDATA =
                from el in k.Elements("FULLANIMATIONDATA")
                select el;

            foreach (XElement el in FULLANIMATIONDATA)
            {
                FullAnimation p_FullAnimation = new FullAnimation();
                // The string casts give null for a missing element, but the int and float casts
                // throw when their element is missing.
                p_FullAnimation.szName = (string)el.Element("NAME");
                p_FullAnimation.szMenuName = (string)el.Element("MENUNAME");
                p_FullAnimation.szMenuHelpText = (string)el.Element("MENUHELPTEXT");
                p_FullAnimation.szCueName = (string)el.Element("CUENAME");
                p_FullAnimation.iNumSubAnimations = (int)el.Element("SUBANIMATIONS");

                //  find out what kind of animation we are using
                switch (((string)el.Element("ANIMATIONTYPE")).ToLower())
                {
                    case "looping":
                        p_FullAnimation.animationType = AnimationType.Looping;
                        break;
                    case "pingpong":
                        p_FullAnimation.animationType = AnimationType.PingPong;
                        break;
                    default:
                        break;
                };
                p_FullAnimation.iStartFrame = (int)el.Element("STARTFRAME");
                p_FullAnimation.iEndFrame = (int)el.Element("ENDFRAME");

                // SLIDE is required, while OFFSET and ROTATION are optional and keep their default
                // values when absent.
                XElement TempVector = el.Element("SLIDE");
                p_FullAnimation.vSlide.X = (float)TempVector.Element("X");
                p_FullAnimation.vSlide.Y = (float)TempVector.Element("Y");
                p_FullAnimation.vSlide.Z = (float)TempVector.Element("Z");

                TempVector = el.Element("OFFSET");
                if (TempVector != null)
                {
                    p_FullAnimation.vOffset.X = (float)TempVector.Element("X");
                    p_FullAnimation.vOffset.Y = (float)TempVector.Element("Y");
                    p_FullAnimation.vOffset.Z = (float)TempVector.Element("Z");
                }

                TempVector = el.Element("ROTATION");
                if (TempVector != null)
                {
                    p_FullAnimation.vRotation.X = (float)TempVector.Element("X");
                    p_FullAnimation.vRotation.Y = (float)TempVector.Element("Y");
                    p_FullAnimation.vRotation.Z = (float)TempVector.Element("Z");
                }
                m_FullAnimationData.Add(p_FullAnimation);
            }

            DrawAFrame(0);
            //  kick off the threads
            int c;
            
            c = 0;
            // Each load thread is started and then waited on before the next one, so loading runs
            // one animation at a time.
            foreach (FullAnimation it in m_FullAnimationData)
            {
                it.StartLoadAndProcessDataThread();
                while (!it.bIsLoaded)
                {
                    Thread.Sleep(10);
                }
                c++;
                // For example, with 8 animations, finishing the 3rd gives 100 * 3 / 8 = 37 by
                // integer division; the last always gives 100.
                iLoadingPercentage = (100 * c) / m_FullAnimationData.Count;
                DrawAFrame(iLoadingPercentage);
            }

            // wait for all the threads to finish.
            foreach (FullAnimation it in m_FullAnimationData)
            {
                // Every animation is already loaded after the loop above, so this pass only
                // rechecks that.
                while (!it.bIsLoaded)
                {
                    Thread.Sleep(10);
                }
            }
            
        }  

        /// <summary>
        /// read in the XML file
        /// </summary>
        public void Initialize( ScreenManager s)
        {
            screenManager = s;
            LoadFullAnimationData();
        }
    };
}
