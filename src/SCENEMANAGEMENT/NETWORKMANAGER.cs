using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using System.Threading;

namespace SCENEMANAGEMENT
{
    class NETWORKMANAGER
    {
        // desired network session
        const NetworkSessionType g_NetworkSessionType = NetworkSessionType.PlayerMatch;

        // objects to help us keep track of connection status
        CONNECTIONLOG m_RecentConnections;
        NETWORKHOST m_NetworkHost;
        NETWORKCLIENT m_NetworkClient;

        public NETWORKMANAGER()
        {
            m_RecentConnections = new CONNECTIONLOG(GLOBALS.iNumRecentNetworkConnectionsToTrack); // arbitrary size for now, needs to allow us enough think time between games
            m_NetworkHost = new NETWORKHOST(m_RecentConnections);
            m_NetworkClient = new NETWORKCLIENT(m_RecentConnections);
        }

        /// <summary>
        /// Alternates host and join attempts until the game ends. The loop does not exit while
        /// neither data store is ready.
        /// </summary>
        public void DoWork()
        {
            int iCounter = 0;
            while (true)
            {
                // wait until the data store is ready to go
                if (GLOBALS.DataStoreGeneric == null && GLOBALS.DataStoreUser == null)
                {
                    Thread.Sleep(GLOBALS.iSleepWaitingForDatastores);  // slow down the cpu usage while disk data load step
                }
                else
                {
                    // we are a client, we are a server (every second time through the loop)
                    if (iCounter % 2 == 0) // trying a new pattern so there is less connection thrashing
                    {
                        // The host receives how many host attempts have come before this one: 0,
                        // 1, 2 and so on.
                        m_NetworkHost.HostNetworkSession(iCounter/2);
                    }
                    else
                    {
                        m_NetworkClient.JoinNetworkSession();
                    }
                    iCounter++;

                    // The end flag is checked only after a host or join attempt returns. The
                    // thread is a background one, so the game's exit doesn't wait for the attempt:
                    // the process ends with it, and the stores are saved on the way out.
                    if (GLOBALS.bGameEnded)
                    {
                        break;
                    }
                }
            }
        }
    }
}
