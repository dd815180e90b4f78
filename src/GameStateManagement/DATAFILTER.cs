using Microsoft.Xna.Framework.Net;

namespace GameStateManagement
{
    // ---------------------------------------------------------------

    /// <summary>
    /// Class designed to provide data filtering for incoming network data.
    /// Essentially, if someone needs to have their data filtered against their
    /// incoming avatar id, then do it here.
    /// </summary>
    class DATAFILTER
    {


        /// <summary>
        /// This function accepts incoming DSGamertag data and disposes it or
        /// accepts it into the datastore.
        /// 
        /// </summary>
        public static void ProcessIncomingGamertagData(DSGamerTagData p_DSGamerTagData)
        {
            // Every incoming record goes into the generic store; the result is not used to decide
            // anything below.
            GLOBALS.DataStoreGeneric.AddAvatarAndOwner(p_DSGamerTagData.m_AvatarAndOwner);
            // check we currently are using same avatar
            if (GLOBALS.DataStoreUser != null && GLOBALS.DataStoreUser.IsAvatarAndOwnerSameAsExisting(p_DSGamerTagData.m_AvatarAndOwner))
                GLOBALS.DataStoreUser.AddDSGamerTagData(p_DSGamerTagData);
        }

        /// <summary>
        /// get an array of random DSGamertag.  This call is made either by the client or the host.
        /// this function looks at the data store type, and fetches the array accordingly.
        /// If the user datastore is requested and there is none, null is returned.
        /// 
        /// </summary>
        public static DSGamerTagData[] GetCopiedArrayOfRandomDSGamertags(DATASTORETYPE DataStoreType, int index)
        {
            DSGamerTagData[] ret = null;

            if (DataStoreType == DATASTORETYPE.DataStoreUser)
            {
                if (GLOBALS.DataStoreUser != null)
                {
                    // Both stores are asked for at most 10 records starting at index.
                    ret = GLOBALS.DataStoreUser.GetCopiedArrayOfRandomDSGamertags(index, 10);
                }
                else
                    return null;
            }
            else
            {
                // The generic store is assumed always present; only the user store is
                // null-checked.
                ret = GLOBALS.DataStoreGeneric.GetCopiedArrayOfRandomDSGamertags(index, GLOBALS.iNumRandomDSGamerTagsToSendFromGenericStore);
            }

            return ret;
        }
    }
}
