using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace GameStateManagement
{
    /// <summary>
    /// Rating data for one avatar owner, grouped by category and sorted by gamer tag when compared.
    /// </summary>
    class DSGamerTagData : IComparable<DSGamerTagData>
    {
        bool m_bInitialized;
        public AvatarAndOwner m_AvatarAndOwner;
        public SortedList<GLOBALS.eRatingCategory, CategoryData> m_CategoryListKeyValuePair;

        public DSGamerTagData()
        {
            m_AvatarAndOwner = new AvatarAndOwner();
            m_CategoryListKeyValuePair = new SortedList<GLOBALS.eRatingCategory, CategoryData>();
            m_bInitialized = false;
        }

        public void InitializeAllMembersDirectly(AvatarAndOwner p_AvatarAndOwner, SortedList<GLOBALS.eRatingCategory, CategoryData> p_CategoryListKeyValuePair)
        {
            m_AvatarAndOwner = p_AvatarAndOwner;
            m_CategoryListKeyValuePair = p_CategoryListKeyValuePair;
            m_bInitialized = true;
        }

        public bool IsInitialized()
        {
            return m_bInitialized;
        }

        #region network
        //Send the object over the network
        public bool SendOverNetwork(NetworkSession session, LocalNetworkGamer gamer, NetworkGamer gamerTo, uint uiTimeout)
        {
            bool bSent = false;
            PacketWriter writer = new PacketWriter();


            //write AvatarAndOwner
            m_AvatarAndOwner.WriteToPacket(writer);

            //Write the number of categories we have.
            writer.Write(m_CategoryListKeyValuePair.Count);

            bSent = HELPER.GamerSendData(gamer, writer, SendDataOptions.ReliableInOrder, gamerTo);

            if (bSent)
            {
                bSent = HELPER.VerifyGotAckString(session, gamer, uiTimeout, "ack_avatarandowner");
            }

            if (bSent)
            {
                for (int i = 0; i < m_CategoryListKeyValuePair.Count && bSent != false; i++)
                {
                    bSent = m_CategoryListKeyValuePair.ElementAt(i).Value.SendOverNetwork(session, gamer, gamerTo, uiTimeout);
                }
            }

            //at the end guys!
            return bSent;
        }

        //Read the object from the network
        public bool ReceiveOverNetwork(NetworkSession session, LocalNetworkGamer gamer, NetworkGamer gamerTo, uint uiTimeout)
        {
            int iNumBytesRead = 0;
            bool bReceived = false;
            int iCountCategories = 0;

            PacketReader reader = new PacketReader();
            //read the AvatarAndOwner filled object
            bReceived = HELPER.ReceiveDataWithTimeout(session, gamer, reader, uiTimeout, out iNumBytesRead);

            if (bReceived)
            {
                HELPER.SendAckString(session, gamer, gamerTo, "ack_avatarandowner");
                m_AvatarAndOwner.ReadFromPacket(reader);
                iCountCategories = reader.ReadInt32();
            }

            //Get all of the other info.
            for (int i = 0; i < iCountCategories && bReceived != false; i++)
            {
                CategoryData cd = new CategoryData(GLOBALS.eRatingCategory.Unset);
                bReceived = cd.ReceiveOverNetwork(session, gamer, gamerTo, uiTimeout);

                // Add throws if two received categories have the same value.
                m_CategoryListKeyValuePair.Add(cd.m_Category, cd);
            }

            //Set the status to be inialized
            if (bReceived)
            {
                m_bInitialized = true;
            }

            return bReceived;
        }
        #endregion

        /// <summary>
        /// Submit an AvatarAndOwner, if the submitted avatar and owner is older than that, current avatar will be used.
        /// </summary>
        public bool SubmitAvatarAndOwner(AvatarAndOwner avatarAndOwner)
        {
            bool bReturnCode = false;

            //Verify that the owners of the avatar are the same... they should be, but just incase!
            if (m_AvatarAndOwner.m_szGamerTagOwner != "")
            {
                HELPER.StringsAreIdenticalI(avatarAndOwner.m_szGamerTagOwner, m_AvatarAndOwner.m_szGamerTagOwner);
            }

            //Check to see if the avatar being submitted is the latest one.
            if (avatarAndOwner.m_dtAvatarSubmittedTimestamp > m_AvatarAndOwner.m_dtAvatarSubmittedTimestamp)
            {
                //New avatar, new category list
                m_CategoryListKeyValuePair = null;
                m_CategoryListKeyValuePair = new SortedList<GLOBALS.eRatingCategory, CategoryData>();

                m_AvatarAndOwner = avatarAndOwner.ReturnCopy();

                //ordering of lines is IMPORTANT!!! Same Gamer on different console can 
                //create an user before downloading the list from the server.
                //ex: for only 1 user on a machine, if avatarAndOwner.m_dtAvatarSubmittedTimestamp == HELPER.MinUTCValue(), then m_bInitializedHere == true    
                bReturnCode = true;
                m_bInitialized = true;
            }
            else if (avatarAndOwner.m_dtAvatarSubmittedTimestamp == m_AvatarAndOwner.m_dtAvatarSubmittedTimestamp)
            {
                bReturnCode = true;
            }
            else
            {
                bReturnCode = false;
            }
            return bReturnCode;
        }

        /// <summary>
        /// Add a rating for an Avatar
        /// </summary>
        public void AddRating(AvatarAndOwner avatarAndOwner, GLOBALS.eRatingCategory eCategory, string szGamerTagRater, int iRating, DateTime dtRatingTimestamp)
        {
            // If the avatar is newer, the old ratings are cleared before this one is added; a
            // rating for an older avatar than the one kept is not added.
            if (SubmitAvatarAndOwner(avatarAndOwner) == false)
            {
                return;
            }
            CategoryData cd;

            //try to get the category, if it does not exist, create it
            if (m_CategoryListKeyValuePair.ContainsKey(eCategory) == false)
            {
                cd = new CategoryData(eCategory);
                m_CategoryListKeyValuePair.Add(eCategory, cd);
            }

            //Get it again...
            CategoryData cdOut = null;
            m_CategoryListKeyValuePair.TryGetValue(eCategory, out cdOut);

            //Add the Score...
            cdOut.AddRating(szGamerTagRater, iRating, dtRatingTimestamp);
        }

        public void GetRatingWithinCategory(GLOBALS.eRatingCategory eCategory, out float p_fRating, out uint p_uiCount)
        {
            if (m_CategoryListKeyValuePair.ContainsKey(eCategory) == false)
            {   // if the avatar doesn't have a rating for this category, it's set to 0
                p_fRating = 0;
                p_uiCount = 0;
            }
            else
            {
                CategoryData cdOut = null;
                m_CategoryListKeyValuePair.TryGetValue(eCategory, out cdOut);
                cdOut.GetRating(out p_fRating, out p_uiCount);
            }
        }

        #region copy
        public AvatarAndOwner GetCopyOfAvatarAndOwner()
        {
            return m_AvatarAndOwner.ReturnCopy();
        }

        #endregion //copy

        #region compare
        public int CompareTo(DSGamerTagData other)
        {
            // Compares tags without case, so two tags that differ only in case sort as equal.
            return String.Compare(m_AvatarAndOwner.m_szGamerTagOwner, other.m_AvatarAndOwner.m_szGamerTagOwner, true);
        }
        #endregion
    }
}
