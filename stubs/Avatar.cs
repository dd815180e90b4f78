// Stands in for the Xbox 360's avatar system in Microsoft.Xna.Framework.GamerServices: the packed
// avatar description, the renderer (it keeps its matrices and lights and draws nothing here) and
// the preset animations, which play a timeline with a gentle sway of the 71 avatar bones.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarBodyType
    {
        Female,
        Male,
    }

    public class AvatarDescription
    {
        /// <summary>Length of a packed description on the console.</summary>
        const int ciDescriptionLength = 1021;
        static readonly Random m_Random = new Random();

        public AvatarDescription(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            Description = data;
        }

        public byte[] Description { get; private set; }

        /// <summary>
        /// The low bit of the first byte tells the body type: 0 male, 1 female.
        /// </summary>
        public AvatarBodyType BodyType
        {
            get { return Description.Length > 0 && (Description[0] & 1) == 1 ? AvatarBodyType.Female : AvatarBodyType.Male; }
        }

        public static AvatarDescription CreateRandom()
        {
            lock (m_Random)
            {
                return CreateRandom(m_Random);
            }
        }

        /// <summary>A description whose bytes come from the given generator.</summary>
        internal static AvatarDescription CreateRandom(Random random)
        {
            byte[] data = new byte[ciDescriptionLength];
            random.NextBytes(data);
            return new AvatarDescription(data);
        }
    }

    public struct AvatarExpression
    {
    }

    public class AvatarRenderer
    {
        public AvatarRenderer(AvatarDescription description, bool useLoadingEffect)
        {
            Description = description;
            World = View = Projection = Matrix.Identity;
            IsLoaded = true;
        }

        public AvatarDescription Description { get; private set; }
        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Vector3 AmbientLightColor { get; set; }
        public Vector3 LightColor { get; set; }
        public Vector3 LightDirection { get; set; }
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// There is no avatar model here, so nothing is drawn.
        /// </summary>
        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
        }

        // Nothing is loaded for a renderer here, so there is nothing to release.
        public void Dispose()
        {
        }
    }

    public enum AvatarAnimationPreset
    {
        Celebrate,
        Clap,
        Stand0,
        Stand1,
        Stand2,
        Stand3,
        Stand4,
        Stand5,
        Stand6,
        Stand7,
        Wave,
    }

    public class AvatarAnimation
    {
        public const int BoneCount = 71;
        readonly Matrix[] m_Bones = new Matrix[BoneCount];
        TimeSpan m_Position;

        public AvatarAnimation(AvatarAnimationPreset preset)
        {
            // Stands are slow idles of 4 to 7.5 seconds; the happy presets are 2 seconds.
            int iPreset = (int)preset;
            bool bStand = preset >= AvatarAnimationPreset.Stand0 && preset <= AvatarAnimationPreset.Stand7;
            Length = TimeSpan.FromSeconds(bStand ? 4 + 0.5 * (iPreset - (int)AvatarAnimationPreset.Stand0) : 2);
            BoneTransforms = new ReadOnlyCollection<Matrix>(m_Bones);
            CurrentPosition = TimeSpan.Zero;
        }

        public TimeSpan Length { get; private set; }
        public ReadOnlyCollection<Matrix> BoneTransforms { get; private set; }

        public TimeSpan CurrentPosition
        {
            get { return m_Position; }
            set
            {
                m_Position = value < TimeSpan.Zero ? TimeSpan.Zero : (value > Length ? Length : value);
                Pose();
            }
        }

        /// <summary>
        /// Moves along the timeline (backwards for a negative time); a looping animation wraps
        /// around, any other stops at its start or end.
        /// </summary>
        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            TimeSpan position = m_Position + elapsedAnimationTime;
            if (loop && Length > TimeSpan.Zero)
            {
                long lTicks = position.Ticks % Length.Ticks;
                position = new TimeSpan(lTicks < 0 ? lTicks + Length.Ticks : lTicks);
            }
            CurrentPosition = position;
        }

        /// <summary>
        /// Identity bones, with the root bobbing and the upper body swaying once per length.
        /// </summary>
        void Pose()
        {
            float fAngle = MathHelper.TwoPi * (float)(m_Position.Ticks / (double)Math.Max(1, Length.Ticks));
            for (int i = 0; i < BoneCount; i++)
            {
                m_Bones[i] = Matrix.Identity;
            }
            m_Bones[0] = Matrix.CreateTranslation(0, 0.01f * (float)Math.Sin(2 * fAngle), 0);
            m_Bones[1] = Matrix.CreateRotationZ(0.05f * (float)Math.Sin(fAngle));
        }
    }
}
