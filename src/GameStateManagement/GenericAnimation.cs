using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GameStateManagement
{
    /// <summary>
    /// Struct that encapsulates a generic animation, be it preset or custom action.
    /// this class UNIFIES the two animation planets, it makes avatar animation playback
    /// look the same as testdex animation playback.
    /// 
    /// We nearly always want to animate preset animations that we don't need custom avatar
    /// positioning data for, etc., so create a constructor that creates Preset animations
    /// with implicit looping.
    /// And create a constructor that creates cust animations.
    /// </summary>
    struct GenericAnimation
    {
        /// <summary>
        /// flag set in constructor specifying whether we are preset or not
        /// </summary>
        bool _bIsPreset;

        /// <summary>
        /// if bIsPreset is true, then the anim. is in this item
        /// </summary>
        AvatarAnimationPreset _PresetAnimation;

        /// <summary>
        /// szCustomAnimation is valid ONLY if bIsPreset == false
        /// </summary>
        string _szCustomAnimation;

        /// <summary>
        /// whether the animation loops
        /// </summary>
        bool _bLooping;

        /// <summary>
        /// constructor for a Preset animation, and we know if it loops ahead of time, or not.
        /// </summary>
        /// <param name="preset"></param>
        /// <param name="bLooping"></param>
        public GenericAnimation(AvatarAnimationPreset preset, bool bLooping)
        {
            _bIsPreset = true;
            _PresetAnimation = preset;
            _bLooping = bLooping;
            // Preset animations keep an empty custom name so the field is never null.
            _szCustomAnimation = "";
        }

        /// <summary>
        /// constructor for a custom aninimation and we know if it loops ahead of time, or not.
        /// </summary>
        /// <param name="szCustom"></param>
        /// <param name="bLooping"></param>
        public GenericAnimation(string szCustom, bool bLooping)
        {
            _bIsPreset = false;
            _szCustomAnimation = szCustom;
            _bLooping = bLooping;
            // Stand6 is only a filler; PresetAnimation means nothing when bIsPreset is false.
            _PresetAnimation = AvatarAnimationPreset.Stand6;
        }

        /// <summary>
        /// Field-by-field copy of another value.
        /// </summary>
        public GenericAnimation(GenericAnimation g)
        {
            _bIsPreset = g._bIsPreset;
            _szCustomAnimation = g._szCustomAnimation;
            _bLooping = g._bLooping;
            _PresetAnimation = g._PresetAnimation;
        }

        //  get/sets
        public bool bIsPreset { get { return _bIsPreset; } }
        public AvatarAnimationPreset PresetAnimation { get { return _PresetAnimation; } }
        public string szCustomAnimation { get { return _szCustomAnimation; } }
        public bool bLooping { get { return _bLooping; } }
    };
}
