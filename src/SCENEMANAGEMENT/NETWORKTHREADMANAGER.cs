/*
 * Starts the networking work on its own background thread. ThreadProc pins that thread to the
 * processor named by GLOBALS.iNetworkThreadProcessorAffinity, then builds a NETWORKMANAGER and
 * runs its DoWork loop there.
 */
using System.Threading;

namespace SCENEMANAGEMENT
{
    class NETWORKTHREADMANAGER
    {
        private static int m_iNumInstances = 0;
        Thread m_NetworkingThread;

        public NETWORKTHREADMANAGER()
        {
            m_iNumInstances++;

            m_NetworkingThread = new Thread(ThreadProc);
            m_NetworkingThread.Name = "Networking thread";
            // The game ends when its window closes; a save under way is finished on the way out.
            m_NetworkingThread.IsBackground = true;
            // A handler is registered once per construction; it writes the stores through
            // NETWORKBASE when the process exits.
            System.AppDomain.CurrentDomain.ProcessExit += delegate { NETWORKBASE.WriteStoresToDisk(); };
            m_NetworkingThread.Start();
        }
        public static void ThreadProc()
        {
            Thread.CurrentThread.SetProcessorAffinity(new int[] { GLOBALS.iNetworkThreadProcessorAffinity });
            
            NETWORKMANAGER NetworkManager = new NETWORKMANAGER();
            NetworkManager.DoWork();
        }
    }
}
