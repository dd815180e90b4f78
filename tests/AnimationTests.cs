/*
 * Checks that FullAnimation's private ProcessAnimationData joins a move stored in several parts
 * and cuts it at its start frame, so that the result's times restart at zero and climb in order.
 * Cut builds the parts and runs the method by reflection, and RootTimes reads back the times of
 * bone 0 only, one per frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CustomAvatarAnimation;
using Microsoft.Xna.Framework;
using Xunit;

namespace GameStateManagement.Tests
{
    public class AnimationTests
    {
        static AvatarKeyFrame Key(int bone, double seconds, Matrix m)
        {
            return new AvatarKeyFrame { Bone = bone, Time = TimeSpan.FromSeconds(seconds), Transform = m };
        }

        /// <summary>Two parts of 4 frames, 0.5 s apart, cut from frame iStart to frame 7.</summary>
        static CustomAvatarAnimationData Cut(int iStart)
        {
            FullAnimation fa = new FullAnimation { szName = "t", iNumSubAnimations = 2, iStartFrame = iStart, iEndFrame = 7 };
            // Each part gets four frames at 0, 0.5, 1 and 1.5 s with an identity key for every
            // bone index below GLOBALS.iAssumedBones, and a length of 2 s.
            fa.m_CustomAvatarAnimationDataLoaded = new CustomAvatarAnimationData[2];
            for (int part = 0; part < 2; part++)
            {
                List<AvatarKeyFrame> keys = new List<AvatarKeyFrame>();
                for (int f = 0; f < 4; f++)
                    for (int b = 0; b < GLOBALS.iAssumedBones; b++)
                        keys.Add(Key(b, f * 0.5, Matrix.Identity));
                fa.m_CustomAvatarAnimationDataLoaded[part] = new CustomAvatarAnimationData("t" + part, TimeSpan.FromSeconds(2), keys);
            }
            // The method is non-public and takes no arguments, so it is reached by reflection; its
            // result is read from m_CustomAvatarAnimationDataProcessed.
            typeof(FullAnimation).GetMethod("ProcessAnimationData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(fa, null);
            return fa.m_CustomAvatarAnimationDataProcessed;
        }

        static double[] RootTimes(CustomAvatarAnimationData d)
        {
            return d.Keyframes.Where(k => k.Bone == 0).Select(k => k.Time.TotalSeconds).ToArray();
        }

        [Fact]
        public void MultiPartMoveFromAStartFrameKeepsItsTimesInOrder()
        {
            // frames 2..7 at 0 to 2.5 s
            CustomAvatarAnimationData d = Cut(2);
            // Part 0 holds frames 0 to 3 and part 1 holds frames 4 to 7, so frames 2 to 7 make six
            // frames 0.5 s apart, and six frames of 0.5 s give 3 s.
            Assert.Equal(new double[] { 0, 0.5, 1, 1.5, 2, 2.5 }, RootTimes(d));
            Assert.Equal(TimeSpan.FromSeconds(3), d.Length);

            // a start in the second part: frames 5..7 at 0 to 1 s
            d = Cut(5);
            // Frame 5 is the second part's frame 1, so three frames remain and the length is 3 ×
            // 0.5 = 1.5 s.
            Assert.Equal(new double[] { 0, 0.5, 1 }, RootTimes(d));
            Assert.Equal(TimeSpan.FromSeconds(1.5), d.Length);
        }
    }
}
