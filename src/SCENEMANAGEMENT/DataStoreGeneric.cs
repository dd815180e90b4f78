/*
 * Wraps the inherited DataStoreBase operations for the generic data store under two locks. Load
 * and write take m_DiskFileLock and then m_DataStoreLock, in that order each time, so two of these
 * calls never hold one lock each while waiting for the other. Delete takes only the disk lock, and
 * in-memory updates take only the data lock.
 */
using Microsoft.Xna.Framework.GamerServices;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;

namespace SCENEMANAGEMENT
{
    class DataStoreGeneric : DataStoreBase
    {
        protected void Initialize()
        {
            EraseDataFromMemory();
        }

        // methods for accessing the disk. use lock(m_DiskFileLock)
        public void LoadExistingDataFromDisk()
        {
            lock (m_DiskFileLock)
            {
                lock (m_DataStoreLock)
                {
                    TryToLoadExistingDataFromDiskInternal(GLOBALS.szDataStoreGeneric);
                }
            }
        }
        public bool WriteDataToDisk()
        {
            bool bSuccess = false;
            lock (m_DiskFileLock)
            {
                lock (m_DataStoreLock)
                {
                    bSuccess = WriteDataToDiskInternal(GLOBALS.szDataStoreGeneric);
                }
            }
            return bSuccess;
        }
        public void DeleteDataFromDisk()
        {
            lock (m_DiskFileLock)
            {
                // Delete takes no data lock, so in-memory updates can proceed while the file is
                // being removed.
                DeleteDataFromDiskInternal(GLOBALS.szDataStoreGeneric);
            }
        }

        // methods for accessing and updating data. use lock(m_DataStoreLock)
        public bool AddDSGamerTagData(DSGamerTagData p_DSGamerTagData)
        {
            bool bSuccess = false;
            lock (m_DataStoreLock)
            {
                bSuccess = AddDSGamerTagDataInternal(p_DSGamerTagData);
            }
            return bSuccess;
        }
    }
}
