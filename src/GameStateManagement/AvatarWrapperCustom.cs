/*
 * Wraps an avatar renderer together with the animation that currently drives it, so a caller can
 * set a description, start a preset or named custom animation, then call Update and Draw each
 * frame. Update advances whichever source is active, a preset AvatarAnimation or a
 * CustomAvatarAnimationPlayer, and stores its bone transforms, which Draw passes to the renderer
 * with the current expression. When the active animation reaches its end, Update switches to a
 * randomly chosen standing preset. Position, Rotation and Scale are turned into a world matrix on
 * every Draw, and the lighting properties forward straight to the renderer.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using CustomAvatarAnimation;
using Microsoft.Xna.Framework.Content;

namespace GameStateManagement
{
    public class AvatarWrapperCustom
    {
        static ContentManager Content;
        static GraphicsDevice  graphicsDevice;

        Random random = new Random();

        /// <summary>
        /// Position, Rotation and Scale are only read through World, so changes take effect on the
        /// next Draw.
        /// </summary>
        public Vector3 Position = Vector3.Zero;
        public Vector3 Rotation = Vector3.Zero;
        public float   Scale    = 1;

        /// <summary>
        /// Counts preset-mode Update calls so that only every n-th call advances the preset
        /// animation.
        /// </summary>
        int iFrameCounter = 0;
        float m_fAnimationSpeed = 1.0f;

        AvatarAnimation PresetAnimation;            // Standard animation
        CustomAvatarAnimationPlayer CurrentCustomAnimation;    // Current custom animation
        AvatarExpression customExpression = new AvatarExpression();                 // Custom expression
        IList<Matrix> currentBoneTransforms;                // Current transform

        AnimationSource currentSource;              // Current animation source

        int             iCurrentAnimationIndex;     // Current animation index (preset or custom)
        /// <summary>
        /// PlayRandomIdle does not change this flag, so the idle chosen after an animation ends
        /// inherits the looping setting of that animation.
        /// </summary>
        bool            bLoopingAnimation;          // script says whether the animation has to be looped.

        static bool isPC = false;                   // Does the current avatar live on a PC


        //-----------------------------------------
        Matrix m_view = new Matrix();
        Matrix m_projection = new Matrix();

        public Matrix View
        {
            get { return m_view; }
            set { m_view = value; }
        }

        public Matrix Projection
        {
            get { return m_projection; }
            set { m_projection = value; }
        }

        private Matrix World
        {
            get
            {
                // With XNA's row-vector order, the avatar is scaled first, then rotated with
                // Rotation.Y as yaw, Rotation.X as pitch and Rotation.Z as roll, then moved to
                // Position.
                return Matrix.CreateScale(Scale) *
                       Matrix.CreateFromYawPitchRoll(Rotation.Y, Rotation.X, Rotation.Z) *
                       Matrix.CreateTranslation(Position);
            }
        }

        AvatarDescription m_description;
        AvatarRenderer m_Renderer;

        public static void Initialize(GraphicsDevice gfxDevice, ContentManager cnt)
        {
            Content = cnt;
            graphicsDevice = gfxDevice;
        }

        AvatarExpression expression;

        public static bool IsPC
        {
            get { return isPC; }
        }

        // The current avatar description
        public AvatarDescription Description
        {
            set
            {
                m_description = value;
                // Every assignment builds a fresh AvatarRenderer for the new description, so the
                // lighting and IsLoaded properties depend on this having run.
                m_Renderer = new AvatarRenderer(m_description, true);
            }
            get { return m_description; }
        }

        // The avatar current expression
        public AvatarExpression Expression
        {
            set
            {
                expression = value;
            }
            get
            {
                return expression;
            }
        }
        //---------------------------------------------
        // Create the avatar with a given description
        public AvatarWrapperCustom(AvatarDescription desc)
        {
            Description = desc;

            // The renderer made by the Description setter is disposed and another is built for the
            // same description; View and Projection are still all-zero matrices here unless set,
            // and Draw copies them again before drawing.
            m_Renderer.Dispose();
            m_Renderer = new AvatarRenderer(desc, true);

            m_Renderer.View = View;
            m_Renderer.Projection = Projection;
            m_Renderer.World = World;

            // The constructor ends in a random standing preset via SetupAnimationObjects, so
            // Update always has an animation to advance.
            currentSource = AnimationSource.Preset;

            iCurrentAnimationIndex = 0;
            bLoopingAnimation=false;

            SetupAnimationObjects();
        }

        // Load various animation objects
        protected void SetupAnimationObjects()
        {
            PlayRandomIdle();
        }

        // These are the avatar animation presets, which is when you have no animation in the queue
        private void PlayRandomIdle()
        {
            currentSource = AnimationSource.Preset;
            // The idle is a preset picked by HELPER.GetRandomStandAnimation and rewound to its
            // start.
            PresetAnimation = new AvatarAnimation(HELPER.GetRandomStandAnimation());
            PresetAnimation.CurrentPosition = TimeSpan.Zero;
        }

        public void StartPresetAnimation(AvatarAnimationPreset avatarAnimationPreset, bool p_bLoopingAnimation)
        {
            bLoopingAnimation = p_bLoopingAnimation;

             // For presets the index holds the preset's integer value; for custom animations it
             // holds the position in the shared animation list.
             iCurrentAnimationIndex = (int)avatarAnimationPreset;
             PresetAnimation = new AvatarAnimation(avatarAnimationPreset);
             PresetAnimation.CurrentPosition = TimeSpan.Zero;
             currentSource = AnimationSource.Preset;

        }

        // Start a custom animation
        public void StartCustomAnimation(string szAnimation, bool p_bLoopingAnimation)
        {
            // The name is resolved to an index in the shared list, and that entry's processed
            // keyframes build a new player starting at the beginning.
            int iAnimation = GLOBALS.SharedAnimations.GetAnimationIndex(szAnimation);
            bLoopingAnimation = p_bLoopingAnimation;
            iCurrentAnimationIndex = iAnimation;
            CustomAvatarAnimationData anim = GLOBALS.SharedAnimations.m_FullAnimationData[iAnimation].m_CustomAvatarAnimationDataProcessed;
            CurrentCustomAnimation = new CustomAvatarAnimationPlayer(anim.Name, anim.Length, anim.Keyframes);
            currentSource = AnimationSource.Custom;
        }

        public void JumpToRandomAnimationTime()
        {
            // Only valid after StartCustomAnimation, the only place CurrentCustomAnimation is
            // assigned.
            CurrentCustomAnimation.JumpToRandomAnimationTime();
        }

        public float AnimationSpeed
        {
            get
            {
                return m_fAnimationSpeed;
            }

            set
            {
                // Multiplies elapsed ticks in Update, so 0.5 plays at half speed and 2 at double
                // speed.
                m_fAnimationSpeed = value;
            }
        }
        // Update the avatar
        public void Update(GameTime gameTime)
        {
            bool bAutoLoop = false;
            switch (currentSource)
            {
                case AnimationSource.Preset:
                {
                    // The preset is advanced only once per iDivider calls, with a delta iDivider
                    // times larger, so playback speed is kept while work drops as avatars are
                    // added: 1 to 8 avatars give 1, 9 to 16 give 2, 17 give 3.
                    int iDivider = (GLOBALS.iNumberOfAvatarsOnScreen - 1) / 8 + 1;
                    TimeSpan timeDelta;
                    timeDelta = new TimeSpan(iDivider * (long)(gameTime.ElapsedGameTime.Ticks * m_fAnimationSpeed));
                    
                    // With iDivider 2 and 166,666 ticks per frame at speed 1, every second call
                    // advances the preset by 333,332 ticks.
                    if ((iFrameCounter++)%(iDivider)==0)
                    {
                        PresetAnimation.Update(timeDelta, bLoopingAnimation);
                        currentBoneTransforms = PresetAnimation.BoneTransforms;
                        if (PresetAnimation.CurrentPosition == PresetAnimation.Length)
                        {
                            bAutoLoop = true;
                        }
                    }
                }               
                break;

            default:
                // Custom animations are advanced on every call with the unscaled, speed-adjusted
                // delta.
                TimeSpan timeDeltaC = new TimeSpan((long)(gameTime.ElapsedGameTime.Ticks * m_fAnimationSpeed));
                CurrentCustomAnimation.Update(timeDeltaC,bLoopingAnimation);
                currentBoneTransforms = CurrentCustomAnimation.BoneTransforms;
                if (CurrentCustomAnimation.CurrentPosition == CurrentCustomAnimation.Length)
                {
                    bAutoLoop = true;
                }
                break;
            }
            // Reaching the exact end of either source switches to a random standing preset on the
            // same call.
            if (bAutoLoop == true)
            {
                PlayRandomIdle();
            }
        }

        // Draw the avatar
        public void Draw()
        {
            if (m_Renderer != null)
            {
                m_Renderer.View = View;
                m_Renderer.Projection = Projection;
                m_Renderer.World = World;

                // Until the first Update has stored bone transforms, nothing is drawn.
                if (currentBoneTransforms != null)
                {
                    m_Renderer.Draw(currentBoneTransforms, expression);
                }
            }
        }

        public Vector3 AmbientLightColor
        {
            set
            {
                // The lighting properties read and write the renderer directly, so they use
                // whichever renderer the latest Description assignment built.
                m_Renderer.AmbientLightColor = value;
            }
            get
            {
                return m_Renderer.AmbientLightColor;
            }
        }

        public Vector3 LightColor
        {
            set
            {
                m_Renderer.LightColor = value;
            }
            get
            {
                return m_Renderer.LightColor;
            }
        }

        public Vector3 LightDirection
        {
            set
            {
                m_Renderer.LightDirection = value;
            }
            get
            {
                return m_Renderer.LightDirection;
            }
        }

        public bool IsLoaded
        {
            get
            {
                // Forwards the renderer's loading state; callers can wait on it before relying on
                // drawing.
                return m_Renderer.IsLoaded;
            }
        }
    }

}
