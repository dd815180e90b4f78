/*
 * Keeps a list of avatar frames for a non-interactive dance scene and draws them over the base
 * scene. Each add appends a frame and reruns the layout, which puts one to four avatars on fixed
 * spots and places any avatar added beyond the fourth at a random spot spaced from the rest.
 * Callers address avatars by list index, with -1 meaning every avatar, to set and start idle or
 * dance animations. Removing an avatar shifts the indices of those after it, so indices returned
 * by AddAvatar can go stale.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using System.Collections.Generic;
using System;
using System.Linq; //.Select         

namespace GameStateManagement
{    
    /// <summary>
    /// There isn't a scene in the sense of an interactive environment. This merely manages:
    /// 1.) its background
    /// 2.) The avatars
    /// 
    /// </summary>
    class SceneManagerDance : SceneManagerBase
    {
        // this means the avatar was selected randomly. Note that if this SceneManager is created without a user's 
        // gamertag, it will randomly select an avatar           
        readonly int RANDOM = -1;

        /// <summary>
        /// Shares the value -1 with RANDOM: the animation methods read it as every avatar, while
        /// FigureOutAvatarPositionsAndPlace cannot tell it from RANDOM and so places nothing at
        /// random when given it.
        /// </summary>
        readonly int ALL = -1;

        // there's 4 convenient places to put avatars in a scene, so I thought I'd provide convenience functions for them:
        // Hmmm... this isn't too great with discussion bubbles
        static readonly AvatarPosition m_AvatarPosition1Player = new AvatarPosition(0, 0, 0, GLOBALS.fAvatarScale);
        /// <summary>
        /// Two avatars stand side by side on the X axis, one bubble radius left and right of the
        /// origin.
        /// </summary>
        static readonly AvatarPosition m_AvatarPosition2PlayerA = new AvatarPosition(-GLOBALS.fAvatarBubbleRadius, 0, 0, GLOBALS.fAvatarScale);
        static readonly AvatarPosition m_AvatarPosition2PlayerB = new AvatarPosition(GLOBALS.fAvatarBubbleRadius, 0, 0, GLOBALS.fAvatarScale);

        // (-x,+z)          (0,+z)          (+x,+z)
        //        \          |            /        
        //         \      (0,0,0)        /           
        //          \                  /
        // (-x,-z)   \               ./  (+x,-z)        
        static readonly AvatarPosition m_AvatarPosition3PlayerA = new AvatarPosition(-GLOBALS.fAvatarBubbleRadius, 0, -GLOBALS.fAvatarBubbleRadius, GLOBALS.fAvatarScale);
        /// <summary>
        /// In the three-avatar layout B stands alone at the front (+Z) on the centre line, while A
        /// and C sit back (-Z) and to either side.
        /// </summary>
        static readonly AvatarPosition m_AvatarPosition3PlayerB = new AvatarPosition(0, 0, GLOBALS.fAvatarBubbleRadius, GLOBALS.fAvatarScale);
        static readonly AvatarPosition m_AvatarPosition3PlayerC = new AvatarPosition(GLOBALS.fAvatarBubbleRadius, 0, -GLOBALS.fAvatarBubbleRadius, GLOBALS.fAvatarScale);

        //  (-x,+z)                 (+x,+z)
        //        \                 /
        //         \               / 
        //   (-x,0) \             / (+x,0)     
        //          \            /   
        //        (-x,-z)  (+x,-z)     
        static readonly AvatarPosition m_AvatarPosition4PlayerA = new AvatarPosition(-GLOBALS.fAvatarBubbleRadius, 0, GLOBALS.fAvatarBubbleRadius, GLOBALS.fAvatarScale);
        /// <summary>
        /// The four-avatar layout is a square: A and B at the front (+Z), C and D at the back (-Z),
        /// each one bubble radius from the centre on both axes.
        /// </summary>
        static readonly AvatarPosition m_AvatarPosition4PlayerB = new AvatarPosition(GLOBALS.fAvatarBubbleRadius, 0, GLOBALS.fAvatarBubbleRadius, GLOBALS.fAvatarScale);
        static readonly AvatarPosition m_AvatarPosition4PlayerC = new AvatarPosition(-GLOBALS.fAvatarBubbleRadius, 0, -GLOBALS.fAvatarBubbleRadius, GLOBALS.fAvatarScale);
        static readonly AvatarPosition m_AvatarPosition4PlayerD = new AvatarPosition(GLOBALS.fAvatarBubbleRadius, 0, -GLOBALS.fAvatarBubbleRadius, GLOBALS.fAvatarScale);




        // ---------------------------------------------------------


        public SceneManagerDance(string szSceneListFile) : base(szSceneListFile)
        {                                                            
        }

        //---------------------------------------------------------------------      
       
        private void ReallyAddAvatar(AvatarAndOwner ao, bool bIsSpecific, GenericAnimation gIdle, GenericAnimation gDance)
        {
            // The new frame takes the scene's current animation speed and is appended, and the
            // layout is then rerun with its index; for one to four avatars this moves every
            // existing avatar onto the fixed spots for the new count.
            AvatarFrame a = new AvatarFrame(ao, bIsSpecific, gIdle, gDance);                       

            a.AnimationSpeed = m_fAnimationSpeed;
            m_AvatarFrame.Add(a);

            FigureOutAvatarPositionsAndPlace(m_AvatarFrame.Count - 1);
        }

        //---------------------------------------------------------------------      
        /// <summary>
        /// The security for AvatarDescription data is that you can't directly read them,
        /// only setting them to null or not-null. So, typically what you do is call this function with
        /// a 'random PlayerIndex' or 'the specific Player Index for this HOST', and they get back
        /// the appropriate avatar.
        /// 
        /// </summary>
        public int AddAvatar(int PlayerIndex, bool bIsSpecific, GenericAnimation gIdle, GenericAnimation gDance)
        {            
            // The new frame is appended, so the count before adding is its index; with three
            // avatars present this returns 3.
            int iAvatarIndex = m_AvatarFrame.Count;

            AvatarAndOwner ao;

            // RANDOM (-1) asks for a random avatar; any other value is cast to the framework's
            // PlayerIndex enum, fully qualified because the parameter named PlayerIndex hides the
            // type.
            if (PlayerIndex == RANDOM)
            {
                ao = HELPAVATAR.GetRandomAvatarAndOwner();
            }            
            else
            {
                ao = HELPAVATAR.GetAvatarAndOwner((Microsoft.Xna.Framework.PlayerIndex)PlayerIndex);     //searching all the AvatarDescriptions for that gamer each frame is REALLY slow... perhaps 100 msec?
            }

            ReallyAddAvatar(ao, bIsSpecific, gIdle, gDance);
                              
            return iAvatarIndex;
        }

        public int AddAvatar(AvatarDescription ad, bool bIsSpecific, GenericAnimation gIdle, GenericAnimation gDance)
        {
            int iAvatarIndex = m_AvatarFrame.Count;
          
            AvatarAndOwner ao = HELPAVATAR.GetAvatarAndOwner(ad);
                        
            ReallyAddAvatar(ao, bIsSpecific, gIdle, gDance);

            return iAvatarIndex;
        }


        public bool RemoveAvatar(int iAvatarIndex)
        {
            // Only the upper bound is checked: an index at or past the count returns false, while
            // a negative one reaches List.RemoveAt, which throws.
            if (iAvatarIndex >= m_AvatarFrame.Count)
            {
                return false;
            }
            
            // RemoveAt shifts later frames down by one; the layout then runs with ALL, so one to
            // four remaining avatars snap to the fixed spots, while with five or more every avatar
            // keeps its position.
            m_AvatarFrame.RemoveAt(iAvatarIndex);
            FigureOutAvatarPositionsAndPlace(ALL);

            return true;
        }

        public bool RemoveAllAvatars()
        {                              
            // No layout pass is needed on an empty list; the method always returns true.
            m_AvatarFrame.Clear();

            return true;
        }





        /// <summary>
        /// Each frame's m_szGamerTagOwner comes back in frame order, so entry k of the returned
        /// list names the avatar at index k.
        /// </summary>
        public List<string> GetAvatarNamesForMenu()
        {
            List<string> l = new List<string>();

            foreach (AvatarFrame a in m_AvatarFrame)
            {
                l.Add(a.AvatarAndOwner.m_szGamerTagOwner);
            }

            return l;
        }


        /// <summary>
        /// Returns true as soon as any other non-null frame lies closer than fRadius to v in 3D;
        /// the frame at iThisAvatar is skipped so an avatar being re-placed does not collide with
        /// its own old position.
        /// </summary>
        private bool IsTooCloseToExistingAvatar(int iThisAvatar, Vector3 v, float fRadius)
        {
            for (int i=0; i<m_AvatarFrame.Count; i++)
            {
                if (m_AvatarFrame[i] != null && i != iThisAvatar)
                {
                    float fDistance = (v - m_AvatarFrame[i].Position).Length();
                    if ( fDistance < fRadius)
                    {
                        return true;
                    }
                }
            }          

            return false;
        }

        /// <summary>
        /// Searches in stages: the square side fBigRadius starts at a quarter of the arena width
        /// and grows by 1.3 while within the width, and at each size the spacing is first two
        /// bubble radii, then one (the next halving drops below one radius and ends that loop).
        /// Each pair gets 50 random tries, so with an arena width of 100 the sizes are 25, 32.5,
        /// 42.25, 54.9, 71.4 and 92.8, giving at most 600 tries.
        /// </summary>
        public bool RandomlyPlaceAnAvatarOnScreen(int i)
        {
            Vector3 v = new Vector3();
            
            bool bFoundAGoodPlace = false;               

            for (double fBigRadius = GLOBALS.fAvatarArenaWidth/4; fBigRadius <= GLOBALS.fAvatarArenaWidth && !bFoundAGoodPlace; fBigRadius *= 1.3)
            {
                for (float fSmallRadius = GLOBALS.fAvatarBubbleRadius*2; fSmallRadius >= GLOBALS.fAvatarBubbleRadius && !bFoundAGoodPlace; fSmallRadius /= 2)
                {
                    for (int y = 0; y < 50 && !bFoundAGoodPlace; y++)
                    {
                        // X and Z are uniform across a square of side fBigRadius centred on the
                        // origin; with fBigRadius 25 each lies in [-12.5, 12.5).
                        v.X = (float) ((HELPER.m_Random.NextDouble() * fBigRadius) - fBigRadius/2.0f);
                        v.Y =  0f;
                        v.Z = (float) ((HELPER.m_Random.NextDouble() * fBigRadius) - fBigRadius/2.0f);

                        if (!IsTooCloseToExistingAvatar(i, v, fSmallRadius))
                        {
                            bFoundAGoodPlace = true;
                            // The break leaves the try loop, and the bFoundAGoodPlace test in both
                            // outer loop conditions ends them too, so v keeps the accepted point.
                            break;
                        }
                    }
                }
            }

            // On failure the frame keeps its previous position.
            if (!bFoundAGoodPlace)
            {
                return false;
            }

            // OK, after all that hemming and hawing, we really get down to it right here:
            m_AvatarFrame[i].SetPosition(new AvatarPosition(v, GLOBALS.fAvatarScale) );
            return true;
        }

        

        /// <summary>
        /// Frames are placed in index order, each tested against the current positions of all
        /// others, so later frames still at their old spots constrain earlier ones. The first
        /// failure returns false at once, leaving frames already moved at their new spots and the
        /// rest untouched.
        /// </summary>
        public bool RandomlyPlaceAvatarsOnScreen()
        {
            for (int i = 0; i < m_AvatarFrame.Count; i++)
            {
                if (!RandomlyPlaceAnAvatarOnScreen(i))
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// For one to four frames every frame is moved to that count's fixed layout whatever
        /// iNewAvatar is. For five or more only frame iNewAvatar is placed at random, and -1 places
        /// none; with zero frames nothing happens.
        /// </summary>
        private void FigureOutAvatarPositionsAndPlace(int iNewAvatar)
        {  
            switch (m_AvatarFrame.Count)
            {
                case 0:
                    break;

                case 1:
                    m_AvatarFrame[0].SetPosition(m_AvatarPosition1Player);                    
                    break;

                case 2:
                    m_AvatarFrame[0].SetPosition(m_AvatarPosition2PlayerA);
                    m_AvatarFrame[1].SetPosition(m_AvatarPosition2PlayerB);                    
                    break;

                case 3:
                    m_AvatarFrame[0].SetPosition(m_AvatarPosition3PlayerA);
                    m_AvatarFrame[1].SetPosition(m_AvatarPosition3PlayerB);
                    m_AvatarFrame[2].SetPosition(m_AvatarPosition3PlayerC);
                    break;

                case 4:
                    m_AvatarFrame[0].SetPosition(m_AvatarPosition4PlayerA);
                    m_AvatarFrame[1].SetPosition(m_AvatarPosition4PlayerB);
                    m_AvatarFrame[2].SetPosition(m_AvatarPosition4PlayerC);
                    m_AvatarFrame[3].SetPosition(m_AvatarPosition4PlayerD);
                    break;

                default:
                    if (iNewAvatar != RANDOM)
                    {
                        RandomlyPlaceAnAvatarOnScreen(iNewAvatar);
                    }
                    break;

            }

        }

        //---------------------------------------------------------------------          
        [System.Diagnostics.Conditional("DEBUG")]
        public void CheckIndex(int iIndex)
        {
            // Only copies the index and count into locals and changes no state; the Conditional
            // attribute also drops calls to this method from builds without the DEBUG symbol.
            int index = iIndex;
            int count = m_AvatarFrame.Count;            
        }

        public void SetDanceAnimation(int iIndex, bool bIsSpecific, bool bOverride,  GenericAnimation g, bool bLooping)
        {
            // ALL (-1) applies the animation to every frame; any other index goes straight to the
            // list indexer, which throws when out of range.
            if (iIndex == ALL)
            {
                foreach (AvatarFrame af in m_AvatarFrame)
                {
                    af.SetDanceAnimation(bIsSpecific, bOverride, g);
                }
            }
            else
            {
                m_AvatarFrame[iIndex].SetDanceAnimation(bIsSpecific, bOverride, g);
            }
        

        }

        /// <summary>
        /// Preset variant of the same ALL-or-one dispatch, passing bLooping on to each frame.
        /// </summary>
        public void SetDanceAnimation(int iIndex, bool bIsSpecific, bool bOverride, AvatarAnimationPreset preset, bool bLooping)
        {
            if (iIndex == ALL)
            {
                foreach (AvatarFrame af in m_AvatarFrame)
                {
                    af.SetDanceAnimation(bIsSpecific, bOverride, preset, bLooping);
                }
            }
            else
            {
                m_AvatarFrame[iIndex].SetDanceAnimation(bIsSpecific, bOverride, preset, bLooping);
            }
        }

        /// <summary>
        /// Named-animation variant; SetRandomDanceAnimationsAtRandomTimes calls it one index at a
        /// time.
        /// </summary>
        public void SetDanceAnimation(int iIndex, bool bIsSpecific, bool bOverride, string szCustomAnimation, bool bLooping)
        {            
            if (iIndex == ALL)
            {
                foreach (AvatarFrame af in m_AvatarFrame)
                {
                    af.SetDanceAnimation(bIsSpecific, bOverride, szCustomAnimation, bLooping);
                }
            }
            else
            {
                m_AvatarFrame[iIndex].SetDanceAnimation(bIsSpecific, bOverride, szCustomAnimation, bLooping);
            }
        }




        /// <summary>
        /// Idle counterparts of the SetDanceAnimation overloads, with the same rule that ALL (-1)
        /// means every frame.
        /// </summary>
        public void SetIdleAnimation(int iIndex, bool bIsSpecific, bool bOverride, GenericAnimation g, bool bLooping)
        {
            if (iIndex == ALL)
            {
                foreach (AvatarFrame af in m_AvatarFrame)
                {
                    af.SetIdleAnimation(bIsSpecific, bOverride, g);
                }
            }
            else
            {
                m_AvatarFrame[iIndex].SetIdleAnimation(bIsSpecific, bOverride, g);
            }
        


        }

        public void SetIdleAnimation(int iIndex, bool bIsSpecific, bool bOverride, AvatarAnimationPreset preset, bool bLooping)
        {
            if (iIndex == ALL)
            {
                foreach (AvatarFrame af in m_AvatarFrame)
                {
                    af.SetIdleAnimation(bIsSpecific, bOverride, preset, bLooping);
                }
            }
            else
            {
                m_AvatarFrame[iIndex].SetIdleAnimation(bIsSpecific, bOverride, preset, bLooping);
            }
        }

        public void SetIdleAnimation(int iIndex, bool bIsSpecific, bool bOverride,  string szCustomAnimation, bool bLooping)
        {
            if (iIndex == ALL)
            {
                foreach (AvatarFrame af in m_AvatarFrame)
                {
                    af.SetIdleAnimation(bIsSpecific, bOverride, szCustomAnimation, bLooping);
                }
            }
            else
            {
                m_AvatarFrame[iIndex].SetIdleAnimation(bIsSpecific, bOverride, szCustomAnimation, bLooping);
            }
        }




        public void StartIdleAnimation(int iIndex)
        {
            if (iIndex == ALL)
            {
                foreach (AvatarFrame af in m_AvatarFrame)
                {
                    af.StartIdleAnimation();
                }
            }
            else
            {
                m_AvatarFrame[iIndex].StartIdleAnimation();
            }

        }

        /// <summary>
        /// Each frame is started before its jump, so the random time applies to the animation just
        /// started; with ALL every frame is jumped separately.
        /// </summary>
        public void StartDanceAnimation(int iIndex, bool bJumpToRandomTime)
        {
            if (iIndex == ALL)
            {
                foreach (AvatarFrame af in m_AvatarFrame)
                {
                    af.StartDanceAnimation();
                    if (bJumpToRandomTime)
                    {
                        af.JumpToRandomAnimationTime();
                    }
                }
            }
            else
            {
                m_AvatarFrame[iIndex].StartDanceAnimation();
                if (bJumpToRandomTime)
                {
                    m_AvatarFrame[iIndex].JumpToRandomAnimationTime();
                }
            }
        }


        //-----------------------------------------------------------------------


        public void SetRandomDanceAnimationsAtRandomTimes()
        {
            // Each frame draws its own index in [0, SharedAnimations.Count), so two frames may get
            // the same animation; it is set by name with bIsSpecific false and override and
            // looping on, then started with a jump to a random time.
            for (int i = 0; i < m_AvatarFrame.Count; i++)
            {
                int iRand = HELPER.m_Random.Next(GLOBALS.SharedAnimations.Count);

                SetDanceAnimation(i, false, true,  GLOBALS.SharedAnimations.m_FullAnimationData[iRand].szName, true);
                StartDanceAnimation(i, true);                
            }
        }


        //-----------------------------------------------------------------------


        

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // The base scene is drawn first, then each avatar frame in list order with the same
            // sprite batch.
            base.Draw(gameTime,spriteBatch);  // draw ZBufferSprites
            
            foreach (AvatarFrame af in m_AvatarFrame)
            {
                af.Draw(spriteBatch);
            }





        }

    }      
}
