/*
 * Loads one avatar animation on a background thread and turns it into a single keyframe list ready
 * for playback. StartLoadAndProcessDataThread starts a thread that claims one of three
 * hardware-thread slots, loads one or more content parts, then concatenates the parts while
 * keeping only a chosen frame range and rebasing their times. It then moves the root bone by a
 * slide, an offset and a Y rotation, resets bone 27 to identity, and stores the result in
 * m_CustomAvatarAnimationDataProcessed. Callers poll bIsLoaded, which is set last, before reading
 * the processed data.
 */
using System;
using System.Collections.Generic;
using CustomAvatarAnimation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.Threading;

namespace GameStateManagement
{
    class FullAnimation
    {
        public string      szName;
        public string      szMenuName;
        public string      szMenuHelpText;
        public string      szCueName;
        public int         iNumSubAnimations;
        public AnimationType animationType;
        public int         iStartFrame;
        public int         iEndFrame;
        public Vector3     vSlide;
        public Vector3     vOffset;
        public Vector3     vRotation;

        public CustomAvatarAnimationData[] m_CustomAvatarAnimationDataLoaded;
        public CustomAvatarAnimationData m_CustomAvatarAnimationDataProcessed;
        /// <summary>
        /// Volatile, so the thread's final write is seen by other threads only after the processed
        /// data has been stored.
        /// </summary>
        public volatile bool bIsLoaded = false;
        private Thread m_Thread = null;
        /// <summary>
        /// At most three loading threads run at once; each slot index maps to the hardware thread
        /// at the same position in m_HWThreadsToUse.
        /// </summary>
        private static bool[]  m_bCPUsInUse = new bool[3];
        static private int[]   m_HWThreadsToUse = new int[] { 1, 3, 5 };
        private int m_MyCPUIndex;

        /// <summary>
        /// The loading runs on a new thread; this call returns at once with bIsLoaded false.
        /// </summary>
        public void StartLoadAndProcessDataThread()
        {
            bIsLoaded = false;
            m_Thread = null;
            m_MyCPUIndex = -1;
            m_Thread = new Thread(new ThreadStart(ThreadProc));
            m_Thread.Name = "Animation Data Loading Thread";
            m_Thread.Priority = ThreadPriority.Normal;
            m_Thread.Start();
        }

        private void ThreadProc()
        {
            // Waiting threads retry every 50 ms until a slot frees up; the sleep also runs once
            // after a slot is claimed.
            while (m_MyCPUIndex == -1)
            {
                lock (m_bCPUsInUse)
                {
                    for (int i = 0; i < m_bCPUsInUse.Length; i++)
                    {
                        if (m_bCPUsInUse[i] == false)
                        {
                            m_bCPUsInUse[i] = true;
                            m_MyCPUIndex = i;
                            break;
                        }
                    }
                }
                Thread.Sleep(50);
            }

            // After pinning the thread to its slot's hardware thread, loading and processing run,
            // then the slot is freed before the loaded flag is set.
            Thread.CurrentThread.SetProcessorAffinity(m_HWThreadsToUse[m_MyCPUIndex]);
            LoadAnimationData();
            ProcessAnimationData();

            m_bCPUsInUse[m_MyCPUIndex] = false;
            bIsLoaded = true;
        }

        void LoadAnimationData()
        {
            m_CustomAvatarAnimationDataLoaded = new CustomAvatarAnimationData[iNumSubAnimations];
            string szRoot = GLOBALS.szAnimationContentRootPath + @"\" + szName;
            // A single part is loaded from the plain path; several parts get the index appended,
            // so a name Wave with 3 parts loads Wave0, Wave1 and Wave2 under the root path.
            if (iNumSubAnimations == 1)
            {
                m_CustomAvatarAnimationDataLoaded[0] = GLOBALS.ContentManager.Load<CustomAvatarAnimationData>(szRoot);
                return;
            }
 
            for (int i = 0; i < iNumSubAnimations; i++)
            {
                m_CustomAvatarAnimationDataLoaded[i] = GLOBALS.ContentManager.Load<CustomAvatarAnimationData>(szRoot + "" + i);
            }
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public void Log(int iLevel)
        {
        }
        [System.Diagnostics.Conditional("VALIDATE_KEYFRAMES")]
        void ValidateKeyFrames()
        {
            TimeSpan tsCalcDuration = GetKeyframeDuration();

            int iSubAnimations = m_CustomAvatarAnimationDataLoaded.Length;
            for (int iSubAnimation = 0; iSubAnimation < iSubAnimations; iSubAnimation++)
            {
                CustomAvatarAnimationData caad = m_CustomAvatarAnimationDataLoaded[iSubAnimation];
                TimeSpan TimeSpanDifI = new TimeSpan(0);
                for (int i = 0; i < caad.Keyframes.Count - GLOBALS.iAssumedBones; i += GLOBALS.iAssumedBones)
                {
                    TimeSpanDifI = caad.Keyframes[i + GLOBALS.iAssumedBones].Time - caad.Keyframes[i].Time;
                    TimeSpan TimeSpanDiff = tsCalcDuration - TimeSpanDifI;
                }
                TimeSpan TimeSpanDiffEnd = caad.Keyframes[GLOBALS.iAssumedBones].Time - caad.Keyframes[0].Time;
            }
        }

        /// <summary>
        /// Keyframes come in blocks of GLOBALS.iAssumedBones entries, one block per frame, so the
        /// time between the first entries of frame 0 and frame 1 of the first part is the frame
        /// length: 0 ms and 33 ms give 33 ms. The first part needs at least iAssumedBones + 1
        /// keyframes.
        /// </summary>
        TimeSpan GetKeyframeDuration()
        {
            List<AvatarKeyFrame> keyframes = m_CustomAvatarAnimationDataLoaded[0].Keyframes;
            return keyframes[GLOBALS.iAssumedBones].Time - keyframes[0].Time;
        }

        void HackBones(List<AvatarKeyFrame> keyframes)
        {
            // Every keyframe of bone 27 gets the identity transform, whatever the source data
            // held.
            for (int i = 0; i < keyframes.Count;i++)
            {
                AvatarKeyFrame kf = keyframes[i];
                if (kf.Bone == 27)
                {
                    kf.Transform = Matrix.Identity;
                    keyframes[i] = kf;
                }
            }
        }

        void ProcessSlideAndOffset(Vector3 vSlide, Vector3 vOffset, List<AvatarKeyFrame> keyframes, TimeSpan tsDuration)
        {
            float fRatio = 0;
            Vector3 vMovement = new Vector3();

            // The offset is divided by GLOBALS.fAvatarScale, and only the Y component of the
            // vRotation field is used.
            Matrix mOffsetMatrix = Matrix.CreateTranslation(vOffset / GLOBALS.fAvatarScale);
            Matrix mRotationMatrix = Matrix.CreateRotationY(vRotation.Y);
            for (int i = 0; i < keyframes.Count;i++)
            {
                AvatarKeyFrame kf = keyframes[i];
                if (kf.Bone == 0)
                {
                    //compute current ratio in animation start -> end
                    fRatio = (float)(kf.Time.TotalMilliseconds / tsDuration.TotalMilliseconds);
                    // Worked case: a root keyframe at 500 ms of 1000 ms with scale 2 and slide
                    // (4,0,0) gives ratio 0.25 and a movement of (1,0,0).
                    fRatio /= GLOBALS.fAvatarScale;
                    vMovement.X = vSlide.X * fRatio;
                    vMovement.Y = vSlide.Y * fRatio;
                    vMovement.Z = vSlide.Z * fRatio;
                    Matrix mSlideMatrix = Matrix.CreateTranslation(vMovement);

                    //figure out what the kf transform should be here.
                    kf.Transform = kf.Transform * mRotationMatrix;
                    kf.Transform = kf.Transform * mSlideMatrix;
                    kf.Transform = kf.Transform * mOffsetMatrix;
                    keyframes[i] = kf;
                }
            }
        }

        /// <summary>
        /// Concatenates all parts into one list, keeping only frames iStartFrame through iEndFrame
        /// counted across all parts, and makes the first kept keyframe start at time zero.
        /// </summary>
        void ProcessAnimationData()
        {
            TimeSpan tsAnimationDuration = GetKeyframeDuration();
            int iSubAnimations = m_CustomAvatarAnimationDataLoaded.Length;

            List<AvatarKeyFrame> outputKeyFrames = new List<AvatarKeyFrame>();
            AvatarKeyFrame outputFrame = new AvatarKeyFrame();
          

            TimeSpan tsTime = new TimeSpan(0);
            TimeSpan tsRunningDuration = new TimeSpan(0);
            TimeSpan tsStartTime = new TimeSpan(0);

            int iCountFrames = 0;
            // With B bones per frame, iStartFrame 2 and iEndFrame 5 keep keyframes 2B through 5B +
            // B - 1, which is frames 2 to 5 inclusive.
            int iExtractStart = GLOBALS.iAssumedBones * iStartFrame;
            int iExtractEnd   = GLOBALS.iAssumedBones * iEndFrame + (GLOBALS.iAssumedBones - 1);
            for (int iSubAnimation = 0; iSubAnimation < iSubAnimations; iSubAnimation++)
            {
                CustomAvatarAnimationData caad = m_CustomAvatarAnimationDataLoaded[iSubAnimation];
                for (int i = 0; i < caad.Keyframes.Count; i++)
                {
                    bool bProcessKeyFrame = true;

                    if (iCountFrames < iExtractStart)
                    {
                        bProcessKeyFrame = false;
                    }
                    if (iCountFrames > iExtractEnd)
                    {
                        bProcessKeyFrame = false;
                    }
                    if (bProcessKeyFrame)
                    {
                        AvatarKeyFrame curFrame = caad.Keyframes[i];

                        if (iCountFrames == iExtractStart)
                        {
                            tsStartTime = curFrame.Time;                           
                        }


                        outputFrame.Bone = curFrame.Bone;
                        outputFrame.Time = curFrame.Time;
                        outputFrame.Time += tsRunningDuration;
                        // Keyframe times in each part start again from zero, so the running
                        // duration is added and the start time of the first kept keyframe is taken
                        // off (only in the first part: the running duration already has it off).
                        outputFrame.Time -= tsStartTime;
                        outputFrame.Transform = curFrame.Transform;
                        outputKeyFrames.Add(outputFrame);
                    }
                    iCountFrames++;
                }
                // The next part starts one frame after the last kept keyframe; while none is kept
                // yet, it starts at zero.
                if (outputKeyFrames.Count > 0)
                {
                    // If a part's last kept keyframe is at 1000 ms and a frame lasts 33 ms, the
                    // next part's times are shifted by 1033 ms.
                    tsRunningDuration = outputKeyFrames[outputKeyFrames.Count-1].Time + tsAnimationDuration;
                }
                tsStartTime = TimeSpan.Zero;
            }

            // The total length is the last kept time plus one frame, so the slide ratio stays just
            // under 1 / fAvatarScale at the last frame.
            ProcessSlideAndOffset(vSlide, vOffset, outputKeyFrames, tsRunningDuration);

            HackBones(outputKeyFrames);
            m_CustomAvatarAnimationDataProcessed = new CustomAvatarAnimationData(szName, tsRunningDuration, outputKeyFrames);
            // The loaded parts are released, and only the processed data is kept.
            m_CustomAvatarAnimationDataLoaded = null;
        }

    }
}
