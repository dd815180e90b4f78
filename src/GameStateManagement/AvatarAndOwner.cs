/*
 * Holds one packed avatar with its owner's gamertag, comment, medal count, submit time and a hash
 * of the bytes and time. The file and packet formats use the same field order, so each Read method
 * must mirror its Write counterpart exactly. GetGender decodes the bytes through AvatarDescription
 * to report the body type.
 */
using System;
using System.Linq;
using System.IO;

using Microsoft.Xna.Framework ;
using Microsoft.Xna.Framework.Audio ;
using Microsoft.Xna.Framework.Content ;
using Microsoft.Xna.Framework.GamerServices ;
using Microsoft.Xna.Framework.Graphics ;
using Microsoft.Xna.Framework.Input ;
using Microsoft.Xna.Framework.Input.Touch ;
using Microsoft.Xna.Framework.Media ;
using Microsoft.Xna.Framework.Net ;
using Microsoft.Xna.Framework.Storage;

namespace GameStateManagement
{
    #region AvatarAndOwner
    //
    //  The object that acts like the container
    //
    class AvatarAndOwner        // actual raw packed avatar
    {
        /// <summary>
        /// Empty record: null raw bytes, hash 0 and the minimum UTC time; m_bRawData stays null
        /// until the packing constructor or a Read method sets it.
        /// </summary>
        public AvatarAndOwner ( )
        {
            m_szGamerTagOwner = "";
            m_szCommentFromOwner = "";
            m_uiMedals = 0;
            m_bRawData = null;
            m_uiHash = 0 ;
            m_dtAvatarSubmittedTimestamp = HELPER.MinUTCValue();
        }

        // actual info
        public string               m_szGamerTagOwner ;
        public string               m_szCommentFromOwner ;
        public uint                 m_uiMedals ;
        public DateTime             m_dtAvatarSubmittedTimestamp;
        /// <summary>
        /// Computed only in the packing constructor; the Read methods keep the stored value without
        /// recomputing it.
        /// </summary>
        public uint                 m_uiHash;
        public byte[]               m_bRawData;

        /// <summary>
        /// Goes through the packing constructor, so the copy gets its own byte array and a hash
        /// recomputed from bytes and timestamp rather than copied from m_uiHash.
        /// </summary>
        public AvatarAndOwner ReturnCopy ( )
        {
            AvatarAndOwner ava = new AvatarAndOwner(
                m_szGamerTagOwner,
                m_szCommentFromOwner,
                m_uiMedals,
                ref m_bRawData,
                m_dtAvatarSubmittedTimestamp
            );
            return ava ;
        }

        //
        // construct from packed avatar data
        public AvatarAndOwner(
            string szGamerTagOwner, 
            string szCommentFromOwner, 
            uint uiMedals, 
            ref byte[] bRawData,
            DateTime dateTime
        )
        {
            m_szGamerTagOwner = szGamerTagOwner;
            m_szCommentFromOwner = szCommentFromOwner;
            m_uiMedals = uiMedals;
            // Element-by-element copy, so later changes to the caller's array don't reach this
            // record; bRawData must not be null.
            m_bRawData = new byte [ bRawData.Length ];
            for ( int i = 0 ; i < bRawData.Length ; i ++ )
            {
                m_bRawData [ i ] = bRawData [ i ];
            }
            m_dtAvatarSubmittedTimestamp = dateTime;

            m_uiHash = HELPER.GenerateHashForBytesAndTimestamp( m_bRawData , dateTime );
        }

        public void ReadFromFile(BinaryReader r)
        {
            m_szGamerTagOwner = r.ReadString();
            m_szCommentFromOwner = r.ReadString();
            m_uiMedals = r.ReadUInt32();
            long lValue = r.ReadInt64();
            // Timestamp is stored as a UTC file time, matching ToFileTimeUtc in the Write methods.
            m_dtAvatarSubmittedTimestamp = DateTime.FromFileTimeUtc(lValue);

            // read the actual data from the file.
            m_uiHash = r.ReadUInt32();
            int iLength = r.ReadInt32();
            m_bRawData = r.ReadBytes(iLength);
        }

        public void WriteToFile(BinaryWriter w)
        {
            w.Write(m_szGamerTagOwner);
            w.Write(m_szCommentFromOwner);
            w.Write(m_uiMedals);
            long lValue = m_dtAvatarSubmittedTimestamp.ToFileTimeUtc();
            w.Write ( lValue ) ;

            w.Write(m_uiHash);
            // Length prefix tells ReadFromFile how many bytes follow.
            w.Write(m_bRawData.Length);
            w.Write(m_bRawData);
        }


        public void WriteToPacket(PacketWriter w)
        {
            w.Write ( m_szGamerTagOwner );
            w.Write ( m_szCommentFromOwner );
            w.Write ( m_uiMedals );
            w.Write ( m_dtAvatarSubmittedTimestamp.ToFileTimeUtc() );

            w.Write ( m_uiHash ) ;
            w.Write ( m_bRawData.Length  );
            w.Write ( m_bRawData );
        }

        public void ReadFromPacket(PacketReader r)
        {
            m_szGamerTagOwner = r.ReadString();
            m_szCommentFromOwner = r.ReadString();
            m_uiMedals = r.ReadUInt32();
            long lValue = r.ReadInt64();
            m_dtAvatarSubmittedTimestamp = DateTime.FromFileTimeUtc(lValue);
            m_uiHash = r.ReadUInt32();
            int iLength = r.ReadInt32();
            // Rejects a negative length or one beyond the bytes left, e.g. length 500 with 200
            // remaining, before reading.
            if ( iLength < 0 || iLength > r.Length - r.Position )
            {
                throw new EndOfStreamException();
            }
            m_bRawData = r.ReadBytes(iLength);
        }

        // for checking to see if the two genders are ok
        public GLOBALS.eGender GetGender()
        {
            AvatarDescription ad = new AvatarDescription(m_bRawData);

            // Any body type other than Female or Male maps to Unset.
            switch (ad.BodyType)
            {
                case AvatarBodyType.Female:
                    return GLOBALS.eGender.Female;
                case AvatarBodyType.Male:
                    return GLOBALS.eGender.Male;
                default:
                    return GLOBALS.eGender.Unset;
            }
        }
    }
    #endregion

}
