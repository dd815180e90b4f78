// Stands in for XSIXNARuntime, the runtime library of the Softimage XSI (Crosswalk) exporter, a 3D
// authoring tool's runtime that no registry serves. It holds the shader semantics data (SAS) and the
// clip data the scene code calls. Models built by MonoGame's pipeline carry no XSI animation data, so
// the animation classes only play what a caller puts in them.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XSIXNARuntime
{
    public class XSISASPointLight
    {
        public Vector4 Color;
        public Vector4 Position;
        public float Range;
    }

    /// <summary>
    /// Camera, model matrix and point lights, bound to effect parameters by their semantics.
    /// </summary>
    public class XSISASContainer
    {
        public Matrix Model = Matrix.Identity;
        public Matrix View = Matrix.Identity;
        public Matrix Projection = Matrix.Identity;
        public List<XSISASPointLight> PointLights = new List<XSISASPointLight>();

        Matrix m_ViewProjection = Matrix.Identity, m_ViewInverse = Matrix.Identity;
        Matrix m_ModelView = Matrix.Identity, m_ModelViewProjection = Matrix.Identity, m_ModelInverseTranspose = Matrix.Identity;

        public void ComputeViewAndProjection()
        {
            m_ViewProjection = View * Projection;
            m_ViewInverse = Matrix.Invert(View);
        }

        public void ComputeModel()
        {
            m_ModelView = Model * View;
            m_ModelViewProjection = Model * m_ViewProjection;
            m_ModelInverseTranspose = Matrix.Transpose(Matrix.Invert(Model));
        }

        /// <summary>
        /// Sets a parameter whose semantic names one of the values held here; others are left alone.
        /// </summary>
        public void SetEffectParameterValue(EffectParameter p)
        {
            string szSemantic = (p.Semantic ?? string.Empty).ToUpperInvariant();
            if (p.ParameterClass == EffectParameterClass.Vector && szSemantic == "CAMERAPOSITION")
            {
                p.SetValue(m_ViewInverse.Translation);
                return;
            }
            if (p.ParameterClass != EffectParameterClass.Matrix)
            {
                return;
            }
            switch (szSemantic)
            {
                case "WORLD": p.SetValue(Model); break;
                case "VIEW": p.SetValue(View); break;
                case "PROJECTION": p.SetValue(Projection); break;
                case "VIEWPROJECTION": p.SetValue(m_ViewProjection); break;
                case "VIEWINVERSE": p.SetValue(m_ViewInverse); break;
                case "WORLDVIEW": p.SetValue(m_ModelView); break;
                case "WORLDVIEWPROJECTION": p.SetValue(m_ModelViewProjection); break;
                case "WORLDINVERSETRANSPOSE": p.SetValue(m_ModelInverseTranspose); break;
            }
        }
    }

    /// <summary>
    /// One clip: keyframed bone transforms by bone name, each list sorted by time. A zero elapsed time
    /// rewinds the clip to its start; any other value moves it on.
    /// </summary>
    public class XSIAnimationContent
    {
        public TimeSpan Duration;
        public bool Loop = true;
        public Dictionary<string, List<KeyValuePair<TimeSpan, Matrix>>> Channels = new Dictionary<string, List<KeyValuePair<TimeSpan, Matrix>>>();

        TimeSpan m_Time;
        Model m_Model;

        public void BindModelBones(Model model)
        {
            m_Model = model;
        }

        public void PlayBack(TimeSpan elapsed, float fBlend)
        {
            m_Time = (elapsed == TimeSpan.Zero) ? TimeSpan.Zero : m_Time + elapsed;
            if (Duration > TimeSpan.Zero)
            {
                m_Time = Loop ? TimeSpan.FromTicks(((m_Time.Ticks % Duration.Ticks) + Duration.Ticks) % Duration.Ticks)
                              : (m_Time > Duration ? Duration : (m_Time < TimeSpan.Zero ? TimeSpan.Zero : m_Time));
            }
            foreach (KeyValuePair<string, List<KeyValuePair<TimeSpan, Matrix>>> channel in Channels)
            {
                ModelBone bone;
                if (m_Model == null || channel.Value.Count == 0 || !m_Model.Bones.TryGetValue(channel.Key, out bone))
                {
                    continue;
                }
                bone.Transform = Matrix.Lerp(bone.Transform, Sample(channel.Value), MathHelper.Clamp(fBlend, 0, 1));
            }
        }

        Matrix Sample(List<KeyValuePair<TimeSpan, Matrix>> keys)
        {
            int i = 0;
            while (i < keys.Count - 1 && keys[i + 1].Key <= m_Time)
            {
                i++;
            }
            if (i == keys.Count - 1 || m_Time <= keys[i].Key)
            {
                return keys[i].Value;
            }
            float f = (float)((m_Time - keys[i].Key).Ticks / (double)(keys[i + 1].Key - keys[i].Key).Ticks);
            return Matrix.Lerp(keys[i].Value, keys[i + 1].Value, f);
        }
    }

    /// <summary>
    /// A model's clips and skin: the skinning bones by name with their inverse bind poses, in the order
    /// of a skinned effect's Bones array.
    /// </summary>
    public class XSIAnimationData
    {
        public Dictionary<string, XSIAnimationContent> RuntimeAnimationContentDictionary = new Dictionary<string, XSIAnimationContent>();
        public List<string> SkinBoneNames = new List<string>();
        public List<Matrix> InverseBindPoses = new List<Matrix>();
        public Matrix[] BoneTransforms = new Matrix[0];

        int[] m_BoneIndices = new int[0];

        public void ResolveBones(Model model)
        {
            m_BoneIndices = new int[SkinBoneNames.Count];
            for (int i = 0; i < m_BoneIndices.Length; i++)
            {
                m_BoneIndices[i] = model.Bones[SkinBoneNames[i]].Index;
            }
            BoneTransforms = new Matrix[m_BoneIndices.Length];
        }

        public void ComputeBoneTransforms(Matrix[] absoluteTransforms)
        {
            for (int i = 0; i < m_BoneIndices.Length; i++)
            {
                BoneTransforms[i] = InverseBindPoses[i] * absoluteTransforms[m_BoneIndices[i]];
            }
        }
    }
}
