using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using System.Threading;

namespace GameStateManagement
{
    // ---------------------------------------------------------------------

    /// <summary>
    /// class to host an exchange datastores over a network session
    /// </summary>
    class NETWORKHOST : NETWORKBASE
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="p_RecentConnections"></param>
        public NETWORKHOST(CONNECTIONLOG p_RecentConnections)
            : base(p_RecentConnections)
        {
            // Marks this side as the host so shared base-class code can tell which end of the
            // exchange it is running.
            m_NetworkType = NETWORKTYPE.Host;
        }

        /// <summary>
        /// poll session until a remote gamer has joined.  Efficient code:  uses event handler
        /// </summary>
        /// <param name="session"></param>
        /// <param name="uiTimeout"></param>
        /// <returns></returns>
        private bool WaitForGamerToJoin(NetworkSession session, uint uiTimeout)
        {
            // Busy-waits in 10 ms steps, pumping the session each time so the GamerJoined handler
            // can run and flip m_NetworkState.
            Timer t1 = new Timer();
            while (t1.GetElapsedMS() < uiTimeout)
            {
                if (m_NetworkState == NETWORKSTATE.PlayerJoined)
                {
                    return true;
                }

                Thread.Sleep(GLOBALS.iSleepWaitingForSomeoneToJoinSession);
                // Events are only raised from inside Update, so without this call the joined state
                // would never be seen.
                session.Update();
            }

            return false;
        }

        /// <summary>
        /// Package up the message for transmission.  send to the client
        /// </summary>
        /// <param name="session"></param>
        /// <param name="gamer"></param>
        /// <param name="gamerTo"></param>
        /// <returns></returns>
        protected bool HostSendDoneMessage(NetworkSession session, LocalNetworkGamer gamer, NetworkGamer gamerTo)
        {
            bool bSuccess = false;

            // The payload is only the marker string "HostDone", which the client must recognise to
            // stop waiting for more data.
            PacketWriter writer = new PacketWriter();
            writer.Write("HostDone");
            bSuccess = HELPER.GamerSendData(gamer, writer, SendDataOptions.InOrder | SendDataOptions.ReliableInOrder, gamerTo);
            // Pumps the session once so the queued packet is actually sent rather than left
            // waiting for the next Update.
            session.Update();

            return bSuccess;
        }

        /// <summary>
        /// exchange datastore information across a network session.  the host takes the 
        /// FIRST step
        /// </summary>
        /// <param name="session"></param>
        /// <param name="gamer"></param>
        /// <param name="gamerTo"></param>
        /// <param name="iIndex"></param>
        /// <returns></returns>
        private bool Host_ExchangeData(NetworkSession session, LocalNetworkGamer gamer, NetworkGamer gamerTo, int iIndex)
        {
            bool bSuccess = true;
            DSGamerTagData[] ReceivedDSGamertagData = null;
            DSGamerTagData[] ReceivedDSGenericTagData = null;

            // Order is fixed: host sends, then receives, for users then generic tags; the client
            // must mirror this exact sequence or both ends block.
            if (bSuccess) bSuccess = SendData(session, gamer, gamerTo, DATASTORETYPE.DataStoreUser, 0);         // << host users
            if (bSuccess) bSuccess = ReceiveData(session, gamer, gamerTo, out ReceivedDSGamertagData);          // >> client users

            // Generic tags are fetched starting at iIndex + 1, while user data always starts at
            // index 0.
            if (bSuccess) bSuccess = SendData(session, gamer, gamerTo, DATASTORETYPE.DataStoreGeneric, iIndex + 1);     // << host generic tags
            if (bSuccess) bSuccess = ReceiveData(session, gamer, gamerTo, out ReceivedDSGenericTagData);          // >> client generic tags

            if (bSuccess)
            {
                //  okay, finished with the exchange.
                //  inform the client that we are done sending
                m_NetworkState = (NETWORKSTATE.SessionEnded);
                // State is set to SessionEnded before sending so handlers that fire during the
                // closing pumps see the exchange as finished.
                bSuccess = HostSendDoneMessage(session, gamer, gamerTo);
                // Keeps pumping for a fixed 3000 ms so the reliable done message can be delivered
                // before the session is disposed.
                Timer TimeWaitingForClosure = new Timer();
                do
                {
                    session.Update();
                    Thread.Sleep(30);
                } while (TimeWaitingForClosure.GetElapsedMS() < 3000); // we'll try for as long as 3 secs
            }

            if (bSuccess)
            {
                // Incoming data is merged only when every send, receive and the done message
                // succeeded; a partial exchange is discarded.
                ProcessIncomingGamerTagData(ReceivedDSGamertagData, ReceivedDSGenericTagData);
            }

            return bSuccess;
        }

        /// <summary>
        /// start a session and host it, and begin exchanging data
        /// </summary>
        public void HostNetworkSession(int iIndex)
        {
            bool bSuccess = false;

            NetworkSession session = null;
            SignedInGamer[] gamers = new SignedInGamer[1] { HELPER.FindEligibleSignedInGamer() };
            // No eligible signed-in gamer means no session can be created, so the call returns
            // without resetting state.
            if(gamers[0] == null)
            {
                // if we couldn't find anybody, pause for a second, just in case this loop causes us
                // to repeat rapidly, in which case, we don't want to chew up cycles
                Thread.Sleep(GLOBALS.iSleepWaitingForEligibleGamer);
                return;
            }
            SetCurrentGamertag(gamers[0].Gamertag);
            try
            {
                if (DEFINES.SIMPLENETWORKSETTINGS)
                {
                    // This path creates the session with one local gamer and room for 31, instead
                    // of the explicit two-gamer setup below.
                    session = NetworkSession.Create(
                        GLOBALS.TestParams.m_NetworkSessionType,
                        1,   // local gamers
                        31); // max gamers
                }
                else
                {
                    session = NetworkSession.Create(
                        GLOBALS.TestParams.m_NetworkSessionType,
                        gamers,
                        2,           // max gamers
                        0,           // private gamers
                        null);       //session properties
                }
            }
            catch (GamerPrivilegeException)
            {
                // A missing privilege or network failure leaves session null, which skips straight
                // to the reset below.
                session = null;
            }
            catch (NetworkException)
            {
                session = null;
            }

            if (session != null)
            {
                // Disabling migration and join-in-progress keeps the session strictly one host
                // plus one client for the exchange.
                session.AllowHostMigration = false;
                session.AllowJoinInProgress = false;
                session.GamerJoined += GamerJoinedEventHandler;
                session.GamerLeft += GamerLeftEventHandler;
                session.SessionEnded += SessionEndedEventHandler;
                // Waits a random 8000 to 10999 ms so that two hosting consoles do not time out and
                // retry in lockstep.
                bSuccess = WaitForGamerToJoin(session, (uint)(HELPER.m_Random.Next() % 3000 + 8000));
                if (bSuccess)
                {
                    //  let the connect message go out
                    //  everything beyond here is one-on-one communication.
                    string szRemoteGamertag = session.RemoteGamers[0].Gamertag;
                    // Assumes exactly one remote gamer, which the two-gamer limit and the joined
                    // check provide.
                    bSuccess = Host_ExchangeData(session, session.LocalGamers[0], session.RemoteGamers[0], iIndex);
                    if (bSuccess)
                    {
                        // Gamertags are logged lower-cased so later lookups against the log ignore
                        // case.
                        m_RecentConnections.Add(szRemoteGamertag.ToLower());
                    }

                }
                // hopefully, it is already disposed.  don't give the next card
                // a chance to say "oh, it's not null so don't create by calling
                // Create"
                session.Dispose();
                session = null;
            }

            // Always runs, whether or not a session was created, so the next attempt starts from a
            // clean state.
            ResetForNewSession();
        }
    }
}
