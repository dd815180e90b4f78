/*
 * Keeps one player's currently submitted avatar plus the rating data held by the base store, and
 * saves it to a file named after the gamertag with a ".usr" suffix. The file holds a flag, then
 * the avatar and owner record only when the flag is true, and then the base class's rating data,
 * so the read and write paths must keep that order. The public load and write methods take the
 * disk-file lock before the data lock. Submitting a new avatar clears the rating data held in
 * memory, so ratings on hand always belong to the avatar now stored.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace GameStateManagement
{
    /*
     * Store the user's current avatar and a list of ratings for this avatar.
     * 
     * This is based on the DataStoreBase class.
     * Each UserDataStore class will have it's own lock, and allows her to write
     * to her own DataStore.
     */

    class DataStoreUser : DataStoreBase
    {
        /// <summary>
        /// Null when no avatar has been submitted or when the file's flag was false.
        /// </summary>
        private AvatarAndOwner m_CurrentAvatarAndOwner;

        private string m_szGamertag;

        /// <summary>
        /// This constructor is called by the DataStoreManager
        /// </summary>
        public DataStoreUser()
        {
            ;
        }
      
        public string GetGamerTag()
        {
            string szGamertag;
            lock (m_DataStoreLock)
            {
                szGamertag = this.m_szGamertag;
            }
            return szGamertag;
        }

        #region inherited from DataStoreBase

        void ReadUserDatastoreHeader(BinaryReader r)
        {
            // Must mirror WriteUserDatastoreHeader: a single boolean, then the avatar record only
            // when it is true.
            bool bIsthereACurrentSubmittedAvatarAndOwner = r.ReadBoolean();

            if (bIsthereACurrentSubmittedAvatarAndOwner == true)
            {
                m_CurrentAvatarAndOwner = new AvatarAndOwner();
                m_CurrentAvatarAndOwner.ReadFromFile(r);
            }
            else
            {
                m_CurrentAvatarAndOwner = null;
            }
        }
        void WriteUserDatastoreHeader(BinaryWriter w)
        {
            // This flag also decides whether the avatar record is written, so the reader knows
            // whether one follows.
            bool bIsthereACurrentSubmittedAvatarAndOwner = IsThereACurrentSubmittedAvatarAndOwner();

            w.Write(bIsthereACurrentSubmittedAvatarAndOwner);
            if (bIsthereACurrentSubmittedAvatarAndOwner == true)
            {
                this.m_CurrentAvatarAndOwner.WriteToFile(w);
            }
        }

        bool WriteDataToDiskInternalUser(string p_szGamertag)
        {
            StorageContainer container = null;
            FileStream fileStream = null;
            bool bRet = true;
            // For example, the gamertag "Player1" gives the file "Player1.usr". The storage
            // container comes back through the out parameter and is disposed at the end, on
            // success and on failure.
            string szFullPathToFile = HELPER.GetFullPathFromFilename(p_szGamertag + ".usr", out container);

            try
            {
                // FileMode.Create replaces any existing file, so the previous contents are lost
                // once the open succeeds.
                fileStream = File.Open(szFullPathToFile, FileMode.Create);
            }
            catch (Exception e)
            {
                // A failed open skips all writing, but the container below is still disposed.
                bRet = false;
            }

            if (bRet == true)
            {
                BinaryWriter w = new BinaryWriter(fileStream);

                try
                {
                    // write the user ID first.
                    WriteUserDatastoreHeader(w);

                    // Then ratings and user ratings
                    ActuallyWriteDataToBinaryWriter(w);
                }
                catch (Exception e)
                {
                    bRet = false;
                }

                // Closing the BinaryWriter also closes the FileStream under it, and this runs even
                // after a failed write.
                w.Close();
            }

            if (container != null)
            {
                container.Dispose();
                container = null;
            }
            return bRet;
        }

        bool TryToLoadExistingDataFromDiskInternalUser(string p_szGamertag)
        {
            StorageContainer container = null;
            FileStream fileStream = null;

            string szFullPathToFile = HELPER.GetFullPathFromFilename(p_szGamertag + ".usr", out container);
            bool bRet = true;
            // Memory is reset to the gamertag alone before the file is checked, so a missing file
            // still leaves a clean, empty store. This takes m_DataStoreLock again, which is
            // allowed because C# locks are re-entrant on the same thread.
            InitializeToNothingButGamertag(p_szGamertag);

            if (File.Exists(szFullPathToFile) == false)
            {
                // WE just initialize to nothing but the gamertag ID.
                if (container != null)
                {
                    container.Dispose();
                }
                // A missing file is not an error: the store stays empty and the method reports
                // success.
                return true;
            }

            try
            {
                fileStream = File.Open(szFullPathToFile, FileMode.Open);
            }
            catch (Exception e)
            {
                bRet = false;
            }

            // exists.
            if (bRet == true)
            {
                BinaryReader r = new BinaryReader(fileStream);

                try
                {
                    // read UserHeader
                    ReadUserDatastoreHeader(r);

                    // read out our ratings
                    bRet = ActuallyLoadExistingDataFromBinaryReader(r);
                }
                catch (Exception e)
                {
                    bRet = false;
                }

                r.Close();
            }
            if (container != null)
            {
                container.Dispose();
                container = null;
            }
            return bRet;
        }

        #endregion

        /// <summary>
        /// This is responsible for loading whatever data this machine has stored on disk
        /// into memory.  If the disk store does not exist yet, no data is loaded.
        /// </summary>
        public void LoadExistingDataFromDisk()
        {
            // Same lock order as WriteDataToDisk: disk lock first, then data lock.
            lock (m_DiskFileLock)
            {
                lock (m_DataStoreLock)
                {
                    TryToLoadExistingDataFromDiskInternalUser(m_szGamertag);
                }
            }
        }
        /// <summary>
        /// Turns the user data store into a binary, and stores it on disk.
        /// </summary>
        public void WriteDataToDisk()
        {
            lock (m_DiskFileLock)
            {
                lock (m_DataStoreLock)
                {
                    WriteDataToDiskInternalUser(m_szGamertag);
                }
            }
        }


        public void DeleteDataFromDisk()
        {
            lock (m_DiskFileLock)
            {
                // Only the disk lock is taken, so the data held in memory is left unchanged.
                DeleteDataFromDiskInternal(m_szGamertag + ".usr");
            }
        }

        public void InitializeToNothingButGamertag(string p_szGamertag)
        {
            lock (m_DataStoreLock)
            {
                EraseDataFromMemory();
                this.m_CurrentAvatarAndOwner = null;
                this.m_szGamertag = p_szGamertag;
            }
        }
        public void SubmitNewAvatarForExternalRating(AvatarAndOwner avatarAndOwner)
        {
            lock (m_DataStoreLock)
            {
                // The timestamp is set on the caller's object before it is copied, so the caller's
                // object and the stored copy carry the same submission time.
                avatarAndOwner.m_dtAvatarSubmittedTimestamp = System.DateTime.UtcNow;

                this.m_CurrentAvatarAndOwner = avatarAndOwner.ReturnCopy();
                // Ratings collected for the earlier avatar are cleared along with it.
                EraseDataFromMemory();
            }

        }

        /// <summary>
        /// Is there a current avatar that we are trying to get ratings on?
        /// </summary>
        public bool IsThereACurrentSubmittedAvatarAndOwner()
        {
            if (this.m_CurrentAvatarAndOwner != null)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// The avatar and owner can be null if there is no current avatar!
        /// </summary>
        /// <returns></returns>
        public AvatarAndOwner GetMyAvatarAndOwner()
        {
            AvatarAndOwner retAAO;
            lock (m_DataStoreLock)
            {
                IsThereACurrentSubmittedAvatarAndOwner();
                retAAO = this.m_CurrentAvatarAndOwner;
            }
            return retAAO;
        }

        public bool IsAvatarAndOwnerSameAsExisting(AvatarAndOwner avatarAndOwner)
        {
            bool bRet;
            lock (m_DataStoreLock)
            {
                // With no avatar stored, nothing can match.
                if (m_CurrentAvatarAndOwner == null)
                {
                    bRet = false;
                }
                else if (HELPAVATAR.AreAvatarsRawDataAndTimestampsEqual(ref avatarAndOwner, ref m_CurrentAvatarAndOwner) == true)
                {
                    bRet = true;
                }
                else
                {
                    bRet = false;
                }
            }
            return bRet;
        }
        public void ResetAllRatingData()
        {
            lock (m_DataStoreLock)
            {
                EraseDataFromMemory();
            }
        }

        public void AddRating(GLOBALS.eRatingCategory eCategory, string szGamerTagRater, int iRating, System.DateTime dtRatingTimestamp)
        {
            lock (m_DataStoreLock)
            {
                // Ratings are filed against the current avatar, which is null when none has been
                // submitted.
                AddRatingInternal(m_CurrentAvatarAndOwner, eCategory, szGamerTagRater, iRating, dtRatingTimestamp);
            }
        }
        public void AddDSGamerTagData(DSGamerTagData p_DSGamerTagData)
        {
            lock (m_DataStoreLock)
            {
                AddDSGamerTagDataInternal(p_DSGamerTagData);
            }
        }
    }
}
