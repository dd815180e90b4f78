/*
 * Keeps an in-memory table of avatar owners and their ratings, guarded by one lock, and saves it
 * to or loads it from a binary file. Public methods take m_DataStoreLock and hand off to the
 * Internal methods, which expect the lock to be held already. Loading and copying feed records
 * back in through AddAvatarAndOwnerInternal and the virtual AddRating. Random picks come from one
 * of two places: a cached copy filtered by gender and category, rebuilt only when that filter pair
 * changes, or a wrapped run of the main table. Disk methods resolve the path through HELPER, which
 * also gives back a storage container that is disposed before returning.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.IO;
using Microsoft.Xna.Framework.Storage;

namespace GameStateManagement
{
    internal class DataStoreBase
    {
        /// <summary>
        /// Keyed by the owner gamer tag of each AvatarAndOwner, as AddAvatarAndOwnerInternal
        /// inserts it. Each value holds that owner's avatar and its ratings grouped by category.
        /// </summary>
        protected SortedList<string, DSGamerTagData> m_DSGamerTagDataList;
        /// <summary>
        /// Deep copy of the main table, trimmed to the last gender and category filter. It is
        /// separate data, so changes to the main table reach it only when UpdateCachedList runs
        /// again.
        /// </summary>
        private SortedList<string, DSGamerTagData> m_DSGamerTagDataListFilteredCached;
        /// <summary>
        /// Filter pair the cache was built for. Unset means it has not been built yet, so a query
        /// with Unset for both would match and read the empty cache.
        /// </summary>
        private GLOBALS.eGender m_GenderFilterCached;
        private GLOBALS.eRatingCategory m_CategoryFilterCached;

        /// <summary>
        /// Guards the table, the cache and the cached filters. Public methods take it; methods
        /// named Internal expect their caller to hold it.
        /// </summary>
        protected object m_DataStoreLock;
        protected object m_DiskFileLock;

        public DataStoreBase()
        {
            m_DataStoreLock = new object();

            lock (m_DataStoreLock)
            {
                m_DiskFileLock = new object();
                m_DSGamerTagDataList = new SortedList<string, DSGamerTagData>();
                m_DSGamerTagDataListFilteredCached = new SortedList<string, DSGamerTagData>();
                m_GenderFilterCached = GLOBALS.eGender.Unset;
                m_CategoryFilterCached = GLOBALS.eRatingCategory.Unset;
            }
        }

        /// <summary>
        /// Replaces both tables with fresh empty ones and resets the cached filters to Unset, so
        /// the next filtered query rebuilds. It takes no lock; EraseDataFromMemory and the load
        /// path call it.
        /// </summary>
        public void EraseDataFromMemoryInternal()
        {
            m_DSGamerTagDataList = null;
            m_DSGamerTagDataList = new SortedList<string, DSGamerTagData>();
            m_DSGamerTagDataListFilteredCached = new SortedList<string, DSGamerTagData>();
            m_GenderFilterCached = GLOBALS.eGender.Unset;
            m_CategoryFilterCached = GLOBALS.eRatingCategory.Unset;
        }

        public void EraseDataFromMemory()
        {
            lock (m_DataStoreLock)
            {
                EraseDataFromMemoryInternal();
            }
        }

        public int GetNumAvatars()
        {
            int iReturn = 0;

            lock (m_DataStoreLock)
            {
                if (m_DSGamerTagDataList != null)
                {
                    iReturn = m_DSGamerTagDataList.Count<KeyValuePair<string, DSGamerTagData>>();
                }
                else
                {
                    iReturn = 0;
                }
            }

            return iReturn;
        }

        /// <summary>
        /// Counts every SpecificRating across all owners and all of their categories, while holding
        /// the lock.
        /// </summary>
        public int GetNumRatings()
        {
            int iReturn = 0;

            lock (m_DataStoreLock)
            {
                if (m_DSGamerTagDataList != null)
                {
                    foreach (KeyValuePair<string, DSGamerTagData> KeyValuePair in m_DSGamerTagDataList)
                    {
                        AvatarAndOwner ownerAndAvatar = KeyValuePair.Value.GetCopyOfAvatarAndOwner();
                        SortedList<GLOBALS.eRatingCategory, CategoryData> categoryList = KeyValuePair.Value.m_CategoryListKeyValuePair;
                        foreach (KeyValuePair<GLOBALS.eRatingCategory, CategoryData> CDKeyValuePair in categoryList)
                        {
                            foreach (KeyValuePair<string, SpecificRating> SRKeyValuePair in CDKeyValuePair.Value.m_SpecificRatingList)
                            {
                                iReturn++;
                            }
                        }
                    }
                }
                else
                {
                    iReturn = 0;
                }
            }

            return iReturn;
        }

        /// <summary>
        /// File layout, all written through BinaryWriter: an int owner count; for each owner, the
        /// AvatarAndOwner record and an int category count; for each category, the key as uint and
        /// an int rating count; for each rating, the length-prefixed rater string, the int rating
        /// and the timestamp as a long. ActuallyLoadExistingDataFromBinaryReader reads exactly this
        /// order, so the two must change together.
        /// </summary>
        protected void ActuallyWriteDataToBinaryWriter(BinaryWriter w)
        {
            w.Write(m_DSGamerTagDataList.Count);
            foreach (KeyValuePair<string, DSGamerTagData> KeyValuePair in m_DSGamerTagDataList)
            {
                AvatarAndOwner ownerAndAvatar = KeyValuePair.Value.GetCopyOfAvatarAndOwner();
                ownerAndAvatar.WriteToFile(w);

                SortedList<GLOBALS.eRatingCategory, CategoryData> categoryList = KeyValuePair.Value.m_CategoryListKeyValuePair;
                w.Write(categoryList.Count);
                foreach (KeyValuePair<GLOBALS.eRatingCategory, CategoryData> CDKeyValuePair in categoryList)
                {
                    // Written as uint and read back with ReadUInt32 and a cast, so the category
                    // values must fit in a uint.
                    w.Write((uint)CDKeyValuePair.Key);
                    w.Write(CDKeyValuePair.Value.m_SpecificRatingList.Count);
                    foreach (KeyValuePair<string, SpecificRating> SRKeyValuePair in CDKeyValuePair.Value.m_SpecificRatingList)
                    {
                        SpecificRating srData = SRKeyValuePair.Value;
                        w.Write(srData.m_szGamerTagRater);
                        w.Write(srData.m_iRating);
                        // Stored as a UTC file time; DateTime.FromFileTimeUtc turns it back into a
                        // UTC DateTime on load.
                        w.Write(srData.m_DateTime.ToFileTimeUtc());
                    }
                }
            }
        }

        /// <summary>
        /// Returns true after a completed write and false when the file could not be opened or
        /// written. The writer and the storage container are closed whatever the outcome.
        /// </summary>
        protected bool WriteDataToDiskInternal(string p_szFilename)
        {
            FileStream fileStream = null;
            StorageContainer storageContainer = null;
            string szFilename = HELPER.GetFullPathFromFilename(p_szFilename, out storageContainer);

            bool bSuccess = true;
            try
            {
                // FileMode.Create truncates an existing file, so the old contents are gone before
                // writing starts. If the write then fails partway, the file holds only the bytes
                // written so far.
                fileStream = File.Open(szFilename, FileMode.Create);
            }
            catch (Exception exception)
            {
                bSuccess = false;
                exception = null;
            }

            if (bSuccess)
            {
                BinaryWriter binaryWriter = new BinaryWriter(fileStream);

                // Save to file
                try
                {
                    ActuallyWriteDataToBinaryWriter(binaryWriter);
                }
                catch (Exception exception)
                {
                    bSuccess = false;
                    exception = null;
                }

                // Closing the writer also closes the FileStream it wraps.
                binaryWriter.Close();
            }

            // Disposed on every path, including when File.Open failed.
            if (storageContainer != null)
            {
                storageContainer.Dispose();
            }

            return bSuccess;
        }

        /// <summary>
        /// Returns true when the delete succeeded and false when File.Delete threw, as the write
        /// does.
        /// </summary>
        protected bool DeleteDataFromDiskInternal(string p_szFilename)
        {
            StorageContainer storageContainer = null;
            string szFilename = HELPER.GetFullPathFromFilename(p_szFilename, out storageContainer);

            bool bSuccess = true;
            try
            {
                // File.Delete does not throw for a missing file in an existing directory, so that
                // case returns true.
                File.Delete(szFilename);
            }
            catch (Exception exception)
            {
                bSuccess = false;
                exception = null;
            }

            if (storageContainer != null)
            {
                storageContainer.Dispose();
            }

            return bSuccess;
        }
        
        /// <summary>
        /// Rebuilds the table from the layout that ActuallyWriteDataToBinaryWriter produces. Each
        /// owner is added before its ratings because AddRatingInternal needs the owner entry to
        /// exist. Reading past the end of the stream throws rather than returning false, and the
        /// caller catches that.
        /// </summary>
        protected bool ActuallyLoadExistingDataFromBinaryReader(BinaryReader r)
        {
            int iNumAvatars = 0;
            bool bSuccess = true;

            iNumAvatars = r.ReadInt32();
            for (int iAvatarNumber = 0; iAvatarNumber < iNumAvatars; ++iAvatarNumber)
            {
                AvatarAndOwner avatarAndOwner = new AvatarAndOwner();
                try
                {
                    avatarAndOwner.ReadFromFile(r);
                }
                catch (Exception exception)
                {
                    // Once one owner record fails to read, bSuccess stays false and no later owner
                    // or rating is added.
                    bSuccess = false;
                    exception = null;
                }

                if (bSuccess)
                {
                    // An owner that is already present, such as one repeated in the file, is
                    // merged through SubmitAvatarAndOwner rather than added twice.
                    AddAvatarAndOwnerInternal(avatarAndOwner);
                    int iNumCategories = r.ReadInt32();
                    for (int iCategoryNumber = 0; iCategoryNumber < iNumCategories; ++iCategoryNumber)
                    {
                        GLOBALS.eRatingCategory eRatingCategory = (GLOBALS.eRatingCategory)r.ReadUInt32();

                        int iNumSpecificRatings = r.ReadInt32();
                        for (int iSpecificRatingNumber = 0; iSpecificRatingNumber < iNumSpecificRatings; ++iSpecificRatingNumber)
                        {
                            string szGamerTagRater = r.ReadString();
                            int iRating = r.ReadInt32();
                            long lFileTime = r.ReadInt64();
                            DateTime dtTimeSubmitted = DateTime.FromFileTimeUtc(lFileTime);

                            // Goes through the virtual AddRating, which takes m_DataStoreLock. C#
                            // locks are reentrant, so this also works when the caller already
                            // holds the lock, and a derived override sees each loaded rating.
                            AddRating(avatarAndOwner, eRatingCategory, szGamerTagRater, iRating, dtTimeSubmitted);
                        }
                    }
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Clears memory first, so a missing or unreadable file leaves the store empty. A missing
        /// file still returns true; a file that can't be read through returns false.
        /// </summary>
        protected bool TryToLoadExistingDataFromDiskInternal(string p_szFilename)
        {
            StorageContainer storageContainer = null;
            string szFilename = HELPER.GetFullPathFromFilename(p_szFilename, out storageContainer);
            FileStream fileStream = null;

            bool bSuccess = true;

            // Erased first, so a missing file leaves the store empty. A read that fails partway
            // keeps the owners and ratings added before the failure.
            EraseDataFromMemoryInternal();

            // A missing file skips straight to disposal with bSuccess still true.
            if (File.Exists(szFilename))
            {
                try
                {
                    fileStream = File.Open(szFilename, FileMode.Open);
                }
                catch
                {
                    bSuccess = false;
                }

                if (bSuccess)
                {
                    BinaryReader binaryReader = new BinaryReader(fileStream);
                    try
                    {
                        bSuccess = ActuallyLoadExistingDataFromBinaryReader(binaryReader);
                    }
                    catch
                    {
                        bSuccess = false;
                    }
                    binaryReader.Close();
                }
            }

            if (storageContainer != null)
            {
                storageContainer.Dispose();
            }

            return bSuccess;

        }
      
        /// <summary>
        /// Creates an entry for a new owner, or hands the record to the owner's existing entry. The
        /// new entry is stored whatever SubmitAvatarAndOwner returns, so a false result can still
        /// leave an entry behind.
        /// </summary>
        protected bool AddAvatarAndOwnerInternal(AvatarAndOwner avatarAndOwner)
        {
            DSGamerTagData potentialExistingGamerTaggedData = null;
            bool bSuccess = false;
            if (!m_DSGamerTagDataList.TryGetValue(avatarAndOwner.m_szGamerTagOwner, out potentialExistingGamerTaggedData))
            {
                DSGamerTagData newGamerTagData = new DSGamerTagData();
                bSuccess = newGamerTagData.SubmitAvatarAndOwner(avatarAndOwner);
                m_DSGamerTagDataList.Add(avatarAndOwner.m_szGamerTagOwner, newGamerTagData);
            }
            else
            {
                bSuccess = potentialExistingGamerTaggedData.SubmitAvatarAndOwner(avatarAndOwner);
            }

            return bSuccess;
        }

        public bool AddAvatarAndOwner(AvatarAndOwner avatarAndOwner)
        {
            bool bSuccess = false;
            lock (m_DataStoreLock)
            {
                bSuccess = AddAvatarAndOwnerInternal(avatarAndOwner);
            }
            return bSuccess;
        }

        /// <summary>
        /// The owner must already be in the table and must not be the rater; the asserts check both
        /// only in debug builds.
        /// </summary>
        protected void AddRatingInternal(AvatarAndOwner avatarAndOwner, GLOBALS.eRatingCategory eCategory, string szGamerTagRater, int iRating, DateTime dtRatingTimestamp)
        {
            Debug.Assert(!HELPER.StringsAreIdenticalI(avatarAndOwner.m_szGamerTagOwner, szGamerTagRater), "Cant rate yourself");
            DSGamerTagData existingAvatarData = null;

            m_DSGamerTagDataList.TryGetValue(avatarAndOwner.m_szGamerTagOwner, out existingAvatarData);
            Debug.Assert(existingAvatarData != null, "Avatar must exist");

            existingAvatarData.AddRating(avatarAndOwner, eCategory, szGamerTagRater, iRating, dtRatingTimestamp);
        }

        /// <summary>
        /// Virtual, so a derived store can hook every rating, including those replayed by loading
        /// and by AddDSGamerTagDataInternal.
        /// </summary>
        public virtual void AddRating(AvatarAndOwner avatarAndOwner, GLOBALS.eRatingCategory eCategory, string szGamerTagRater, int iRating, DateTime dtRatingTimestamp)
        {
            lock (m_DataStoreLock)
            {
                AddRatingInternal(avatarAndOwner, eCategory, szGamerTagRater, iRating, dtRatingTimestamp);
            }
        }

        /// <summary>
        /// Copies another record into this store: the avatar first, then each rating replayed
        /// through AddRating. If the avatar submit returns false, no ratings are copied.
        /// </summary>
        protected bool AddDSGamerTagDataInternal(DSGamerTagData p_DSGamerTagData)
        {
            bool bSuccess = false;

            AvatarAndOwner avatarAndOwner = p_DSGamerTagData.GetCopyOfAvatarAndOwner();

            bSuccess = AddAvatarAndOwnerInternal(avatarAndOwner);
            if (bSuccess)
            {
                SortedList<GLOBALS.eRatingCategory, CategoryData> categoryList = p_DSGamerTagData.m_CategoryListKeyValuePair;
                foreach (KeyValuePair<GLOBALS.eRatingCategory, CategoryData> KeyValuePair in categoryList)
                {
                    foreach (KeyValuePair<string, SpecificRating> SpecificRatingKeyValuePair in KeyValuePair.Value.m_SpecificRatingList)
                    {
                        AddRating(avatarAndOwner, KeyValuePair.Key, SpecificRatingKeyValuePair.Value.m_szGamerTagRater, SpecificRatingKeyValuePair.Value.m_iRating, SpecificRatingKeyValuePair.Value.m_DateTime);
                    }
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Rebuilds the cache from a deep copy, so trimming it leaves the main table alone. Owners
        /// of the wrong gender are removed unless GenderFilter is All. Owners that remain keep only
        /// categories whose m_Category equals CategoryFilter, and an owner with none left stays in
        /// with an empty list. The index advances only when nothing is removed: for [A male, B
        /// female, C male] and Male, A is kept (index 1), B is removed so C moves to index 1, C is
        /// kept, and the loop ends at 2.
        /// </summary>
        private void UpdateCachedList(GLOBALS.eGender GenderFilter, GLOBALS.eRatingCategory CategoryFilter)
        {
            m_DSGamerTagDataListFilteredCached = HELPER.CreateDeepCopy(ref m_DSGamerTagDataList);
            for (int iGamerTaggedDataIndex = 0; iGamerTaggedDataIndex < m_DSGamerTagDataListFilteredCached.Count<KeyValuePair<string, DSGamerTagData>>(); )
            {
                KeyValuePair<string, DSGamerTagData> gamerTaggedKeyValuePair = m_DSGamerTagDataListFilteredCached.ElementAt(iGamerTaggedDataIndex);

                if (GenderFilter != GLOBALS.eGender.All && gamerTaggedKeyValuePair.Value.GetCopyOfAvatarAndOwner().GetGender() != GenderFilter)
                {
                    m_DSGamerTagDataListFilteredCached.RemoveAt(iGamerTaggedDataIndex);
                }
                else
                {
                    SortedList<GLOBALS.eRatingCategory, CategoryData> categoryList = gamerTaggedKeyValuePair.Value.m_CategoryListKeyValuePair;

                    for (int iCategoryIndex = 0; iCategoryIndex < categoryList.Count<KeyValuePair<GLOBALS.eRatingCategory, CategoryData>>(); )
                    {
                        if (categoryList.ElementAt(iCategoryIndex).Value.m_Category != CategoryFilter)
                        {
                            categoryList.RemoveAt(iCategoryIndex);
                        }
                        else
                        {
                            ++iCategoryIndex;
                        }
                    }
                    ++iGamerTaggedDataIndex;
                }
            }
        }

        public AvatarAndOwner GetRandomAvatarAndOwnerFiltered(GLOBALS.eGender GenderFilter, GLOBALS.eRatingCategory CategoryFilter)
        {
            AvatarAndOwner aoReturn = null;

            lock (m_DataStoreLock)
            {
                // Rebuilds only when the filter pair differs from the cached one. Owners or
                // ratings added since the last build are not seen until the filters change or
                // memory is erased.
                if (GenderFilter != m_GenderFilterCached || CategoryFilter != m_CategoryFilterCached)
                {
                    // Update our cached list
                    UpdateCachedList(GenderFilter, CategoryFilter);
                    m_GenderFilterCached = GenderFilter;
                    m_CategoryFilterCached = CategoryFilter;
                }

                // An empty cache returns null, including the Unset and Unset case, which never
                // builds it.
                if (m_DSGamerTagDataListFilteredCached.Count == 0)
                {
                    aoReturn = null;
                }
                else
                {
                    int Count = m_DSGamerTagDataListFilteredCached.Count;
                    // Next(Count) yields 0 to Count - 1, so each filtered owner is equally likely.
                    int randIndex = HELPER.m_Random.Next(Count);
                    KeyValuePair<string, DSGamerTagData> KeyValuePair = m_DSGamerTagDataListFilteredCached.ElementAt(randIndex);
                    aoReturn = KeyValuePair.Value.GetCopyOfAvatarAndOwner();
                }
            }

            return aoReturn;
        }

        /// <summary>
        /// Returns deep copies of up to iMaxRecordsToGet owners, taken as a consecutive run from a
        /// random start that wraps at the end. With 5 owners, a maximum of 3 and a start of 3, it
        /// copies indexes 3, 4 and 0. The run never repeats an owner because it is capped at the
        /// table size. An empty table returns null rather than an empty array, and a negative
        /// maximum would give the array a size below zero, which throws.
        /// </summary>
        public DSGamerTagData[] GetCopiedArrayOfRandomDSGamertags(int index, int iMaxRecordsToGet)
        {
            lock (m_DataStoreLock)
            {
                // Read under the lock, so the count can't change before the copies are made.
                int iNumRecordsToActuallyGet = (iMaxRecordsToGet < m_DSGamerTagDataList.Count) ? iMaxRecordsToGet : m_DSGamerTagDataList.Count;
                DSGamerTagData[] returnArray = new DSGamerTagData[iNumRecordsToActuallyGet];

                if (m_DSGamerTagDataList.Count == 0)
                {
                    returnArray = null;
                }
                else
                {
                    int randStart = HELPER.m_Random.Next(m_DSGamerTagDataList.Count);

                    for (int i = 0; i < iNumRecordsToActuallyGet; ++i)
                    {
                        // The modulo wraps past the last owner back to the first.
                        int randIndex = (randStart + i) % m_DSGamerTagDataList.Count<KeyValuePair<string, DSGamerTagData>>();
                        KeyValuePair<string, DSGamerTagData> KeyValuePair = m_DSGamerTagDataList.ElementAt(randIndex);
                        returnArray[i] = HELPER.CreateDeepCopy(KeyValuePair.Value);
                    }
                }

                return returnArray;
            }
        }

        /// <summary>
        /// An unknown gamer tag gives false with the rating and count set to zero. A known one
        /// fills both from the owner's data for that category and returns true.
        /// </summary>
        public bool GetRatingWithinCategory(string szGamerTag, GLOBALS.eRatingCategory Category, ref float p_fRating, ref uint p_uiCount)
        {
            bool bSuccess = false;
            DSGamerTagData gamerTagData = null;

            lock (m_DataStoreLock)
            {
                if (!m_DSGamerTagDataList.TryGetValue(szGamerTag, out gamerTagData))
                {
                    p_uiCount = 0;
                    p_fRating = 0.0f;
                    bSuccess = false;
                }
                else
                {
                    gamerTagData.GetRatingWithinCategory(Category, out p_fRating, out p_uiCount);
                    bSuccess = true;
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Removes the oldest avatars by submission time. Example: with 10 entries and 30 percent,
        /// the index is 3, and the loop stops before it, so three entries are removed.
        /// </summary>
        public void EraseOldestAvatars(int iPercentageToErase)
        {
            // Keyed by time and then owner, so avatars submitted at the same time each keep a place.
            SortedList<(DateTime, string), DSGamerTagData> SortedOldestList = new SortedList<(DateTime, string), DSGamerTagData>();

            lock (m_DataStoreLock)
            {
                int iOldestDataIndex = 0; 
                if (m_DSGamerTagDataList == null)
                {
                    return;
                }
                if (m_DSGamerTagDataList.Count == 0)
                {
                    return;
                }

                foreach (KeyValuePair<string, DSGamerTagData> KeyValuePair in m_DSGamerTagDataList)
                {
                    // Sorted by submission time, so ElementAt(0) is the oldest owner.
                    SortedOldestList.Add((KeyValuePair.Value.m_AvatarAndOwner.m_dtAvatarSubmittedTimestamp, KeyValuePair.Key), KeyValuePair.Value);
                }

                // Integer division rounds down: 7 owners at 30 percent gives 210 / 100 = 2. A
                // percentage above 100 would push the index past the end of the sorted list, where
                // ElementAt throws.
                iOldestDataIndex = m_DSGamerTagDataList.Count<KeyValuePair<string, DSGamerTagData>>() * iPercentageToErase / 100;
                for (int iDeleteIndex = 0; iDeleteIndex < iOldestDataIndex; iDeleteIndex++)
                {
                    // Removal goes by owner key in the main table, so the sorted snapshot stays
                    // intact while the loop walks it.
                    m_DSGamerTagDataList.Remove(SortedOldestList.ElementAt(iDeleteIndex).Value.m_AvatarAndOwner.m_szGamerTagOwner);
                }
            }
        }

        /// <summary>
        /// Removes an entry under m_DataStoreLock; it does not touch the filtered cache.
        /// </summary>
        public void EraseAvatarByName(string szGamerTag)
        {
            lock (m_DataStoreLock)
            {
                m_DSGamerTagDataList.Remove(szGamerTag);
            }
        }
    }
}
