using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

//
//  In order to handle all possible resolutions, we need to use a logical screen coordinate system and a real screen coordinate system.
//  All internal parts of the game will use the logical screen coordinate system.  Every time we render, we need to convert
//  between the logical and the real.
//
//  Logical coordinates are what we want for everything internal.  When rendering to screen we have to convert from the logical to 
//  the real.
//
//  In order to modify the logical coordinate system, we are going to use a viewport transform when we render.
//
//  With a logical system we need to be able to convert a logical coordinate to a screen coordinate when rendering.
//
//  All actual processing will occur using the logical coordinates.
namespace GameStateManagement
{
    /// <summary>
    /// Maps the logical coordinate space, centred on the origin, to real pixels with the origin at
    /// the top-left.
    /// </summary>
    public class ScreenMath
    {
        #region Fields
        //  For instance, the screen the game's set to may be 1024x768 minus whatever the SdK stuff uses.
        static public Vector2 m_vRealScreenDimensions;

        //  The logical screen is the one we want to math in, always.  The game is designed around the notion that
        //  we have a nice clean 800x600 window to work with, and that's it.  Everything will fry if we go outside that.
        static public Vector2 m_vLogicalScreenDims;

        static public Viewport m_LogicalViewport;
        #endregion

        #region Initialization
        /// <summary>
        /// Must run before any conversion; with zero logical dimensions every conversion divides by
        /// zero.
        /// </summary>
        static public void Init(float fLogicalX, float fLogicalY, float fRealX, float fRealY)
        {
            m_vLogicalScreenDims.X = fLogicalX;
            m_vLogicalScreenDims.Y = fLogicalY;

            m_vRealScreenDimensions.X = fRealX; 
            m_vRealScreenDimensions.Y = fRealY; 
            
            m_LogicalViewport = new Viewport();
            m_LogicalViewport.Width = (int)fLogicalX ;
            m_LogicalViewport.Height = (int)fLogicalY ;
            // Offset by half the size so logical (0,0) is the screen centre; for 800x600 the
            // viewport starts at (-400,-300).
            m_LogicalViewport.X = (int)(-fLogicalX / 2) ;
            m_LogicalViewport.Y = (int)(-fLogicalY / 2) ;
            m_LogicalViewport.MinDepth = 0;
            m_LogicalViewport.MaxDepth = 1;
        }
        #endregion

     
        #region Conversions
        //  Logical Screen Dimensions -> Screen Coordinates
        //  Use when we are trying to convert a location that we calculated to how that would look in terms of actual screen position
        static public Vector2 LogicalToScreenPoint(Vector2 v)
        {
            Vector2 vRet;

            // Shift from centred to top-left, then scale; with 800x600 logical and 1280x720 real,
            // (0,0) becomes (640,360).
            vRet.X = ( v.X + m_vLogicalScreenDims.X / 2 ) *  ( m_vRealScreenDimensions.X / m_vLogicalScreenDims.X );
            vRet.Y = ( v.Y + m_vLogicalScreenDims.Y / 2 ) *  ( m_vRealScreenDimensions.Y / m_vLogicalScreenDims.Y );

            return vRet;
        }

        //  Logical Screen <-> Screen size conversion.  For determining the size of something
        static public float LogicalToScreenSize(float f)
        {
            // Uses only the X ratio, so sizes are scaled by width alone and keep their aspect
            // ratio when the two ratios differ.
            return f * m_vRealScreenDimensions.X / m_vLogicalScreenDims.X ;
        }
        static public float ScaleFactorVs800()
        {
            // Real width over 800, so 1280 wide gives 1.6.
            return  ( m_vRealScreenDimensions.X ) / ( 800 ) ;
        }

        //  For determining the size of something
        static public float ScreenToLogicalSize(float f)
        {
            return f * m_vLogicalScreenDims.X / m_vRealScreenDimensions.X ;
        }

        //  Screen coordinates -> Logical Coordinates
        static public Vector2 ScreenToLogical(Vector2 v)
        {
            Vector2 vRet = Vector2.Zero;

            // Scales, then removes the half-size offset, so it inverts LogicalToScreenPoint.
            vRet.X = v.X * m_vLogicalScreenDims.X / m_vRealScreenDimensions.X - m_vLogicalScreenDims.X / 2;
            vRet.Y = v.Y * m_vLogicalScreenDims.Y / m_vRealScreenDimensions.Y - m_vLogicalScreenDims.Y / 2;

            return vRet;
        }

        static public Rectangle LogicalToScreenRect(Rectangle rect)
        {
            Rectangle retrect;
            Vector2 v;
            v.X = rect.X;
            v.Y = rect.Y;
            Vector2 temp = LogicalToScreenPoint(v);
            retrect = new Rectangle();
            retrect.X = (int)temp.X;
            retrect.Y = (int)temp.Y;
            // Width and height use the X ratio and are truncated to int, so tiny sizes can become
            // 0.
            retrect.Width = (int)LogicalToScreenSize(rect.Width);
            retrect.Height = (int)LogicalToScreenSize(rect.Height);
            return retrect;
        }
        
        static public Rectangle GetRectFromPointAndSize(Vector2 pt, float fSize)
        {
            Rectangle rect;
            rect = new Rectangle();

            Vector2 temp = LogicalToScreenPoint(pt);
            float fScreenSize = LogicalToScreenSize(fSize);
            // The rectangle is centred on the point: half the screen size is taken off both X and
            // Y.
            rect.X = (int)(temp.X - fScreenSize / 2);
            rect.Y = (int)(temp.Y - fScreenSize / 2);
            rect.Width = (int)fScreenSize;
            rect.Height = (int)fScreenSize;
            return rect;
        }

        #endregion

    }
}
