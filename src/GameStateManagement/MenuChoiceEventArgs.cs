/*
 * Carries the data raised with a menu choice: the player who chose, then either one chosen index
 * or, for the nested type, a list of indices, and an optional caller object exposed as UserObject.
 * Both types are read-only after construction, and their shorter constructors forward with a null
 * tag.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

using Microsoft.Xna.Framework.GamerServices; 
using Microsoft.Xna.Framework.Media; 

namespace GameStateManagement
{
    /// <summary>
    /// Class describing a menu event.
    /// </summary>
    internal class GenericMenuChoiceEventArgs : EventArgs
    {
        private PlayerIndex? _playerIndex;
        private int _iChoiceIndex;
        private object _Tag;

        public GenericMenuChoiceEventArgs(PlayerIndex? playerIndex, int iChoiceIndex, object tag)
        {
            _playerIndex = playerIndex;
            _iChoiceIndex = iChoiceIndex;
            _Tag = tag;
        }

        public GenericMenuChoiceEventArgs(PlayerIndex? playerIndex, int iChoiceIndex)
            : this(playerIndex, iChoiceIndex, null)
        {
            // Nothing; it just forwards to the other one.
        }

        public PlayerIndex? PlayerIndex { get { return _playerIndex; } }
        public int ChoiceIndex { get { return _iChoiceIndex; } }
        public object UserObject { get { return _Tag; } }
    }

    internal class NestedMenuChoiceEventArgs : EventArgs
    {
        private PlayerIndex? _playerIndex;
        private List<int> _iChoiceIndices;
        private object _Tag;

        public NestedMenuChoiceEventArgs(PlayerIndex? playerIndex, List<int> iChoiceIndices, object tag)
        {
            _playerIndex = playerIndex;
            _Tag = tag;
            // The list is stored by reference rather than copied, so later changes by the caller
            // show through ChoiceIndices.
            _iChoiceIndices = iChoiceIndices;
        }

        /// <summary>
        /// Takes a non-nullable PlayerIndex, so through this overload the player is always set.
        /// </summary>
        public NestedMenuChoiceEventArgs(PlayerIndex playerIndex, List<int> iChoiceIndices)
            : this((PlayerIndex?)playerIndex, iChoiceIndices, null)
        {
            // Nothing; it just forwards to the other one.
        }

        public PlayerIndex? PlayerIndex { get { return _playerIndex; } }
        public List<int> ChoiceIndices { get { return _iChoiceIndices; } }
        public object UserObject { get { return _Tag; } }
    }
}
