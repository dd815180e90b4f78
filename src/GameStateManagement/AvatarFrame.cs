/*
 * Shows one user's avatar in a 3D scene, with its owner's details and rating stats. AvatarFrame
 * builds an AvatarDescription from the owner's raw bytes and hands it to an AvatarWrapperCustom
 * renderer. The frame keeps an idle and a dance animation and starts whichever the caller asks
 * for. It also tracks the avatar's foot position and size, which give a centre point, a picking
 * sphere and a projected screen point. UpdateCamera and SetPosition must be called before Update,
 * because Update projects with the stored camera and position. Draw renders nothing until the
 * first Update has run.
 */
#region Using Statements
using System;
using System.Xml.Serialization;
using System.Xml.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace GameStateManagement
{
    /// <summary>
    /// Rating summary for an avatar. The parameterless constructor gives the "no stats" state:
    /// category Unset, rating -1 and count 0.
    /// </summary>
    class AvatarStats
    {
        /// <summary>
        /// Unset is the only value IsValid checks; fRating and uiCount are never checked.
        /// </summary>
        public GLOBALS.eRatingCategory CurrentViewingCategory;
        public float fRating;
        public UInt32 uiCount;

        /// <summary>
        /// AvatarFrame holds this default until SetStats replaces it.
        /// </summary>
        public AvatarStats()
        {
            CurrentViewingCategory = GLOBALS.eRatingCategory.Unset;
            fRating = -1.0f;
            uiCount = 0;
        }

        /// <summary>
        /// The count starts at zero here, so stats built this way report no ratings.
        /// </summary>
        public AvatarStats(GLOBALS.eRatingCategory p_CurrentViewingCategory, float p_fRating)
        {
            CurrentViewingCategory = p_CurrentViewingCategory;
            fRating = p_fRating;
            uiCount = 0;
        }
        public AvatarStats(GLOBALS.eRatingCategory p_CurrentViewingCategory, float p_fRating, UInt32 p_uiCount)
        {
            CurrentViewingCategory = p_CurrentViewingCategory;
            fRating = p_fRating;
            uiCount = p_uiCount;
        }
    
    /// <summary>
    /// Validity depends only on the category, so a set category paired with rating -1 still counts
    /// as valid.
    /// </summary>
    public bool IsValid()
    {
        if ( CurrentViewingCategory == GLOBALS.eRatingCategory.Unset)
        {
            return false;
        }
        return true;
    }
    }
    class AvatarFrame
    {
        AvatarAndOwner m_AvatarAndOwner;
        AvatarStats m_AvatarStats;
        /// <summary>
        /// Holds the foot position m_v and the size m_fSize; MidPosition, GetBoundingSphere, Update
        /// and DrawAvatarBody all read it.
        /// </summary>
        AvatarPosition m_AvatarPosition;

        AvatarDescription m_AvatarDescription;
        /// <summary>
        /// Recomputed on every Update by projecting the foot position; the text and marker drawing
        /// use it as their anchor.
        /// </summary>
        Vector2 m_vScreenPositionOfAvatar2D;
        AvatarWrapperCustom m_AvatarWrapperCustom;

        /// <summary>
        /// Set by the first Update; until then DrawAvatarBody skips drawing, so the renderer never
        /// draws before it has been updated.
        /// </summary>
        bool m_bFirstUpdateHappened;

        /// <summary>
        /// Stored by UpdateCamera; Update and DrawAvatarBody read its matrices again each frame.
        /// </summary>
        Camera m_Camera;

        GenericAnimation m_IdleAnimation;
        GenericAnimation m_DanceAnimation;
        /// <summary>
        /// When true, Set*Animation calls without override are ignored. The dance and the idle
        /// setters share this one flag.
        /// </summary>
        bool m_bIsSpecificDanceAnimation;


        /// <summary>
        /// Position and camera are not set here, so SetPosition and UpdateCamera must follow before
        /// Update runs.
        /// </summary>
        public AvatarFrame(AvatarAndOwner p_AvatarAndOwner, bool bIsSpecific, GenericAnimation IdleAnimation, GenericAnimation DanceAnimation)
        {
            m_AvatarAndOwner = p_AvatarAndOwner;
            m_AvatarStats = new AvatarStats();
            m_AvatarDescription = new AvatarDescription(p_AvatarAndOwner.m_bRawData);
            m_AvatarWrapperCustom = new AvatarWrapperCustom(m_AvatarDescription);
            m_bFirstUpdateHappened = false;

            m_vScreenPositionOfAvatar2D = new Vector2();

            // Each field holds a new GenericAnimation built from the argument, not the caller's
            // own object.
            m_IdleAnimation = new GenericAnimation(IdleAnimation);
            m_DanceAnimation = new GenericAnimation(DanceAnimation);

            m_bIsSpecificDanceAnimation = bIsSpecific;


        }

        public AvatarDescription AvatarDescription
        {
            get { return m_AvatarDescription; }
        }

        public Vector3 AmbientLightColor
        {
            get { return m_AvatarWrapperCustom.AmbientLightColor; }
            set { m_AvatarWrapperCustom.AmbientLightColor = value; }
        }

        public Vector3 LightColor
        {
            get { return m_AvatarWrapperCustom.LightColor; }
            set { m_AvatarWrapperCustom.LightColor = value; }
        }

        public Vector3 LightDirection
        {
            get { return m_AvatarWrapperCustom.LightDirection; }
            set { m_AvatarWrapperCustom.LightDirection = value; }
        }


        public Vector3 Position
        {
            get { return m_AvatarPosition.m_v; }
        }

        public AvatarPosition AvatarPosition
        {
            get 
            { 
                return m_AvatarPosition; 
            }
        }
        
        public Vector3 MidPosition
        {
            get
            {
                // Example: feet at Y=0 with size 2 give a centre at Y=1.
                Vector3 v3 = m_AvatarPosition.m_v;
                float fSize = m_AvatarPosition.m_fSize / 2.0f; // the "origin" of the avatar is at it's feet, so we have to raise it by a half to get it's center.
                v3.Y += fSize;
                return v3;
            }

        }

        public AvatarAndOwner AvatarAndOwner
        {
            get { return m_AvatarAndOwner; }
        }

        public float AnimationSpeed
        {
            get { return m_AvatarWrapperCustom.AnimationSpeed; }
            set { m_AvatarWrapperCustom.AnimationSpeed = value; }
        }

        /// <summary>
        /// Pushes the matrices to the renderer now and keeps the camera, so later frames pick up
        /// any change in its matrices.
        /// </summary>
        public void UpdateCamera(Camera p_Camera)
        {
            m_Camera = p_Camera;
            m_AvatarWrapperCustom.View = m_Camera.ViewMatrix;
            m_AvatarWrapperCustom.Projection = m_Camera.ProjectionMatrix;
        }

        public void SetStats(GLOBALS.eRatingCategory p_Category, float p_fRating, UInt32 p_uiCount)
        {
            // Replaces the whole record; passing Unset as the category makes the stats drawing
            // show the "no stats" line.
            m_AvatarStats = new AvatarStats(p_Category, p_fRating, p_uiCount);
        }

        public void SetPosition(AvatarPosition p_AvatarPosition)
        {
            m_AvatarPosition = p_AvatarPosition;
            // The renderer first gets the raw foot position; DrawAvatarBody later overwrites it
            // with the standing offset added.
            m_AvatarWrapperCustom.Position = p_AvatarPosition.m_v;
        }

        public BoundingSphere GetBoundingSphere()
            {
            // The sphere is centred on MidPosition with a radius of half the size, so it spans
            // feet to head: size 2 at Y=0 covers Y 0 to 2.
            float radius = m_AvatarPosition.m_fSize / 2.0f; // the "origin" of the avatar is at it's feet, so we have to raise it by a half to get it's center.
            return new BoundingSphere( MidPosition, radius);
        }

        /// <summary>
        /// Returns the distance along the ray to the sphere, or null on a miss, so callers can
        /// compare hits to pick the nearest avatar.
        /// </summary>
        public float? IntersectedByRay(Ray ray)
        {
            BoundingSphere bs = GetBoundingSphere();
            return bs.Intersects(ray);
        }

        /// <summary>
        /// Draws five left-aligned lines (owner, medals, comment, average rating, count), stepping
        /// 3 units down from the anchor for each one.
        /// </summary>
        private void DrawAvatarTextForSingleRating(SpriteBatch spriteBatch, AvatarAndOwner avatarAndOwner, float fAverageRating, UInt32 uiCount, Vector2 vAvatarPosition, eFonts font, Color color, float fFontSize, eFontJustification fontJustification)
        {
                /// Owner stuf
                SharedFonts.DrawString(spriteBatch,
                    font,
                    "Owner:        " + avatarAndOwner.m_szGamerTagOwner,
                    vAvatarPosition + new Vector2(0,1),
                    color,
                    fFontSize,
                    fontJustification);

                SharedFonts.DrawString(spriteBatch,
                    font,
                    "Owner Medals: " + avatarAndOwner.m_uiMedals,
                    vAvatarPosition + new Vector2(0, 4),
                    color,
                    fFontSize,
                    fontJustification);

                SharedFonts.DrawString(spriteBatch, 
                    font, 
                    "Comment:      " +  avatarAndOwner.m_szCommentFromOwner,
                    vAvatarPosition + new Vector2(0, 7),
                    color,
                    fFontSize,
                    fontJustification);

                /// Rating stuff
                SharedFonts.DrawString(spriteBatch,
                    font,
                    "Avg Rating:   " + fAverageRating,
                    vAvatarPosition + new Vector2(0, 10),
                    color,
                    fFontSize,
                    fontJustification);
                SharedFonts.DrawString(spriteBatch,
                    font,
                    "# Ratings:    " + uiCount,
                    vAvatarPosition + new Vector2(0, 13),
                    color,
                    fFontSize,
                    fontJustification);
            }

        /// <summary>
        /// With bOverride true this always returns true. Otherwise it returns true only when the
        /// current animation is not marked specific, so a specific animation stays locked until an
        /// override call.
        /// </summary>
        bool ShouldWeUpdate( bool bOverride)
        {
            bool bShouldWeUpdate = false;
            if (bOverride == false)
            {
                if (m_bIsSpecificDanceAnimation == false)
                {
                    bShouldWeUpdate = true;
                }
            }
            else
            {
                bShouldWeUpdate = true;
            }
            return bShouldWeUpdate;
        }

        /// <summary>
        /// When the gate passes, the new animation also resets the specific flag to bIsSpecific.
        /// </summary>
        public void SetDanceAnimation(bool bIsSpecific, bool bOverride, GenericAnimation g)
        {
            if (ShouldWeUpdate(bOverride))
            {
                m_DanceAnimation = new GenericAnimation(g);
                m_bIsSpecificDanceAnimation = bIsSpecific;
            }
        }

        /// <summary>
        /// Wraps the preset as a GenericAnimation and goes through the same gate.
        /// </summary>
        public void SetDanceAnimation(bool bIsSpecific, bool bOverride, AvatarAnimationPreset preset, bool bLooping)
        {
            SetDanceAnimation(bIsSpecific, bOverride, new GenericAnimation(preset, bLooping));
        }


        public void SetDanceAnimation(bool bIsSpecific, bool bOverride, string szCustomAnimation, bool bLooping)
        {
            SetDanceAnimation(bIsSpecific, bOverride, new GenericAnimation(szCustomAnimation, bLooping));
        }



        /// <summary>
        /// This shares the dance gate and writes the same flag, so an idle set with bIsSpecific
        /// true also blocks later non-override dance changes.
        /// </summary>
        public void SetIdleAnimation(bool bIsSpecific, bool bOverride, GenericAnimation g)
        {
            if (ShouldWeUpdate(bOverride))
            {
                m_IdleAnimation = new GenericAnimation(g);
                m_bIsSpecificDanceAnimation = bIsSpecific;
            }
        }

        public void SetIdleAnimation(bool bIsSpecific, bool bOverride, AvatarAnimationPreset preset, bool bLooping)
        {
            SetIdleAnimation(bIsSpecific, bOverride, new GenericAnimation(preset, bLooping));
        }


        public void SetIdleAnimation(bool bIsSpecific, bool bOverride, string szCustomAnimation, bool bLooping)
        {
            SetIdleAnimation(bIsSpecific, bOverride, new GenericAnimation(szCustomAnimation, bLooping));
        }


        /// <summary>
        /// Setting an animation doesn't play it; this starts whatever idle animation is stored now.
        /// </summary>
        public void StartIdleAnimation()
        {
            StartAnimation( m_IdleAnimation);
        }

        public void StartDanceAnimation()
        {
            StartAnimation(m_DanceAnimation);
        }


        /// <summary>
        /// Preset animations go to the renderer by enum, custom ones by name; both keep their
        /// looping setting.
        /// </summary>
        void StartAnimation(GenericAnimation g)
        {
            if (g.bIsPreset)
            {
                m_AvatarWrapperCustom.StartPresetAnimation(g.PresetAnimation, g.bLooping);
            }
            else
            {
                m_AvatarWrapperCustom.StartCustomAnimation(g.szCustomAnimation, g.bLooping);
            }
        }

        public void JumpToRandomAnimationTime()
        {
            m_AvatarWrapperCustom.JumpToRandomAnimationTime();
        }

        
        /// <summary>
        /// The renderer is advanced after the projection each frame.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (m_bFirstUpdateHappened == false)
            {
                m_bFirstUpdateHappened = true;
            }

            // Projects the foot point, not MidPosition, through the logical viewport with an
            // identity world matrix. Only X and Y are kept; the depth is dropped.
            Vector3 v = ScreenMath.m_LogicalViewport.Project(m_AvatarPosition.m_v, m_Camera.ProjectionMatrix, m_Camera.ViewMatrix, Matrix.Identity);
            m_vScreenPositionOfAvatar2D.X = v.X;
            m_vScreenPositionOfAvatar2D.Y = v.Y;
            m_AvatarWrapperCustom.Update(gameTime);
       }
        
        
        /// <summary>
        /// Marks the projected foot point with a small red centred "C".
        /// </summary>
        void DrawAvatarExtents(SpriteBatch spriteBatch)
        {
           SharedFonts.DrawString(spriteBatch, eFonts.Gamefont, "C", m_vScreenPositionOfAvatar2D + new Vector2(0, 0), Color.Red, 0.25f, eFontJustification.Center);
        }


        void DrawAvatarStats(SpriteBatch spriteBatch)
        {
            // An invalid (Unset) category falls back to a single notice line instead of the
            // five-line block.
            if (m_AvatarStats.IsValid())
            {
                DrawAvatarTextForSingleRating(spriteBatch, m_AvatarAndOwner, m_AvatarStats.fRating, m_AvatarStats.uiCount, m_vScreenPositionOfAvatar2D, eFonts.Gamefont, Color.White, 0.5f, eFontJustification.Left);
            }
            else
            {
                SharedFonts.DrawString(spriteBatch, eFonts.Gamefont, "NO STATS FOR THIS AVATARS", m_vScreenPositionOfAvatar2D + new Vector2(0, 1), Color.White, 0.5f, eFontJustification.Left);
            }
        }



        void DrawAvatarBody(SpriteBatch spriteBatch)
        { 
            if (m_bFirstUpdateHappened == true)
            {
                // Places the renderer at the feet plus the shared standing offset, resets rotation
                // to zero and scales by the avatar's size.
                m_AvatarWrapperCustom.Position = m_AvatarPosition.m_v + GLOBALS.vStandingAvatarOffset;
                m_AvatarWrapperCustom.Rotation = new Vector3(0, 0, 0);
                m_AvatarWrapperCustom.Scale = m_AvatarPosition.m_fSize;

                // The matrices are read again here because the camera may have moved since
                // UpdateCamera or Update.
                m_AvatarWrapperCustom.View = m_Camera.ViewMatrix;
                m_AvatarWrapperCustom.Projection = m_Camera.ProjectionMatrix;

            // This call is still inside the first-update check, so nothing is drawn before Update
            // has run once.
            m_AvatarWrapperCustom.Draw();
        }
        }
        
        
        //////////////////////////////////////
        ///
        /// OK... We break the draw into two pieces. The above function, the DrawAvatarBody needs to be called within a spritebatch.begin/spritebatch.end. Since the renderer inside the avatarrenderer uses sprites to 
        /// txt (such as in the NXE) we have to use spritebatches too. In addition, for some reason, spritebatches don't work inside Camera3Dbegin/Camera3Dend - my guess is that the sprite assumes UI 2D stuff.
        /// Also, the text has to be drawn inside the spritebatch.begin/spritebatch.end, since we are drawing text
        ///
        /// We've started to split this off into it's own function. It exits on it's own spritebatch begin/end, but it doesn't matter, since we are seeing the world thru the prism of the camera, which is 3d.
        ///////////////////////////////////////
        
        public void Draw(SpriteBatch spriteBatch)
        {
            // Only the body is drawn here; the stats text and the extent marker are separate
            // private methods.
            DrawAvatarBody(spriteBatch);
        }


    }


}
