/*
 * Builds a popup screen from an XML file. LoadContent reads every TEXTITEM element, with
 * justification, font name, size, text and position, and every BITMAPITEM element, with a content
 * asset name, size and position, into two lists, and loads each bitmap's texture through the
 * game's ContentManager. Draw darkens the screens behind it, then draws all bitmaps and then all
 * text, so text lands on top. Both take their alpha from the screen transition. Derived screens
 * pass in the XML path and reuse the protected lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace GameStateManagement
{
    class DisplayXMLScreen : GameScreen
    {
        /// <summary>
        /// Carries caller data, and nothing on this screen reads it.
        /// </summary>
        public object Tag { get; set; }

       protected List<TEXTITEM>      m_TextItemList;
       protected List<BITMAPITEM>    m_BitMapItemList;
        protected string m_szXMLFile;

        public DisplayXMLScreen(string szXMLFile)
        {
            m_szXMLFile = szXMLFile;
            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }
        public override void LoadContent()
        {
            ContentManager theContent = ScreenManager.Game.Content;
            m_TextItemList =    new List<TEXTITEM>();
            m_BitMapItemList =  new List<BITMAPITEM>();

            // The path is opened through TitleContainer, so it is relative to the title's install
            // folder.
            XElement xmlDoc = XElement.Load(TitleContainer.OpenStream(m_szXMLFile));

            // These are local collections of one type of element in xmlDoc
            var textItems =     from el in xmlDoc.Elements("TEXTITEM")
                                select el;

            foreach (XElement el in textItems)
            {
                TEXTITEM TextItem = new TEXTITEM();
                // JUST must be present, because a missing element yields null and ToLower would
                // then throw. Any value other than left or center leaves eJust at its default.
                string szJust = (string)el.Element("JUST");
                switch (szJust.ToLower())
                {
                    case "left":
                        TextItem.eJust = eFontJustification.Left;
                        break;
                    case "center":
                        TextItem.eJust = eFontJustification.Center;
                        break;
                };

                string szFont = (string)el.Element("FONT");
                // Compares FONT with the name of each enum value from Miramonte_Bold up to MAX. If
                // nothing matches, font keeps its default value.
                for (eFonts e = eFonts.Miramonte_Bold; e != eFonts.MAX; e++)
                {
                    if (HELPER.StringsAreIdenticalI(szFont,e.ToString()))
                    {
                        TextItem.font = e;
                        break;
                    }
                }

                // These explicit XElement conversions throw when an element is missing or is not a
                // number, which ends the load.
                TextItem.fSize = (float)el.Element("SIZE");
                TextItem.szText = (string)el.Element("TEXT");
                TextItem.vPos.X = (float)el.Element("X");
                TextItem.vPos.Y = (float)el.Element("Y");

                // add to the item list.
                m_TextItemList.Add(TextItem);
            }
            textItems = null;
            var bitmapItems =   from el in xmlDoc.Elements("BITMAPITEM")
                                select el;

            foreach (XElement el2 in bitmapItems)
            {
                BITMAPITEM BitmapItem = new BITMAPITEM();

                BitmapItem.szName = (string)el2.Element("NAME");
                BitmapItem.fSize = (float)el2.Element("SIZE");
                BitmapItem.vPos.X = (float)el2.Element("X");
                BitmapItem.vPos.Y = (float)el2.Element("Y");
                
                // NAME is a content asset name, not a file path, and each texture is loaded once
                // here rather than on every draw.
                BitmapItem.tex = theContent.Load<Texture2D>(BitmapItem.szName);

                // add to the item list.
                m_BitMapItemList.Add(BitmapItem);
            }
         }
        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // The factor 3/3 keeps the full transition alpha, so the backdrop darkens in step with
            // the fade.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 3 / 3);

            // NonPremultiplied blending lets the plain white colour with a lowered alpha fade the
            // sprites and text directly.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            // Draw each line.

            Color FadeColor = Color.White;
            FadeColor.A = TransitionAlpha;

            foreach (BITMAPITEM CurItem in m_BitMapItemList)
            {
                HELPER.DrawSprite(  spriteBatch,
                                    CurItem.tex,
                                    CurItem.fSize,
                                    CurItem.vPos,
                                    0,
                                    SpriteEffects.None,
                                    FadeColor);
            }

            foreach (TEXTITEM CurItem in m_TextItemList)
            {
                float fTextHeight = SharedFonts.GetTextHeight(CurItem.font, CurItem.fSize);
                Vector2 vPos = CurItem.vPos;
                // Y in the XML is the vertical centre of the text. For example, a height of 40 at
                // Y = 300 draws from Y = 280.
                vPos.Y -= fTextHeight / 2;  // account for font height in centering on left or right.

                // The size is multiplied by the screen scale factor, while the position is used as
                // read from the XML.
                SharedFonts.DrawString( spriteBatch,
                                        CurItem.font, 
                                        CurItem.szText, 
                                        vPos, 
                                        FadeColor,
                                        CurItem.fSize * ScreenMath.ScaleFactorVs800(), 
                                        CurItem.eJust,
                                        false);
            }

            spriteBatch.End();
        }

    }
}
