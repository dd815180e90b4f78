using Microsoft.Xna.Framework.GamerServices;

namespace SCENEMANAGEMENT
{
	/// <summary>
	/// Cached trial-mode state. It changes only when DidTrialModeChange polls Guide and sees a
	/// difference.
	/// </summary>
	class TrialMode
	{
		static bool m_bGameHasBeenInitialized = false;
        /// <summary>
        /// Starts as trial, so the game behaves as a trial until the first poll.
        /// </summary>
        static bool m_bTrialState = true; // initial value

		/// <summary>
		/// Gets if trial mode is active
		/// </summary>
        public static bool IsTrialMode
        {
            get { return m_bTrialState; }
        }

		/// <summary>
		/// Gets or sets if the game has been initialized
		/// </summary>
		public static bool GameHasBeenInitialialilzed
		{
			get { return m_bGameHasBeenInitialized; }
			set { m_bGameHasBeenInitialized = value; }
		}

		/// <summary>
		/// Checks to see if they have bought the game
		/// </summary>
		public static bool DidTrialModeChange()
		{
			// Returns true only on the poll where the Guide value first differs from the cached
			// one. Later polls return false until it changes again.
			if (m_bTrialState != Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
			{
				m_bTrialState = Guide.IsTrialMode;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Checks to see if the trialmode has changed
		/// </summary>
		public static bool HandleTrialModeChanged()
		{
			if (DidTrialModeChange())
			{
				return true;
			}
			return false;
		}

        //This method should be called to simulate trial mode.
        //It is strongly encouraged that you use the SimulateTrialMode property
        //during development or testing of trial mode features.
        [System.Diagnostics.ConditionalAttribute("SIMULATETRIALMODE")] 
        public static void SimulateTrialMode()
        {
            // Calls to this method are removed from the build unless SIMULATETRIALMODE is defined.
            Guide.SimulateTrialMode = true;
        }
	}
}
