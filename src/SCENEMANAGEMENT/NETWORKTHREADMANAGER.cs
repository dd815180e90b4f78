using System.Threading;

namespace SCENEMANAGEMENT
{
    /// <summary>
    /// Each instance starts its own networking thread, which runs for as long as the networking
    /// loop does.
    /// </summary>
    class NETWORKTHREADMANAGER
    {
        private static int m_iNumInstances = 0;
        Thread m_NetworkingThread;

        public NETWORKTHREADMANAGER()
        {
            m_iNumInstances++;

            m_NetworkingThread = new Thread(ThreadProc);
            m_NetworkingThread.Name = "Networking thread";
            m_NetworkingThread.Start();
        }
        public static void ThreadProc()
        {
            // Pins the networking work to the hardware thread given by GLOBALS, away from the game
            // thread.
            Thread.CurrentThread.SetProcessorAffinity(new int[] { GLOBALS.iNetworkThreadProcessorAffinity });
            
            NETWORKMANAGER NetworkManager = new NETWORKMANAGER();
            NetworkManager.DoWork();
        }
    }
}
