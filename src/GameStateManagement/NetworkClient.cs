using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace GameStateManagement
{
    /// <summary>
    /// Client side of the rating exchange: finds a session, joins it, swaps both datastores with
    /// the host, then records the host as recently played.
    /// </summary>
    class NETWORKCLIENT : NETWORKBASE
    {
        public NETWORKCLIENT ( CONNECTIONLOG p_RecentConnections ) : base ( p_RecentConnections )
        {
            m_NetworkType = NETWORKTYPE.Client;
        }        

        // finds our best session to join.
        // remove the ones we've played with recently.
        // if there's a valid one, join that.
        // if none of the sessions are valid ( we've played with all of them recently ) then pick the one played with least recently.
        private AvailableNetworkSession FindBestSessionToJoin( AvailableNetworkSessionCollection availableSessions )
        {
            // first, look for a session we HAVEN'T recently played with.
            bool bFound = false;
            AvailableNetworkSession session = null;
            foreach ( AvailableNetworkSession NextSession in availableSessions )
            {
                // Recent connections are stored lower-cased, so the host gamertag is lowered
                // before the lookup or a differently cased tag would never match.
                if ( true == m_RecentConnections.Contains ( NextSession.HostGamertag.ToLower() ) ) continue ;
                bFound = true ;
                session = NextSession ;
                break ;
            }
            // Every host was seen recently, so fall back to the one whose entry sits at the lowest
            // index of the recent-connection array.
            if ( false == bFound )
            {
                // sort the available sessions by how recently we've played with them.
                string[] szRecentGamertags = m_RecentConnections.GetArray ();
                // Starts at int.MaxValue so the first match always wins; a host absent from the
                // array is never picked, so session stays null if none match.
                int iLowestIndexFound = int.MaxValue;
                foreach ( AvailableNetworkSession NextSession in availableSessions )
                {
                    for ( int i = 0 ; i < szRecentGamertags.Length ; i ++ )
                    {
                        if ( true == HELPER.StringsAreIdenticalI ( szRecentGamertags [ i ] , NextSession.HostGamertag ))
                        {
                            if ( i < iLowestIndexFound )
                            {
                                iLowestIndexFound = i ;
                                session = NextSession ;
                            }
                        }
                    }
                }
            }
            // May be null when the collection is empty or no host appears in the recent array; the
            // caller passes this straight to Join.
            return session ;
        }

        // receive done message from the host
        bool ClientReceiveDoneMessage(NetworkSession session, LocalNetworkGamer gamer, NetworkGamer gamerTo)
        {
            // receive done message from the host
            PacketReader packetReader = new PacketReader();
            bool bSessionValid = true ;
            int iNumBytesRead = 0 ;
            // Waits up to 20 * 1000 = 20000 ms for the host's packet; false means timeout or a
            // lost session.
            bSessionValid = HELPER.ReceiveDataWithTimeout ( session, gamer, packetReader, 20 * 1000, out iNumBytesRead ) ;
            if ( bSessionValid == true )
            {
                // check for the done message
                string szDoneMessage = packetReader.ReadString();
                // Only a case-insensitive "HostDone" string counts as success; any other first
                // string fails the exchange.
                bSessionValid = HELPER.StringsAreIdenticalI ( szDoneMessage , "HostDone" ) ;
            }
            return bSessionValid;
        }

        // Enter the network session loop and exchange the gamertags
        private bool Client_ExchangeData( NetworkSession session, LocalNetworkGamer gamer, NetworkGamer gamerTo )
        {
            // Each step runs only if every earlier step succeeded, so one failure skips all later
            // sends and receives.
            bool bSessionValid = true ;
            DSGamerTagData [] RemoteUserGamertagRatings = null ;
            DSGamerTagData [] RemoteGenericGamertagRatings = null ;

            // receive from the host the new info
            if ( bSessionValid == true )
            {
                // The order receive, send, receive, send must mirror the host's order exactly, or
                // both sides end up waiting on a receive.
                bSessionValid = ReceiveData ( session, gamer, gamerTo, out RemoteUserGamertagRatings ) ;
            }

            // send our user datastore data
            if ( bSessionValid == true )
            {
                bSessionValid = SendData ( session, gamer, gamerTo, DATASTORETYPE.DataStoreUser, 0 ) ;
            }

            // receive from the host the new info
            if ( bSessionValid == true )
            {
                bSessionValid = ReceiveData ( session, gamer, gamerTo, out RemoteGenericGamertagRatings ) ;
            }

            // send our generic datastore data
            if ( bSessionValid == true )
            {
                bSessionValid = SendData ( session, gamer, gamerTo, DATASTORETYPE.DataStoreGeneric, 1 ) ;
                // Marked ended after the last send even if that send failed.
                m_NetworkState = NETWORKSTATE.SessionEnded ;
            }

            if ( bSessionValid == true )
            {
                bSessionValid = ClientReceiveDoneMessage ( session, gamer, gamerTo ) ;
            }

            if ( bSessionValid == true )
            {
                // Incoming ratings are applied only after the host confirms it is done, so a
                // half-finished exchange changes nothing.
                ProcessIncomingGamerTagData ( RemoteUserGamertagRatings , RemoteGenericGamertagRatings ) ;
                return bSessionValid ;
            }
            return bSessionValid ;
        }

        public void JoinNetworkSession()
        {
            bool bSessionValid = true ;
            NetworkSession session = null ;
            AvailableNetworkSession availableSession = null ;
            AvailableNetworkSessionCollection availableSessions = null ;

            // first find an eligible player to find the session.
            SignedInGamer[] gamer = new SignedInGamer[1];
            gamer [ 0 ] = HELPER.FindEligibleSignedInGamer();
            // No eligible gamer: sleep one second so a caller looping on this method does not
            // spin.
            if ( gamer [ 0 ] == null ) 
            { 
                System.Threading.Thread.Sleep ( GLOBALS.iSleepWaitingForEligibleGamer );
                return ;
            }

            // set the current gamertag
            this.SetCurrentGamertag ( gamer[0].Gamertag ) ;

            // start looking for sessions
            try
            {
                // get a list of available sessions, which we can then sort to see who we've played with recently.
                if ( true == DEFINES.SIMPLENETWORKSETTINGS )
                {
                    // The second argument is the maximum local gamers per session, 1 in the simple
                    // settings and 4 otherwise.
                    availableSessions = NetworkSession.Find ( GLOBALS.TestParams.m_NetworkSessionType , 1 , null ) ;
                }
                else
                {
                    availableSessions = NetworkSession.Find ( GLOBALS.TestParams.m_NetworkSessionType , 4 , null ) ;
                }

                if ( availableSessions.Count == 0 )
                {
                    // Returns without ResetForNewSession, unlike the failure paths below.
                    availableSessions.Dispose();
                    return;
                }
            }
            catch ( NetworkNotAvailableException )
            {
                availableSessions = null ;
            }
            catch ( NetworkException )
            {
                availableSessions = null;
            }

            // Null here means Find threw a network exception.
            if ( availableSessions != null )
            {
                availableSession = FindBestSessionToJoin(availableSessions);
                try
                {
                    session = NetworkSession.Join(availableSession);
                }
                catch ( NetworkSessionJoinException )
                {
                    session = null ;
                }
                availableSessions.Dispose();
                if ( null != session )
                {
                    // remember this guy
                    string szHostID = availableSession.HostGamertag ;

                    // create the events so we can track changes
                    session.GamerJoined += new EventHandler<GamerJoinedEventArgs>(GamerJoinedEventHandler);
                    session.GamerLeft += new EventHandler<GamerLeftEventArgs>(GamerLeftEventHandler);
                    session.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(SessionEndedEventHandler);

                    // host/client enter the networked game loop, giving and receiving data
                    bSessionValid = Client_ExchangeData( session, session.LocalGamers[0], session.RemoteGamers[0]);

                    // add it to the list of games we've recently participated in, if things went ok
                    if ( true==bSessionValid ) m_RecentConnections.Add ( szHostID.ToLower() ) ;

                    // clean up the session
                    session.Dispose();
                    session = null;
                }
            }

            this.ResetForNewSession() ;
            return;
        }
    }
}
