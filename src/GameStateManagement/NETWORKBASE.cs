/*
 * Handles session tracking and the transfer protocol for exchanging gamertag records over the
 * network. A transfer sends a count as one int32 and waits for an "ack_numgamertags" reply, then
 * sends each record; the receiver mirrors these steps and expects the records to follow straight
 * away. Received arrays are merged through DATAFILTER, and both data stores are then written to
 * disk. Session event handlers move m_NetworkState forward and set m_bBailOutOfTransfer, which the
 * send and receive loops check after each record.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using System.Xml.Xsl;
using System.Xml.Schema;

namespace GameStateManagement
{
    class NETWORKBASE
    {
        protected CONNECTIONLOG m_RecentConnections;
        protected NETWORKSTATE m_NetworkState;
        /// <summary>
        /// Set by the gamer-left and session-ended handlers, so a running transfer stops after the
        /// record in progress.
        /// </summary>
        protected bool m_bBailOutOfTransfer;
        protected NETWORKTYPE m_NetworkType;

        /// <summary>
        /// Lower-cased local gamertag; while it is null, IsSameAsCurrentGamertag matches only a
        /// null tag.
        /// </summary>
        protected string m_szCurrentTag;

        public NETWORKBASE(CONNECTIONLOG p_RecentConnections)
        {
            m_RecentConnections = p_RecentConnections;
            ResetForNewSession();
        }

        /// <summary>
        /// Returns the object to waiting for a join, with no bailout and no local tag; the
        /// constructor calls it first.
        /// </summary>
        protected void ResetForNewSession()
        {
            m_NetworkState = NETWORKSTATE.WaitingForJoin;
            m_bBailOutOfTransfer = false;
            m_szCurrentTag = null;
        }

        /// <summary>
        /// Sends the count reliably and in order, then waits up to uiTimeout for the receiver's ack
        /// string. It returns false if either step fails, and it skips the wait when the send
        /// fails.
        /// </summary>
        bool SendNumGamertags(NetworkSession session, LocalNetworkGamer gamer, NetworkGamer gamerTo, uint uiTimeout, int iLength)
        {
            bool bSuccess = false;
            //send the length and wait for a reception
            PacketWriter packetWriter = new PacketWriter();
            packetWriter.Write(iLength);
            bSuccess = HELPER.GamerSendData(gamer, packetWriter, SendDataOptions.ReliableInOrder, gamerTo);
            if (bSuccess)
            {
                //wait for a receipt
                bSuccess = HELPER.VerifyGotAckString(session, gamer, uiTimeout, "ack_numgamertags");
            }
            return bSuccess;
        }

        protected void SetCurrentGamertag(string szTag)
        {
            // szTag must not be null, since ToLower is called on it.
            m_szCurrentTag = szTag.ToLower();
        }

        protected bool IsSameAsCurrentGamertag(string szTag)
        {
            // The comparison ignores case, so the lower-casing in SetCurrentGamertag does not
            // change the result.
            return (String.Compare(szTag, m_szCurrentTag, true) == 0);
        }

        protected bool SendData(NetworkSession session, LocalNetworkGamer gamer, NetworkGamer gamerTo, DATASTORETYPE DataStoreType, int iGenericDatastoreIndex)
        {
            bool bSuccess = true;
            DSGamerTagData[] ThingsToSend = DATAFILTER.GetCopiedArrayOfRandomDSGamertags(DataStoreType, iGenericDatastoreIndex);
            int iLength;
            if (ThingsToSend == null)
            {
                //send back a length of zero
                bSuccess = SendNumGamertags(session, gamer, gamerTo, GLOBALS.uiTimeoutWaitForAck, 0);
            }
            else
            {
                //send the length and wait for a reception
                iLength = ThingsToSend.Length;
                // Example: three records send a count of 3 and wait for the ack, then call
                // SendOverNetwork three times. A null array is sent as a count of zero, and a
                // failed count send skips the loop.
                bSuccess = SendNumGamertags(session, gamer, gamerTo, GLOBALS.uiTimeoutWaitForAck, iLength);
                //start sending the real data. The other end has to expect the incoming data, because we're
                //not willing to buffer it
                for (int i = 0; (i < iLength) && (bSuccess != false); ++i)
                {
                    bSuccess = ThingsToSend[i].SendOverNetwork(session, gamer, gamerTo, GLOBALS.uiTimeoutWaitForAck);
                    //outside the update thread - check for bailout
                    if (m_bBailOutOfTransfer)
                    {
                        bSuccess = false;
                        break;
                    }
                }
            }
            return bSuccess;
        }

        protected bool ReceiveData(NetworkSession session, LocalNetworkGamer gamer, NetworkGamer gamerTo, out DSGamerTagData[] gamerTagData)
        {
            bool bSuccess = true;
            int iNumEntries = 0;
            int iNumBytesRead;
            gamerTagData = null;
            List<DSGamerTagData> receivedEntries = new List<DSGamerTagData>();

            //receive the length
            PacketReader packetReader = new PacketReader();
            // The count header is waited for up to 20000, the same limit used for each record
            // below.
            bSuccess = HELPER.ReceiveDataWithTimeout(session, gamer, packetReader, 20000, out iNumBytesRead);
            if (bSuccess)
            {
                //send a receipt
                HELPER.SendAckString(session, gamer, gamerTo, "ack_numgamertags");
                //bail out if there's nothing left
                iNumEntries = packetReader.ReadInt32();
                // The ack goes out before the count is checked, so the sender carries on even for
                // a zero or negative count. Zero returns true with gamerTagData left null.
                if (iNumEntries == 0)
                {
                    return true;
                }
                if (iNumEntries < 0)
                {
                    return false;
                }
                //now start receiving the real data - we expect the sender to keep up
            }
            // If the header was not received, iNumEntries stays 0 and the loop is skipped, so the
            // method returns false with a null array.
            for (int i = 0; (i < iNumEntries) && (bSuccess != false); ++i)
            {
                DSGamerTagData entry = new DSGamerTagData();
                // The entry is added before it is received, so after a failure or bailout the
                // array holds the records read so far plus the unfinished one.
                receivedEntries.Add(entry);
                bSuccess = entry.ReceiveOverNetwork(session, gamer, gamerTo, 20000);
                if (!bSuccess)
                {
                    break;
                }
                //outside the update thread - check for bailout
                if (m_bBailOutOfTransfer)
                {
                    bSuccess = false;
                    break;
                }
            }
            // gamerTagData is set whenever a positive count arrived, even when bSuccess is false.
            if (iNumEntries > 0)
            {
                gamerTagData = receivedEntries.ToArray();
            }
            return bSuccess;
        }

        //bring it into this datastore
        protected void ProcessIncomingGamerTagData(DSGamerTagData[] IncomingGamerTagDataUserDatastore, DSGamerTagData[] IncomingGamerTagDataGenericDatastore)
        {
            //copy all the things that were sent to us to the current globals and try to merge them
            if (IncomingGamerTagDataUserDatastore != null)
            {
                // Either array may be null and is then skipped; each record goes through
                // DATAFILTER one at a time.
                for (int i = 0; i < IncomingGamerTagDataUserDatastore.Length; ++i)
                {
                    DATAFILTER.ProcessIncomingGamertagData(IncomingGamerTagDataUserDatastore[i]);  
                }
            }
            if (IncomingGamerTagDataGenericDatastore != null)
            {
                for (int i = 0; i < IncomingGamerTagDataGenericDatastore.Length; ++i)
                {
                    DATAFILTER.ProcessIncomingGamertagData(IncomingGamerTagDataGenericDatastore[i]);
                }
            }
            // The stores are written even when both arrays are null or empty.
            WriteStoresToDisk();
        }

        /// <summary>
        /// Keeps the merged records on the storage device.
        /// </summary>
        public static void WriteStoresToDisk()
        {
            // GLOBALS.DataStoreGeneric must already exist, since InitialLoadingScreen creates it
            // once a device is chosen; the user store is written only if it is present.
            GLOBALS.DataStoreGeneric.WriteDataToDisk();
            if (GLOBALS.DataStoreUser != null)
                GLOBALS.DataStoreUser.WriteDataToDisk();
        }

        protected void GamerJoinedEventHandler(object sender, GamerJoinedEventArgs e)
        {
            // The local player's own join is ignored.
            if (IsSameAsCurrentGamertag(e.Gamer.Gamertag))
            {
                return;
            }
            // Only the first other player to join moves the state from WaitingForJoin to
            // PlayerJoined; later joins leave it unchanged.
            if (m_NetworkState == NETWORKSTATE.WaitingForJoin)
            {
                m_NetworkState = NETWORKSTATE.PlayerJoined;
            }
        }

        protected void GamerLeftEventHandler(object sender, GamerLeftEventArgs e)
        {
            // Any player leaving ends the session state and stops a transfer in progress; a
            // repeated event changes nothing.
            if (m_NetworkState != NETWORKSTATE.SessionEnded)
            {
                m_NetworkState = NETWORKSTATE.SessionEnded;
                m_bBailOutOfTransfer = true;
            }
        }

        protected void SessionEndedEventHandler(object sender, NetworkSessionEndedEventArgs e)
        {
            // Has the same effect as a player leaving, so whichever event comes first sets
            // SessionEnded and the bailout flag.
            if (m_NetworkState != NETWORKSTATE.SessionEnded)
            {
                //this will occur when I either find someone, or lose someone
                m_NetworkState = NETWORKSTATE.SessionEnded;
                m_bBailOutOfTransfer = true;
            }
        }
        
    }
}
