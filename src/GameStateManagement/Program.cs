#region Using Statements
#endregion

#if WINDOWS || XBOX
namespace GameStateManagement
{
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (GameStateManagementGame game = new GameStateManagementGame(args))
            {
                System.Threading.Thread.CurrentThread.SetProcessorAffinity(GLOBALS.iMainThreadProcessorAffinity);                
                GLOBALS.Game = game;
                game.Run();
                
            }            
            GLOBALS.bGameEnded = true;
        }
    }




}
#endif
