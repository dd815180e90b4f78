// Stands in for CustomAvatarAnimation, the custom avatar animation sample library: keyframed
// animation data loadable as content (the .xnb files name CustomAvatarAnimationDataReader as
// their reader), and a player that interpolates the keyframes into the 71 avatar bone transforms.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace CustomAvatarAnimation
{
    public struct AvatarKeyFrame
    {
        public int Bone;
        public TimeSpan Time;
        public Matrix Transform;
    }

    public class CustomAvatarAnimationData
    {
        public CustomAvatarAnimationData(string name, TimeSpan length, List<AvatarKeyFrame> keyframes)
        {
            Name = name;
            Length = length;
            Keyframes = keyframes;
        }

        public string Name { get; private set; }
        public TimeSpan Length { get; private set; }
        public List<AvatarKeyFrame> Keyframes { get; private set; }
    }

    /// <summary>
    /// Reads an .xnb body of: name (string), length (ticks), keyframe count, then for each
    /// keyframe its bone (int), time (ticks) and transform (16 floats).
    /// </summary>
    public class CustomAvatarAnimationDataReader : ContentTypeReader<CustomAvatarAnimationData>
    {
        protected override CustomAvatarAnimationData Read(ContentReader input, CustomAvatarAnimationData existingInstance)
        {
            string szName = input.ReadString();
            TimeSpan length = new TimeSpan(input.ReadInt64());
            int iCount = input.ReadInt32();
            List<AvatarKeyFrame> keyframes = new List<AvatarKeyFrame>(iCount);
            for (int i = 0; i < iCount; i++)
            {
                AvatarKeyFrame kf = new AvatarKeyFrame();
                kf.Bone = input.ReadInt32();
                kf.Time = new TimeSpan(input.ReadInt64());
                kf.Transform = input.ReadMatrix();
                keyframes.Add(kf);
            }
            return new CustomAvatarAnimationData(szName, length, keyframes);
        }
    }

    public class CustomAvatarAnimationPlayer : CustomAvatarAnimationData
    {
        const int ciBones = 71;
        static readonly Random m_Random = new Random();
        readonly Matrix[] m_Bones = new Matrix[ciBones];
        // Each bone's own keyframes, in time order.
        readonly List<AvatarKeyFrame>[] m_BoneKeys = new List<AvatarKeyFrame>[ciBones];

        public CustomAvatarAnimationPlayer(string name, TimeSpan length, List<AvatarKeyFrame> keyframes)
            : base(name, length, keyframes)
        {
            for (int i = 0; i < ciBones; i++)
            {
                m_BoneKeys[i] = new List<AvatarKeyFrame>();
            }
            foreach (AvatarKeyFrame kf in keyframes)
            {
                if (kf.Bone >= 0 && kf.Bone < ciBones)
                {
                    m_BoneKeys[kf.Bone].Add(kf);
                }
            }
            for (int i = 0; i < ciBones; i++)
            {
                m_BoneKeys[i].Sort((a, b) => a.Time.CompareTo(b.Time));
            }
            BoneTransforms = new ReadOnlyCollection<Matrix>(m_Bones);
            Pose();
        }

        public TimeSpan CurrentPosition { get; private set; }
        public ReadOnlyCollection<Matrix> BoneTransforms { get; private set; }

        /// <summary>
        /// Moves along the animation (backwards for a negative time); looping wraps around, else
        /// the position stops at the start or at Length.
        /// </summary>
        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            TimeSpan position = CurrentPosition + elapsedAnimationTime;
            if (loop && Length > TimeSpan.Zero)
            {
                long lTicks = position.Ticks % Length.Ticks;
                position = new TimeSpan(lTicks < 0 ? lTicks + Length.Ticks : lTicks);
            }
            CurrentPosition = position < TimeSpan.Zero ? TimeSpan.Zero : (position > Length ? Length : position);
            Pose();
        }

        public void JumpToRandomAnimationTime()
        {
            lock (m_Random)
            {
                CurrentPosition = new TimeSpan((long)(m_Random.NextDouble() * Length.Ticks));
            }
            Pose();
        }

        /// <summary>
        /// Each bone blends between the keyframes before and after the current position
        /// (rotation by slerp, scale and translation linearly); before its first or after its
        /// last keyframe it holds that one, and a bone with no keyframes stays identity.
        /// </summary>
        void Pose()
        {
            for (int iBone = 0; iBone < ciBones; iBone++)
            {
                List<AvatarKeyFrame> keys = m_BoneKeys[iBone];
                int iNext = 0;
                while (iNext < keys.Count && keys[iNext].Time <= CurrentPosition)
                {
                    iNext++;
                }
                if (keys.Count == 0)
                {
                    m_Bones[iBone] = Matrix.Identity;
                }
                else if (iNext == 0 || iNext == keys.Count)
                {
                    m_Bones[iBone] = keys[iNext == 0 ? 0 : iNext - 1].Transform;
                }
                else
                {
                    AvatarKeyFrame a = keys[iNext - 1];
                    AvatarKeyFrame b = keys[iNext];
                    float f = (float)((CurrentPosition - a.Time).Ticks / (double)(b.Time - a.Time).Ticks);
                    m_Bones[iBone] = Interpolate(a.Transform, b.Transform, f);
                }
            }
        }

        static Matrix Interpolate(Matrix a, Matrix b, float f)
        {
            Vector3 sa, sb, ta, tb;
            Quaternion ra, rb;
            if (!a.Decompose(out sa, out ra, out ta) || !b.Decompose(out sb, out rb, out tb))
            {
                return Matrix.Lerp(a, b, f);
            }
            return Matrix.CreateScale(Vector3.Lerp(sa, sb, f)) *
                   Matrix.CreateFromQuaternion(Quaternion.Slerp(ra, rb, f)) *
                   Matrix.CreateTranslation(Vector3.Lerp(ta, tb, f));
        }
    }
}
