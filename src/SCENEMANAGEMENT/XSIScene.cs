/*
 * Loads and renders a scene described by an XML scene list: one camera file whose "Camera" and
 * "Camera_Interest" bones give the initial camera, model files, and point lights fed into the
 * shared SASData container. Initialize must supply the GraphicsDevice and ContentManager before
 * LoadContent, and Update and Draw need at least one model loaded. Update advances the selected
 * model's animation, scaled by the speed divider and blended from the previous clip. Draw renders
 * the non-skybox models with the main camera, then the models named "Skybox" with separate skybox
 * matrices, binding SAS values into each effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System.Xml.Linq;
using XSIXNARuntime;
using GameStateManagement;

namespace SCENEMANAGEMENT
{
    class XSIScene
    {
        #region --------------ATTRIBUTES
        private GraphicsDevice graphics;
        /// <summary>
        /// Every ModelAsset of the scene is loaded through this manager.
        /// </summary>
        private ContentManager content;

        // Initial camera settings in scene
        private Vector3 CameraInitialPosition;
        private Vector3 CameraInitialInterest;

        // Playback status (playing, not playing, one time)
        private bool PlaybackStatus;

        // Number of models in Scene
        private List<ModelAsset> m_Models;

		// Light and Camera
		private ModelAsset LightsAndCam;
		
        // Shader Abstraction Semantics (SAS)
        XSISASContainer SASData = new XSISASContainer();

        // Current model that has animation
        private int CurrentModel;

        // Transition animation blend
        private float Blend = 1.0f;

        // Intra-animation playback speed divider
        // Note that the inter-animation playback speed has its own API
        private int PlaybackSpeedDivider = 1;

        #endregion

        #region --------------METHODS

        public void Initialize(GraphicsDevice p_graphics, ContentManager p_content)
        {
            graphics = p_graphics;
            content = p_content;
        }

        public void SetPlaybackStatus(bool status) { PlaybackStatus = status; }
        /// <summary>
        /// The divider must not be zero, because Update divides each frame's ticks by it.
        /// </summary>
        public void SetPlaybackSpeedDivider(int i) { PlaybackSpeedDivider = i; }
        /// <summary>
        /// Must be a valid index into Models before Update runs.
        /// </summary>
        public void SetCurrentModel(int i) { CurrentModel = i; }
        /// <summary>
        /// Stays null until the first model is loaded.
        /// </summary>
        public List<ModelAsset> Models { get { return this.m_Models; } }
        public void SetBlend(float f) { Blend = 1.0f; }

        #region Camera methods
        public Vector3 InitialCameraPosition { get { return this.CameraInitialPosition; } }
        public Vector3 InitialCameraInterest { get { return this.CameraInitialInterest; } }
        #endregion

        /// <summary>
        /// The camera file must contain bones named "Camera" and "Camera_Interest". Only their
        /// absolute translations are kept, as the initial camera position and the point it looks
        /// at.
        /// </summary>
        void LoadCameraInfo(string szPath)
        {
            LightsAndCam = new ModelAsset(szPath, content, "LightsAndCam");

            // Absolute transforms combine each bone with all of its parents, so the positions are
            // in scene space rather than relative to a parent bone.
            Matrix[] transforms = new Matrix[LightsAndCam.CrosswalkModel.Bones.Count];
            LightsAndCam.CrosswalkModel.CopyAbsoluteBoneTransformsTo(transforms);
            Matrix m = transforms[LightsAndCam.CrosswalkModel.Bones["Camera"].Index];
            Matrix mI = transforms[LightsAndCam.CrosswalkModel.Bones["Camera_Interest"].Index];
            CameraInitialPosition = m.Translation;
            CameraInitialInterest = mI.Translation;
        }

        void LoadSceneList(string szPath)
        {
            XElement sceneList;
            // The using block closes the title stream once the XML is parsed.
            using (System.IO.Stream xmlStream = TitleContainer.OpenStream(szPath))
                sceneList = XElement.Load(xmlStream);

            IEnumerable<string> cameraFile = sceneList.Elements("CameraFile").Select(el => el.Value);
            IEnumerable<string> modelFile = sceneList.Elements("ModelFile").Select(el => el.Value);

            // Only the first CameraFile element is used, and at least one is required. The camera
            // is loaded before any model.
            LoadCameraInfo(cameraFile.ElementAt(0));

            // Models are appended in file order, which is the order Draw visits them and the order
            // CurrentModel indexes.
            foreach (string fp in modelFile)
            {
                LoadNewModel(fp);
            }

            IEnumerable<XElement> pntLights = sceneList.Elements("Light").Select(el => el);

            // Each Light element needs all of R, G, B, A, X, Y, Z, W and Range as children, since
            // the explicit float conversion of a missing element throws.
            foreach (XElement lightElement in pntLights)
            {
                XSIXNARuntime.XSISASPointLight light = new XSIXNARuntime.XSISASPointLight();
                light.Color = new Vector4((float)lightElement.Element("R"),
                                          (float)lightElement.Element("G"),
                                          (float)lightElement.Element("B"),
                                          (float)lightElement.Element("A"));
                light.Position = new Vector4((float)lightElement.Element("X"),
                                          (float)lightElement.Element("Y"),
                                          (float)lightElement.Element("Z"),
                                          (float)lightElement.Element("W"));
                light.Range = (float)lightElement.Element("Range");
                this.SASData.PointLights.Add(light);
            }
        }

		void LoadNewModel(string szPath) // always adds to the end 
        {
            if (null == m_Models) // first time through, make one
            {
                m_Models = new List<ModelAsset>();
            }

			string szShortName = "";
			// The short name is the text after the last forward slash; for example,
			// "Models/Skybox" becomes "Skybox", and a path without a slash is used whole.
			// Backslashes are not treated as separators. Draw compares this name with "Skybox" to
			// choose the camera for the model.
			int iLastSlash = szPath.LastIndexOf('/');
			if (iLastSlash == -1)
			{
				szShortName = szPath;
			}
			else
			{
				szShortName = szPath.Substring(iLastSlash + 1);
			}

            m_Models.Add(new ModelAsset(szPath, content, szShortName));
        }

        public void LoadContent(string szSceneList)
        {
            LoadSceneList(szSceneList);
        }
        public void UnloadContent()
        {
            // Unloads everything in this ContentManager, so the scene is given one of its own.
            content.Unload();
        }

        public void Update(GameTime gameTime)
        {
			// Ticks are divided as integers. A divider of 2 turns a 16.67 ms frame into about 8.33
			// ms of animation time, halving playback speed; a divider of zero throws.
			TimeSpan elapsedTime = TimeSpan.FromTicks(gameTime.ElapsedGameTime.Ticks / PlaybackSpeedDivider);

            // Models without animations are left as loaded, and the camera model's transforms are
            // still copied below.
            if ((m_Models[CurrentModel].Animations != null) && (m_Models[CurrentModel].Animations.Count > 0))
            {
                if (PlaybackStatus)
                {
                    if (m_Models[CurrentModel].Animations.Count > 0)
                    {
                        // Blend between the old animation and the new one
                        if (Blend < 1.0f)
                        {
                            // One time or once per pass ...
                            // Minimal cost
                            m_Models[CurrentModel].Animations[m_Models[CurrentModel].OldAnimationIndex].PlayBack(TimeSpan.Parse("0"), 1.0f);
                            // This blend value affecting both animations.
                            Blend += 0.1f;
                            // Blend rises by 0.1 per update and is clamped to 1, so from 0.5 the
                            // blend completes after five updates. The clamp catches float steps
                            // that overshoot 1.0 slightly.
                            if (Blend > 1.0f) Blend = 1.0f;
                        }
                        else
                        {
                            // Once blending has finished, the old index follows the current one,
                            // so a later change of AnimationIndex has the clip being left to blend
                            // from.
                            m_Models[CurrentModel].OldAnimationIndex = m_Models[CurrentModel].AnimationIndex;
                        }
                        // Might breakdown when the two animations not of the same type (Loop and One-Time)
                        m_Models[CurrentModel].Animations[m_Models[CurrentModel].AnimationIndex].PlayBack(elapsedTime, Blend);
                    }
                }
                else
                {
                    // Resetting the animation to its start frame by playing back from 0 seconds 
                    // resolves the bug when pausing
                    // Though it also resets the animation to its start position when playing after pause
                    m_Models[CurrentModel].Animations[m_Models[CurrentModel].AnimationIndex].PlayBack(TimeSpan.Parse("00:00:00"), 1.0f);
                }
            }

			// Update skeleton
			Matrix[] transforms = new Matrix[LightsAndCam.CrosswalkModel.Bones.Count];
			LightsAndCam.CrosswalkModel.CopyAbsoluteBoneTransformsTo(transforms);
        }

        private void DrawModel(Model m)
        {
            // Null when the model's Tag carries no XSI animation data; the model is then drawn
            // from its static bone transforms.
            XSIAnimationData AnimationInfo = m.Tag as XSIAnimationData;
            // Update bone transforms
            Matrix[] transforms = new Matrix[m.Bones.Count];
            m.CopyAbsoluteBoneTransformsTo(transforms);
            // Animate
            bool HasValidAnimation = false;
            Matrix[] BoneTransforms = null;
            if (AnimationInfo != null)
            {
                // The animation works on the absolute transforms just computed. A non-empty
                // BoneTransforms array is what marks the model as animated for the technique and
                // Bones choices below.
                AnimationInfo.ComputeBoneTransforms(transforms);
                BoneTransforms = AnimationInfo.BoneTransforms;
                if (BoneTransforms.Length > 0) HasValidAnimation = true;
            }
            // Render
            foreach (var e in m.Meshes)
            {
                // Each mesh takes its world matrix from its parent bone's absolute transform,
                // which is set into SASData before any of its effects are configured.
                SASData.Model = transforms[e.ParentBone.Index];
                SASData.ComputeModel();
                foreach (var effect in e.Effects)
                {
                    // Only an exact BasicEffect gets the built-in lighting setup; any other effect
                    // type goes through technique selection and SAS binding.
                    if (effect.GetType() == typeof(BasicEffect)) // set for debug 
                    {
                        BasicEffect be = (BasicEffect)effect;
                        be.EnableDefaultLighting();
                        be.PreferPerPixelLighting = true;
                        be.View = SASData.View;
                        be.Projection = SASData.Projection;
                        be.World = SASData.Model;

                        // Light NOT following or in SAS -> DirectionalLight0 is fake to be taken out from everywhere
                        Vector3[] LightPos = new Vector3[3];
                        Vector3[] LightColor = new Vector3[3];
                        // BasicEffect has three directional lights, so the first three point
                        // lights map onto them. Unused slots get a black colour, which adds no
                        // light; for example, with one point light, lights 1 and 2 are black.
                        for (int i = 0; i < 3; i++)
                        {
                            if (i >= SASData.PointLights.Count)
                            {
                                LightPos[i] = new Vector3(0, 0, 1);
                                LightColor[i] = new Vector3(0, 0, 0);
                            }
                            else
                            {
                                // A point light's position becomes a direction toward the origin
                                // by negating and normalizing it; for example, a light at (0, 10,
                                // 0) shines along (0, -1, 0). Range and the W component are not
                                // used here.
                                LightPos[i] = new Vector3(-SASData.PointLights[i].Position.X, 
                                                          -SASData.PointLights[i].Position.Y, 
                                                          -SASData.PointLights[i].Position.Z);
                                LightPos[i].Normalize();
                                LightColor[i] = new Vector3(SASData.PointLights[i].Color.X,
                                                            SASData.PointLights[i].Color.Y,
                                                            SASData.PointLights[i].Color.Z);
                            }
                        }
                        
                        be.DirectionalLight0.Direction = LightPos[0];
                        be.DirectionalLight1.Direction = LightPos[1];
                        be.DirectionalLight2.Direction = LightPos[2];
                        be.DirectionalLight0.DiffuseColor = LightColor[0];
                        be.DirectionalLight1.DiffuseColor = LightColor[1];
                        be.DirectionalLight2.DiffuseColor = LightColor[2];
                    }
                    else
                    {
                        // Technique name convention
                        // Static[AttachedShaderType] and Skinned[AttachedShaderType]
                        // Material is Static by default
                        // If animated, material technique is Skinned
                        // If environment, add "_ENV"
                        // If not environment, add "_ATT"
                        if (HasValidAnimation && effect.Techniques["Skinned"] != null)
                        {
                            // The technique is "Skinned" when the model is animated and the effect
                            // has it, otherwise "Static" if present, otherwise the first
                            // technique. Indexing Techniques by a missing name yields null, which
                            // these checks rely on.
                            effect.CurrentTechnique = effect.Techniques["Skinned"];
                        }
                        else if (effect.Techniques["Static"] != null)
                        {
                            effect.CurrentTechnique = effect.Techniques["Static"];
                        }
                        else
                        {
                            effect.CurrentTechnique = effect.Techniques[0];
                        }

                        // set AnimationBones
                        if (HasValidAnimation && effect.Parameters["Bones"] != null)
                        {
                            // The bone palette goes to the effect only for animated models whose
                            // effect declares a Bones parameter.
                            if (HasValidAnimation) effect.Parameters["Bones"].SetValue(BoneTransforms);
                        }

                        // Every parameter, including Bones, is then passed to SASData for binding.
                        foreach (EffectParameter p in effect.Parameters)
                        {
                            // SAS Binding
                            SASData.SetEffectParameterValue(p);
                            // Other parameters binding
                            // No other than SAS for now
                        }
                    }
                }
                // The mesh is drawn once, after all of its effects have been set up.
                e.Draw();
            }
        }
        public void Draw(GameTime gameTime,
            Matrix ProjectionMatrix, Matrix ViewMatrix,
            Matrix ProjectionMatrixSkybox, Matrix ViewMatrixSkybox)
        {
            // ONLY FOR WRAPPING / SKYBOX
            graphics.SamplerStates[0] = SamplerState.LinearWrap;

            // Opaque blending, default depth testing and counter-clockwise culling stay in force
            // for both passes below.
            graphics.BlendState = BlendState.Opaque;

            graphics.DepthStencilState = DepthStencilState.Default;
            graphics.RasterizerState = RasterizerState.CullCounterClockwise;


            // Update SASData
            // Use the real camera
            SASData.Projection = ProjectionMatrix;
            // In the main pass, the scene camera's matrices are applied and the derived SAS values
            // recomputed before any model is drawn.
            SASData.View = ViewMatrix;
            SASData.ComputeViewAndProjection();
            foreach (ModelAsset asset in m_Models)
            {
                // Skybox models are skipped here and drawn in the second pass with their own
                // matrices. The match uses the Name taken from the file's short name.
                if (!HELPER.StringsAreIdenticalI(asset.Name, "Skybox"))
                {
                    DrawModel(asset.CrosswalkModel);
                }
            }

            // Update SASData
            // Use the fake SYA camera
            SASData.Projection = ProjectionMatrixSkybox;
            // The second pass uses the separate skybox matrices and runs after the main pass, with
            // the same depth state.
            SASData.View = ViewMatrixSkybox;
            SASData.ComputeViewAndProjection();
            foreach (ModelAsset asset in m_Models)
            {
                if (HELPER.StringsAreIdenticalI(asset.Name, "Skybox"))
                {
                    DrawModel(asset.CrosswalkModel);
                }
            }
        }
        #endregion
    }
}
