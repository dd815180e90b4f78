/*
 * Holds one content-pipeline model together with the XSI animations stored in its Tag. LoadContent
 * loads the model, binds each animation found in the Tag's animation dictionary to the model's
 * bones, collects them into Animations, and then resolves the bones. The two index fields select
 * which entries XSIScene.Update plays and blends from.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XSIXNARuntime;

namespace SCENEMANAGEMENT
{
    public class ModelAsset
    {
        // XSI Stuff
        public Model CrosswalkModel;
        public int AnimationIndex = 0;
        public int OldAnimationIndex = 0;
        public List<XSIAnimationContent> Animations = null;

        public string FilePath;
        public string Name;

        public ModelAsset(string AssetPath, Microsoft.Xna.Framework.Content.ContentManager content, string szName)
        {
            LoadContent(AssetPath, content);
            // FilePath and Name are set only after loading succeeds; if Load throws, the
            // constructor throws too.
            FilePath = AssetPath;
            Name = szName;
        }

        public void LoadContent(string AssetPath, ContentManager content)
        {
            CrosswalkModel = content.Load<Model>(AssetPath);
            // Animations is a fresh empty list when the Tag carries no XSIAnimationData, so
            // callers test Count rather than null. Calling LoadContent again replaces the list.
            Animations = new List<XSIAnimationContent>();
			XSIAnimationData AnimationInfo = CrosswalkModel.Tag as XSIAnimationData;
            if (AnimationInfo != null)
            {
                foreach (KeyValuePair<string, XSIAnimationContent> kvp in AnimationInfo.RuntimeAnimationContentDictionary)
                {
                    kvp.Value.BindModelBones(CrosswalkModel);
                    Animations.Add(kvp.Value);
                }
                AnimationInfo.ResolveBones(CrosswalkModel);
            }
        }
    }
}
