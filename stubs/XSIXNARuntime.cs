// Stands in for XSIXNARuntime, the runtime library of the Softimage XSI (Crosswalk) exporter, a 3D
// authoring tool's runtime that no registry serves. It holds the shader semantics data (SAS) and the
// clip types the scene code calls. Models built by MonoGame's pipeline carry no XSI animation data, so
// the clip types hold nothing and move no bone.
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
    /// One clip. Nothing fills a clip, so playing it moves no bone.
    /// </summary>
    public class XSIAnimationContent
    {
        public void BindModelBones(Model model)
        {
        }

        public void PlayBack(TimeSpan elapsed, float fBlend)
        {
        }
    }

    /// <summary>
    /// A model's clips and skinning bones. With no skin to resolve, BoneTransforms stays empty, so
    /// the scene draws the model unskinned.
    /// </summary>
    public class XSIAnimationData
    {
        public Dictionary<string, XSIAnimationContent> RuntimeAnimationContentDictionary = new Dictionary<string, XSIAnimationContent>();
        public Matrix[] BoneTransforms = new Matrix[0];

        public void ResolveBones(Model model)
        {
        }

        public void ComputeBoneTransforms(Matrix[] absoluteTransforms)
        {
        }
    }
}
