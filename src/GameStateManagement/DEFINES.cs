/*
 * Two global flags, both set false by the static constructor before the class is first used.
 */
namespace GameStateManagement
{
    class DEFINES
    {
        public static bool SIMPLENETWORKSETTINGS;
        public static bool LOGDETAILEDNETWORKINFO;
        
        static DEFINES()
        {
            LOGDETAILEDNETWORKINFO = false;
            SIMPLENETWORKSETTINGS = false;
        }
    }
}
