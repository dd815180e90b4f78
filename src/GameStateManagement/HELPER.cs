/*
 * Static helpers shared across the game: random values, sprite drawing in logical screen units
 * converted through ScreenMath, signed-in gamer lookups, avatar rating submission, hashing, deep
 * copies of the rating data, storage paths, command-line settings, acknowledgement packets, easing
 * curves, input filtering and help-glyph and loading-screen drawing. The class holds one piece of
 * state, the shared m_Random. Everything else it reads or replaces lives in GLOBALS, most of all
 * GLOBALS.DataStoreUser. Submitting an avatar first calls InitializeUserDataStore, so the global
 * store matches the gamer's tag before its submitted avatar is compared, reset or replaced.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
#endregion


namespace GameStateManagement
{
    /// <summary>
    /// Every member is static. The class keeps no per-call state apart from m_Random, so helpers
    /// can be called from any screen without setup.
    /// </summary>
    class HELPER
    {
        /// <summary>
        /// Returns the same fixed string on every call; nothing about the running system is
        /// queried.
        /// </summary>
        public static string GetSystemName()
        {
            return "X360";              
        }

        /// <summary>
        /// One generator shared by every random helper here, including the animation pickers, so
        /// they all draw from one interleaved sequence.
        /// </summary>
        public static Random m_Random = new Random();

        /// <summary>
        /// Each component is drawn on its own from [0, fMax). With fMax 10 a result could be (3.2,
        /// 9.7). Both are never negative when fMax is positive.
        /// </summary>
        public static Vector2 GetRandomVector2Abs(float fMax)
        {
            Vector2 vRet;

            vRet.X = (float)m_Random.NextDouble() * fMax;
            vRet.Y = (float)m_Random.NextDouble() * fMax;

            return vRet;
        }

        public static float GetRandomFloatAbs(float fMax)
        {
            return (float)(m_Random.NextDouble() * fMax);
        }

        /// <summary>
        /// NextDouble in [0,1) is stretched to [0, 2·fMax) and shifted down by fMax, giving [-fMax,
        /// fMax). With fMax 5 and a draw of 0.3 that is 3 − 5 = −2.
        /// </summary>
        public static Vector2 GetRandomVector2Signed(float fMax)
        {
            Vector2 vRet;

            vRet.X = (float)(m_Random.NextDouble() * fMax * 2 - fMax);
            vRet.Y = (float)(m_Random.NextDouble() * fMax * 2 - fMax);

            return vRet;
        }

        public static float GetRandomFloatSigned(float fMax)
        {
            return (float)(m_Random.NextDouble() * fMax * 2 - fMax);
        }

        /// <summary>
        /// Random walk with wraparound. The value first moves by a signed step of at most fMax.
        /// Going above fRange sends it to −fRange/2, and going below −fRange sends it to +fRange/2.
        /// Example: f 9.5, fMax 1, fRange 10, step +0.8 gives 10.3, which jumps to −5. The second
        /// test then sees −5, which is not below −10, so −5 stands.
        /// </summary>
        public static void RandomUpdateFloatWithinRangeSigned(ref float f, float fMax, float fRange)
        {
            f += GetRandomFloatSigned(fMax);

            if (f > fRange)
            {
                f = -fRange / 2;
            }

            if (f < -fRange)
            {
                f = fRange / 2;
            }
        }

        /// <summary>
        /// Applies the float walk to X and Y on their own, each with its own range limit but the
        /// same step size.
        /// </summary>
        public static void RandomUpdateVector2WithinRangeSigned(ref Vector2 v, float fMax, Vector2 vRange)
        {
            RandomUpdateFloatWithinRangeSigned(ref v.X, fMax, vRange.X);
            RandomUpdateFloatWithinRangeSigned(ref v.Y, fMax, vRange.Y);
        }

        /// <summary>
        /// String.Compare with ignoreCase true is culture-aware, so "ABC" and "abc" count as equal.
        /// Two nulls also compare equal, which InitializeUserDataStore relies on when no gamertag
        /// was found.
        /// </summary>
        public static bool StringsAreIdenticalI(string sz1, string sz2)
        {
            int iResult = String.Compare(sz1, sz2, true);

            if (iResult == 0)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Draws the texture centred on a logical point with a uniform scale, so the aspect ratio
        /// is kept. fSize is the wanted width in logical units.
        /// </summary>
        public static void DrawSprite(SpriteBatch spriteBatch, Texture2D tex, float fSize, Vector2 vCenter, float fAngle, SpriteEffects Effects, Color Color)
        {
            // The origin is the texture's centre, so vCenter marks the sprite's middle and fAngle
            // rotates it about that point.
            Vector2 vCenterOfSprite = new Vector2(tex.Width, tex.Height) / 2;
            Vector2 vCenterOnScreen = ScreenMath.LogicalToScreenPoint(vCenter);
            // Logical width turned into a pixel scale. With a real screen 1280 wide, a logical
            // screen 640 wide, fSize 64 and a 128-pixel texture: 1280·64/640/128 = 1.0, so the
            // texture is drawn at native size.
            float fScale = ScreenMath.m_vRealScreenDimensions.X * fSize / ScreenMath.m_vLogicalScreenDims.X / tex.Width;

            spriteBatch.Draw(tex, vCenterOnScreen, null, Color, fAngle, vCenterOfSprite, fScale, Effects, 0);
        }

        /// <summary>
        /// Upper-left-anchored variant. The origin is Vector2.Zero, so rotation pivots on the
        /// top-left corner rather than the centre.
        /// </summary>
        public static void DrawSprite(SpriteBatch spriteBatch, Texture2D tex, Vector2 vUpperLeft, Vector2 vSize, float fAngle, SpriteEffects Effects, Color Color)
        {
            Vector2 vUpperLeftOfSprite = ScreenMath.LogicalToScreenPoint(vUpperLeft);

            Vector2 vRealSize;
            // Each axis goes through LogicalToScreenSize on its own. The result is passed to Draw
            // as the scale argument, so the drawn pixel size is the texture size multiplied by
            // these values.
            vRealSize.X = ScreenMath.LogicalToScreenSize(vSize.X);
            vRealSize.Y = ScreenMath.LogicalToScreenSize(vSize.Y);

            spriteBatch.Draw(
                tex,
                vUpperLeftOfSprite,
                null,
                Color,
                fAngle,
                Vector2.Zero,
                vRealSize,
                Effects,
                0
            );
        }

        /// <summary>
        /// Scans the signed-in gamers for one whose PlayerIndex equals the integer index. Returns
        /// null when that controller slot has nobody signed in.
        /// </summary>
        public static string GetGamerTag(int index)
        {
            foreach(SignedInGamer sig in Gamer.SignedInGamers)
            {
                if((int)sig.PlayerIndex == index)
                {
                    return sig.Gamertag;
                }
            }

            return null;
        }

        public static bool IsSignedInGamer(PlayerIndex index)
        {
            return IsSignedInGamer((int)index);
        }

        /// <summary>
        /// Same scan as GetGamerTag, but only reports whether a match exists.
        /// </summary>
        public static bool IsSignedInGamer(int index)
        {
            foreach (SignedInGamer sig in Gamer.SignedInGamers)
            {
                if ((int)sig.PlayerIndex == index)
                {
                    return true;
                }
            }

            return false;
        }

        public static SignedInGamer GetSignedInGamer(PlayerIndex pi)
        {
            foreach (SignedInGamer sig in Gamer.SignedInGamers)
            {
                if (sig.PlayerIndex == pi)
                {
                    return sig;
                }
            }

            return null;
        }

        /// <summary>
        /// Submission is allowed only when the gamer is signed in to Xbox Live. On success the
        /// reason is left as an empty string, never null.
        /// </summary>
        public static bool GamerHasSubmitPermissions(SignedInGamer sig, out string szReasonForDenial)
        {
            szReasonForDenial = "";
            if (!sig.IsSignedInToLive)
            {
                szReasonForDenial = "User must be signed into Xbox Live to submit their avatar for rating";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the Marketplace only for a gamer on that controller who is signed in to Live.
        /// Returns false when there is no such gamer or they are offline, so callers can tell
        /// whether any UI appeared.
        /// </summary>
        public static bool ShowMarketplaceUIForSignedInGamerOrNot(PlayerIndex pi)
        {
            bool bShowed = false;

            foreach (SignedInGamer sig in Gamer.SignedInGamers)
            {
                if (sig.PlayerIndex == pi)
                {
                    if (!sig.IsSignedInToLive)
                    {
                        break;
                    }

                    Guide.ShowMarketplace(pi);

                    bShowed = true;
                    break;
                }
            }

            return bShowed;
        }
        
        /// <summary>
        /// Each char is cast to byte, keeping only its low 8 bits, so characters that differ only
        /// in their high byte hash the same. The string must not be null.
        /// </summary>
        public static uint GenerateHashForString(string s)
        {
            byte[] bNew = new byte[s.Length];

            for (int i = 0; i < s.Length; i++)
            {
                bNew[i] = (byte)(s[i]);
            }

            return GenerateHashForBytes(bNew);
        }

        /// <summary>
        /// Each step rotates the 32-bit hash left by 5 and then XORs in the next byte. The top 5
        /// bits are saved, the shift drops them, and the &gt;&gt;27 puts them back at the bottom.
        /// For "ab": 0x61, then 0x61 rotated to 0xC20, XOR 0x62 gives 0xC42. An empty array hashes
        /// to 0.
        /// </summary>
        public static uint GenerateHashForBytes(byte[] bArray)
        {
            uint uiHash = 0;

            for(int i = 0; i < bArray.Length; i++)
            {
                uint uiTop = uiHash & 0xF8000000;
                uiHash <<= 5;
                uiHash ^= uiTop >> 27;
                uiHash ^= bArray[i];
            }

            return uiHash;
        }

        /// <summary>
        /// Appends the timestamp's 8-byte file time after the data and hashes the whole buffer, so
        /// the same bytes with a different time give a different hash.
        /// </summary>
        public static uint GenerateHashForBytesAndTimestamp(byte[] bArray, DateTime timeStamp)
        {
            byte[] bNew = new byte[bArray.Length + sizeof(ulong)];
            bArray.CopyTo(bNew, 0);

            ulong temp;

            try
            {
                // ToFileTimeUtc throws for moments before its 1601 UTC epoch. Such timestamps are
                // hashed as if the time were 0 rather than failing the call.
                temp = (ulong)(timeStamp.ToFileTimeUtc());
            }
            catch
            {
                temp = 0;
            }

            // The eight bytes go in little-endian order, lowest byte first, so the layout does not
            // depend on the platform's byte order.
            bNew[bArray.Length + 0] = (byte)(temp & 0x00000000000000FF);
            bNew[bArray.Length + 1] = (byte)((temp & 0x000000000000FF00) >> 8);
            bNew[bArray.Length + 2] = (byte)((temp & 0x0000000000FF0000) >> 16);
            bNew[bArray.Length + 3] = (byte)((temp & 0x00000000FF000000) >> 24);
            bNew[bArray.Length + 4] = (byte)((temp & 0x000000FF00000000) >> 32);
            bNew[bArray.Length + 5] = (byte)((temp & 0x0000FF0000000000) >> 40);
            bNew[bArray.Length + 6] = (byte)((temp & 0x00FF000000000000) >> 48);
            bNew[bArray.Length + 7] = (byte)((temp & 0xFF00000000000000) >> 56);

            return GenerateHashForBytes(bNew);
        }

        /// <summary>
        /// Returns null both when no user store exists and when it has no submitted avatar. Callers
        /// cannot tell these two cases apart.
        /// </summary>
        public static string GetCurrentSubmittedGamertag()
        {
            if (GLOBALS.DataStoreUser == null)
            {
                return null;
            }

            if (!GLOBALS.DataStoreUser.IsThereACurrentSubmittedAvatarAndOwner())
            {
                return null;
            }

            return GLOBALS.DataStoreUser.GetGamerTag();
        }

        /// <summary>
        /// Copies exactly the first uiSize characters. A string shorter than uiSize throws
        /// IndexOutOfRangeException, and no terminator or padding is added.
        /// </summary>
        public static char[] StringToCharArray(string s, uint uiSize)
        {
            char[] cArray = new char[uiSize];
            for (int i = 0; i < uiSize; i++)
            {
                cArray[i] = s[i];
            }

            return cArray;
        }

        /// <summary>
        /// Throws when uiSize is larger than the array. Characters past uiSize are ignored.
        /// </summary>
        public static string CharArrayToString(char[] cArray, uint uiSize)
        {
            return new string(cArray, 0, (int)uiSize);
        }

        /// <summary>
        /// Builds a new list with new SpecificRating objects made from each entry's rater tag,
        /// rating and time, so edits to the copy do not reach the source's rating objects. Keys are
        /// reused, which is harmless because strings are immutable. The ref is only read.
        /// </summary>
        public static SortedList<string, SpecificRating> CreateDeepCopy(ref SortedList<string, SpecificRating> p_SpecificRatingList)
        {
            IEnumerator<KeyValuePair<string, SpecificRating>> iterator;
            SortedList<string, SpecificRating> finalRetVal = new SortedList<string, SpecificRating>();
            KeyValuePair<string, SpecificRating> kvp;

            SpecificRating sr;

            iterator = p_SpecificRatingList.GetEnumerator();
            iterator.Reset();
            while (iterator.MoveNext())
            {
                kvp = iterator.Current;
                sr = new SpecificRating(kvp.Value.m_szGamerTagRater, kvp.Value.m_iRating, kvp.Value.m_DateTime);
                finalRetVal.Add(iterator.Current.Key, sr);
            }

            return finalRetVal;
        }

        /// <summary>
        /// Second level of the deep copy. Each category's rating list is copied through the
        /// overload above and wrapped in a new CategoryData.
        /// </summary>
        public static SortedList<GLOBALS.eRatingCategory, CategoryData> CreateDeepCopy(ref SortedList<GLOBALS.eRatingCategory, CategoryData> p_CategoryList)
        {
            IEnumerator<KeyValuePair<GLOBALS.eRatingCategory, CategoryData>> iterator;
            SortedList<GLOBALS.eRatingCategory, CategoryData> finalRetVal = new SortedList<GLOBALS.eRatingCategory, CategoryData>();
            KeyValuePair<GLOBALS.eRatingCategory, CategoryData> kvp;

            GLOBALS.eRatingCategory eRatingCategory;
            SortedList<string, SpecificRating> temp;
            CategoryData cd;

            iterator = p_CategoryList.GetEnumerator();
            iterator.Reset();
            while (iterator.MoveNext())
            {
                kvp = iterator.Current;
                // The copy is keyed by each value's own m_Category rather than the source key. If
                // two entries carry the same category, Add throws ArgumentException.
                eRatingCategory = kvp.Value.m_Category;
                temp = HELPER.CreateDeepCopy(ref iterator.Current.Value.m_SpecificRatingList);

                cd = new CategoryData(eRatingCategory);
                cd.m_Category = eRatingCategory;
                cd.m_SpecificRatingList = temp;
                finalRetVal.Add(eRatingCategory, cd);
            }

            return finalRetVal;
        }

        /// <summary>
        /// Third level. The category lists are deep-copied here, and the avatar comes from the
        /// source's own GetCopyOfAvatarAndOwner. Both are handed to InitializeAllMembersDirectly.
        /// </summary>
        public static DSGamerTagData CreateDeepCopy(DSGamerTagData p_DSGamerTagData)
        {
            DSGamerTagData finalRetVal = new DSGamerTagData();

            SortedList<GLOBALS.eRatingCategory, CategoryData> temp = HELPER.CreateDeepCopy(ref p_DSGamerTagData.m_CategoryListKeyValuePair);

            finalRetVal.InitializeAllMembersDirectly(p_DSGamerTagData.GetCopyOfAvatarAndOwner(), temp);

            return finalRetVal;
        }

        /// <summary>
        /// Top level. Every gamertag entry is copied through the DSGamerTagData overload, which in
        /// turn copies its categories and ratings, so no rating object is shared with the source.
        /// </summary>
        public static SortedList<string, DSGamerTagData> CreateDeepCopy(ref SortedList<string, DSGamerTagData> p_DSGamerTagDataList)
        {
            IEnumerator<KeyValuePair<string, DSGamerTagData>> iterator;
            SortedList<string, DSGamerTagData> finalRetVal = new SortedList<string, DSGamerTagData>();
            KeyValuePair<string, DSGamerTagData> kvp;

            DSGamerTagData temp;

            iterator = p_DSGamerTagDataList.GetEnumerator();
            iterator.Reset();
            while (iterator.MoveNext())
            {
                kvp = iterator.Current;
                temp = CreateDeepCopy(kvp.Value);
                finalRetVal.Add(iterator.Current.Key, temp);
            }

            return finalRetVal;
        }

        /// <summary>
        /// When no gamer is signed in at that index, the tag is null and the string overload is
        /// given null.
        /// </summary>
        public static void InitializeUserDataStore(PlayerIndex index)
        {
            string szGamerTag = HELPER.GetGamerTag((int)index);
            InitializeUserDataStore(szGamerTag);
        }
        
        /// <summary>
        /// The global store is rebuilt and reloaded from disk only when it is missing or belongs to
        /// a different gamertag, compared case-insensitively. The same tag in any casing keeps the
        /// in-memory data as it is, with no reload.
        /// </summary>
        public static void InitializeUserDataStore(string p_szGamerTag)
        {
            bool bNeedNew = false;
            if (GLOBALS.DataStoreUser == null)
            {
                bNeedNew = true;
            }
            else if (!HELPER.StringsAreIdenticalI(GLOBALS.DataStoreUser.GetGamerTag(), p_szGamerTag))
            {
                bNeedNew = true;
            }

            if (bNeedNew)
            {
                GLOBALS.DataStoreUser = new DataStoreUser();
                GLOBALS.DataStoreUser.InitializeToNothingButGamertag(p_szGamerTag);
                GLOBALS.DataStoreUser.LoadExistingDataFromDisk();
            }
        }

        /// <summary>
        /// Returns true only when a new or changed avatar was actually submitted. Every failed
        /// check returns false: no gamer, no Live sign-in, an empty tag, or no avatar data.
        /// </summary>
        public static bool TryToSubmitAvatarForRating(PlayerIndex index)
        {
            {
                string szErrorStr = null;
                SignedInGamer sig = GetSignedInGamer(index);

                if(sig == null)
                {
                    return false;
                }

                if (!GamerHasSubmitPermissions(sig, out szErrorStr))
                {
                    return false;
                }

                string szGamerTag = sig.Gamertag;
                if (szGamerTag == null || szGamerTag == "")
                {
                    return false;
                }

                AvatarAndOwner avatarAndOwner = HELPAVATAR.GetAvatarAndOwner(index);
                if (avatarAndOwner == null)
                {
                    return false;
                }

                // The tag is lower-cased before it is used. The next check reads
                // GLOBALS.DataStoreUser, so the store must be set up for this gamer first.
                InitializeUserDataStore(szGamerTag.ToLower());
                if (GLOBALS.DataStoreUser.IsThereACurrentSubmittedAvatarAndOwner())
                {
                    AvatarAndOwner currentSubmittedAvatarAndOwner = GetCurrentSubmittedAvatarAndOwner();

                    // Submitting an avatar whose raw data equals the one already submitted is a
                    // no-op that reports false.
                    if (HELPAVATAR.AreAvatarsRawDataEqual(ref avatarAndOwner, ref currentSubmittedAvatarAndOwner))
                    {
                        return false;
                    }

                    // A different avatar replaces the old one, so the old one's ratings are
                    // cleared first and never carry over to the new avatar.
                    GLOBALS.DataStoreUser.ResetAllRatingData();
                    GLOBALS.DataStoreUser.SubmitNewAvatarForExternalRating(avatarAndOwner);
                    return true;
                }
                else
                {
                    GLOBALS.DataStoreUser.SubmitNewAvatarForExternalRating(avatarAndOwner);
                    return true;
                }
            }
        }

        /// <summary>
        /// Does nothing without a user store or a current submission. Otherwise the store is reset
        /// to hold only the gamertag, and the avatar is erased from the generic store under that
        /// tag.
        /// </summary>
        public static void UnsubmitAvatar(PlayerIndex index)
        {
            if(GLOBALS.DataStoreUser == null)
            {
                return;
            }

            if (GLOBALS.DataStoreUser.IsThereACurrentSubmittedAvatarAndOwner())
            {
                string szGamerTag = HELPER.GetGamerTag((int)index);
                GLOBALS.DataStoreUser.InitializeToNothingButGamertag(szGamerTag);

                // Remove from the list of approved here
                if (GLOBALS.DataStoreGeneric != null)
                {
                    GLOBALS.DataStoreGeneric.EraseAvatarByName(szGamerTag);
                }
            }
        }

        /// <summary>
        /// Null when there is no user store or nothing has been submitted. Otherwise returns
        /// whatever GetMyAvatarAndOwner gives back.
        /// </summary>
        public static AvatarAndOwner GetCurrentSubmittedAvatarAndOwner()
        {
            if (GLOBALS.DataStoreUser == null)
            {
                return null;
            }

            if (!GLOBALS.DataStoreUser.IsThereACurrentSubmittedAvatarAndOwner())
            {
                return null;
            }

            return GLOBALS.DataStoreUser.GetMyAvatarAndOwner();
        }

        /// <summary>
        /// Convenience overload that never inserts the abstraction folder.
        /// </summary>
        public static string GetFullPathFromFilename(string p_szFilename, out StorageContainer p_StorageContainer)
        {
            bool bUseAbstraction = false;

            return GetFullPathFromFilename(p_szFilename, bUseAbstraction, out p_StorageContainer);
        }

        /// <summary>
        /// Drops the success flag. A failure shows up only as an empty path and a null container.
        /// </summary>
        public static string GetFullPathFromFilename(string p_szFilename, bool bUseAbstraction, out StorageContainer p_StorageContainer)
        {
            string szRet;

            GetFullPathAndStorageContainerFromFilename(p_szFilename, bUseAbstraction, out szRet, out p_StorageContainer);

            return szRet;
        }

        /// <summary>
        /// Opens the title's storage container and builds a path inside it. Any exception while
        /// opening, including a missing storage device, gives false, an empty path and a null
        /// container. On success the container is returned still open, and disposing it is up to
        /// the caller.
        /// </summary>
        public static bool GetFullPathAndStorageContainerFromFilename(string p_szFilename, bool bUseAbstraction, out string p_szFullPath, out StorageContainer p_StorageContainer)
        {
            bool bSuccess = true;
            StorageContainer storageContainer = null;
            try
            {
                storageContainer = GLOBALS.StorageDevice.OpenContainer(GLOBALS.szTitleName);
            }
            catch
            {
                bSuccess = false;
            }

            if (bSuccess)
            {
                p_StorageContainer = storageContainer;
                if (bUseAbstraction)
                {
                    // With the abstraction folder on, the file name is nested one folder deeper,
                    // joined with a backslash: container path, then folder, then file.
                    p_szFullPath = System.IO.Path.Combine(storageContainer.Path, GLOBALS.TestParams.m_szStorageAbstractionFolder + "\\" + p_szFilename);
                }
                else
                {
                    p_szFullPath = System.IO.Path.Combine(storageContainer.Path, p_szFilename);
                }
            }
            else
            {
                p_szFullPath = "";
                p_StorageContainer = null;
            }

            return bSuccess;
        }

        /// <summary>
        /// Matches by lower-case substring, so "-Port:3074" matches "port". The value is the text
        /// between the first and second colon, also lower-cased, so "3074" here. An argument
        /// without a colon still counts as a match but nulls the value. A null value passed in
        /// stays null even when a value is present.
        /// </summary>
        public static bool ParseArgumentForSetting(string p_szArg, string p_szParameter, ref string p_szParamValue)
        {
            string szParam = p_szParameter.ToLower();
            string szArg = p_szArg.ToLower();
            if (szArg.Contains(szParam))
            {
                if (szArg.Contains(':'))
                {
                    if (p_szParamValue != null)
                    {
                        p_szParamValue = szArg.Split(':')[1];
                    }
                    
                    return true;
                }
                else
                {
                    p_szParamValue = null;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A temporary non-null string is passed so the text value is always taken. The setting
        /// counts only when that text parses as an int, so a bare flag with no colon or a
        /// non-numeric value returns false.
        /// </summary>
        public static bool ParseArgumentForSetting(string p_szArg, string p_szParameter, ref int p_iValue)
        {
            string temp = "";
            if (HELPER.ParseArgumentForSetting(p_szArg, p_szParameter, ref temp))
            {
                if (HELPER.TryParse(temp, out p_iValue))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the text after the first colon of the first argument that both contains the name
        /// and has a colon. Matching arguments without a colon are skipped and the search goes on.
        /// Returns "" when nothing matches.
        /// </summary>
        public static string FindParamValueFromCommandLine(string[] args, string p_szParameter)
        {
            string szParam = p_szParameter.ToLower();
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i].ToLower();
                if (arg.Contains(szParam))
                {
                    if (arg.Contains(":"))
                    {
                        return (arg.Split(':')[1]);
                    }
                }
            }

            return "";
        }

        public static void SetUpAbstractionFolder()
        {
        }
        
        /// <summary>
        /// Picks the first suitable signed-in gamer for the session type set in TestParams. For
        /// SystemLink this is the first gamer, whoever it is. For PlayerMatch it is the first one
        /// on Live who may join online sessions. Any other type returns null at the first gamer.
        /// With nobody signed in, the result is null.
        /// </summary>
        public static SignedInGamer FindEligibleSignedInGamer()
        {
            for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
            {
                switch (GLOBALS.TestParams.m_NetworkSessionType)
                {
                    case NetworkSessionType.SystemLink:

                        return Gamer.SignedInGamers[i];

                    case NetworkSessionType.PlayerMatch:

                        if (Gamer.SignedInGamers[i].IsSignedInToLive)
                        {
                            if (Gamer.SignedInGamers[i].Privileges.AllowOnlineSessions)
                            {
                                return Gamer.SignedInGamers[i]; 
                            }
                        }
                        break;
                    default:
                        return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Waits up to uiTimeout for one packet and checks that it starts with a string equal to
        /// szExpected. The comparison is ordinal and case-sensitive. A timeout counts as failure.
        /// </summary>
        public static bool VerifyGotAckString(NetworkSession session, LocalNetworkGamer gamer, uint uiTimeout, string szExpected)
        {
            bool bRet = false;

            int iNumBytesRead = 0;
            PacketReader packetReader = new PacketReader();
            bRet = HELPER.ReceiveDataWithTimeout(session, gamer, packetReader, uiTimeout, out iNumBytesRead);
            if (bRet)
            {
                string r = packetReader.ReadString();
                bRet = (r == szExpected);
            }

            return bRet;
        }

        /// <summary>
        /// Sends reliably and in order so the acknowledgement cannot be lost or overtaken. The
        /// session Update right after the send pushes the packet out without waiting for the next
        /// frame.
        /// </summary>
        public static bool SendAckString(NetworkSession session, LocalNetworkGamer gamer, NetworkGamer gamerTo, string szAckString)
        {
            bool bRet = false;

            PacketWriter packetWriter = new PacketWriter();
            packetWriter.Write(szAckString);

            bRet = HELPER.GamerSendData(gamer, packetWriter, SendDataOptions.InOrder | SendDataOptions.Reliable, gamerTo);
            session.Update();

            return bRet;
        }

        /// <summary>
        /// Polls in a loop: update the session, then read one packet if one is waiting. The loop
        /// stops at the first read that returned bytes or once the elapsed time reaches uiTimeout.
        /// It runs at least once even with a timeout of 0. A zero-length packet counts as nothing
        /// received.
        /// </summary>
        public static bool ReceiveDataWithTimeout(NetworkSession session, LocalNetworkGamer gamer, 
            PacketReader packetReader, uint uiTimeout, out int iNumBytesRead)
        {
            int iBytesRead = 0;
            NetworkGamer sender;

            Timer timer = new Timer();

            do
            {
                session.Update();

                if (gamer.IsDataAvailable)
                {
                    // Read a single network packet.
                    iBytesRead = gamer.ReceiveData(packetReader, out sender);
                }

            } while ((timer.GetElapsedMS() < uiTimeout) && (iBytesRead == 0));

            iNumBytesRead = iBytesRead;
            if (iNumBytesRead == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Turns any exception from SendData into a false return value, so callers only need to
        /// check a bool.
        /// </summary>
        public static bool GamerSendData(LocalNetworkGamer gamer, PacketWriter packetWriter, SendDataOptions options, NetworkGamer gamerTo)
        {
            bool bRet = true;
            try
            {
                gamer.SendData(packetWriter, options, gamerTo);
            }
            catch (Exception)
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// int.Parse uses the current culture. Null, malformed or out-of-range text gives false
        /// with the output set to 0, never an exception.
        /// </summary>
        public static bool TryParse(string p_szInput, out int p_iRetVal)
        {
            int iOutput = 0;
            bool bSuccess = false;
            try
            {
                iOutput = int.Parse(p_szInput);
                bSuccess = true;
            }
            catch
            {
                iOutput = 0;
                bSuccess = false;
            }

            p_iRetVal = iOutput;

            return bSuccess;
        }

        /// <summary>
        /// Reads every line into memory. An empty file gives an empty array, and line breaks are
        /// not kept.
        /// </summary>
        public static string[] ReadAllLines(string szFileName)
        {
            System.IO.StreamReader file = System.IO.File.OpenText(szFileName);
            List<string> ret = new List<string>();

            while (!file.EndOfStream)
            {
                ret.Add(file.ReadLine());
            }

            file.Close();

            return ret.ToArray();
        }

        /// <summary>
        /// The date is one day after the file-time epoch and is treated as local time when
        /// converted. A local offset is always under a day, so the UTC result stays after 1601 and
        /// ToFileTimeUtc can use it.
        /// </summary>
        public static DateTime MinUTCValue()
        {
            DateTime d = new DateTime(1601, 1, 2);
            d = d.ToUniversalTime();
            return d;
        }

        public static int[] IntToIntArray(int i)
        {
            int[] retVal = new int[1];

            retVal[0] = i;

            return retVal;
        }


        /// <summary>
        /// The interpolant is not clamped. 0 gives f1, 1 gives f2, and values outside [0,1]
        /// extrapolate past the ends.
        /// </summary>
        public static float Lerp(float f1, float f2, float interpolant)
        {
            return f1 + ((f2 - f1) * interpolant);
        }

        /// <summary>
        /// Ease-out curve. The fraction moved is 1 − 0.75^(10·t), so t 0 gives 0, t 0.1 gives 0.25,
        /// and t 1 gives about 0.944. Even at t 1 the result stops about 5.6% short of f2, and only
        /// larger t brings it closer.
        /// </summary>
        public static float SnappyLerp(float f1, float f2, float interpolant)
        {
            interpolant *= 10;
            float interp = (float)(Math.Pow(0.75, interpolant));
            return f1 + ((f2 - f1) * (1.0f - interp));
        }

        /// <summary>
        /// Works out the same eased fraction once and uses it for all three axes through
        /// Vector3.Lerp.
        /// </summary>
        public static Vector3 SnappyLerp(Vector3 v1, Vector3 v2, float interpolant)
        {
            float fInterp = SnappyLerp(0, 1.0f, interpolant);

            return Vector3.Lerp(v1, v2, fInterp);
        }

        // **************************************************

        public static void FilterInputState(Buttons UsedButtons, InputState inputstate)
        {
            // Buttons is a flags enum, so each of the 22 face, shoulder, trigger,
            // thumbstick-direction and D-pad flags is tested on its own, and IgnoreButton is
            // called once for each flag that is set. Flags outside this list, such as stick
            // clicks, are never passed on.
            if ((UsedButtons & Buttons.A) == Buttons.A)
            {
                inputstate.IgnoreButton(Buttons.A);
            }
            if ((UsedButtons & Buttons.B) == Buttons.B)
            {
                inputstate.IgnoreButton(Buttons.B);
            }
            if ((UsedButtons & Buttons.X) == Buttons.X)
            {
                inputstate.IgnoreButton(Buttons.X);
            }
            if ((UsedButtons & Buttons.Y) == Buttons.Y)
            {
                inputstate.IgnoreButton(Buttons.Y);
            }
            if ((UsedButtons & Buttons.Start) == Buttons.Start)
            {
                inputstate.IgnoreButton(Buttons.Start);
            }
            if ((UsedButtons & Buttons.Back) == Buttons.Back)
            {
                inputstate.IgnoreButton(Buttons.Back);
            }
            if ((UsedButtons & Buttons.LeftTrigger) == Buttons.LeftTrigger)
            {
                inputstate.IgnoreButton(Buttons.LeftTrigger);
            }
            if ((UsedButtons & Buttons.RightTrigger) == Buttons.RightTrigger)
            {
                inputstate.IgnoreButton(Buttons.RightTrigger);
            }
            if ((UsedButtons & Buttons.LeftShoulder) == Buttons.LeftShoulder)
            {
                inputstate.IgnoreButton(Buttons.LeftShoulder);
            }
            if ((UsedButtons & Buttons.RightShoulder) == Buttons.RightShoulder)
            {
                inputstate.IgnoreButton(Buttons.RightShoulder);
            }
            if ((UsedButtons & Buttons.LeftThumbstickDown) == Buttons.LeftThumbstickDown)
            {
                inputstate.IgnoreButton(Buttons.LeftThumbstickDown);
            }
            if ((UsedButtons & Buttons.LeftThumbstickUp) == Buttons.LeftThumbstickUp)
            {
                inputstate.IgnoreButton(Buttons.LeftThumbstickUp);
            }
            if ((UsedButtons & Buttons.LeftThumbstickLeft) == Buttons.LeftThumbstickLeft)
            {
                inputstate.IgnoreButton(Buttons.LeftThumbstickLeft);
            }
            if ((UsedButtons & Buttons.LeftThumbstickRight) == Buttons.LeftThumbstickRight)
            {
                inputstate.IgnoreButton(Buttons.LeftThumbstickRight);
            }
            if ((UsedButtons & Buttons.RightThumbstickDown) == Buttons.RightThumbstickDown)
            {
                inputstate.IgnoreButton(Buttons.RightThumbstickDown);
            }
            if ((UsedButtons & Buttons.RightThumbstickUp) == Buttons.RightThumbstickUp)
            {
                inputstate.IgnoreButton(Buttons.RightThumbstickUp);
            }
            if ((UsedButtons & Buttons.RightThumbstickLeft) == Buttons.RightThumbstickLeft)
            {
                inputstate.IgnoreButton(Buttons.RightThumbstickLeft);
            }
            if ((UsedButtons & Buttons.RightThumbstickRight) == Buttons.RightThumbstickRight)
            {
                inputstate.IgnoreButton(Buttons.RightThumbstickRight);
            }
            if ((UsedButtons & Buttons.DPadDown) == Buttons.DPadDown)
            {
                inputstate.IgnoreButton(Buttons.DPadDown);
            }
            if ((UsedButtons & Buttons.DPadUp) == Buttons.DPadUp)
            {
                inputstate.IgnoreButton(Buttons.DPadUp);
            }
            if ((UsedButtons & Buttons.DPadLeft) == Buttons.DPadLeft)
            {
                inputstate.IgnoreButton(Buttons.DPadLeft);
            }
            if ((UsedButtons & Buttons.DPadRight) == Buttons.DPadRight)
            {
                inputstate.IgnoreButton(Buttons.DPadRight);
            }
        }

        /*
         * 
         * Miscellaneous
         * 
         */

        public static void PostBuyScreen(ScreenManager screenManager, PlayerIndex index)
        {
            // The screen manager is stored in the screen's Tag before the screen is added, so it
            // is already there when the screen starts.
            BuyScreen buyScreen = new BuyScreen();
            buyScreen.Tag = screenManager;

            screenManager.AddScreen(buyScreen, index);
        }

        /// <summary>
        /// Each of the three celebratory presets is equally likely, picked through the shared
        /// generator.
        /// </summary>
        public static AvatarAnimationPreset GetRandomHappyAnimation()
        {
            AvatarAnimationPreset[] presets =
            {
                AvatarAnimationPreset.Clap,
                AvatarAnimationPreset.Wave,
                AvatarAnimationPreset.Celebrate
            };

            int i = m_Random.Next(presets.Length);

            return presets[i];
        }

        /// <summary>
        /// Uniform pick among the eight standing idle presets.
        /// </summary>
        public static AvatarAnimationPreset GetRandomStandAnimation()
        {
            AvatarAnimationPreset[] presets =
            {
                AvatarAnimationPreset.Stand0,
                AvatarAnimationPreset.Stand1,
                AvatarAnimationPreset.Stand2,
                AvatarAnimationPreset.Stand3,
                AvatarAnimationPreset.Stand4,
                AvatarAnimationPreset.Stand5,
                AvatarAnimationPreset.Stand6,
                AvatarAnimationPreset.Stand7
            };

            int i = m_Random.Next(presets.Length);

            return presets[i];
        }

        /// <summary>
        /// In trial mode only the first iNumTrialSongs animation indices can be chosen. The full
        /// game can pick any entry in the shared animation data.
        /// </summary>
        public static int GetRandomDanceAnimationInt()
        {
            int x = 0;

            if (TrialMode.IsTrialMode)
            {
                x = m_Random.Next(GLOBALS.iNumTrialSongs);
            }
            else
            {
                x = m_Random.Next(GLOBALS.SharedAnimations.m_FullAnimationData.Count);
            }

            return x;
        }

        /// <summary>
        /// Indexes the full animation list with the chosen number, which assumes iNumTrialSongs is
        /// no larger than that list.
        /// </summary>
        public static string GetRandomDanceAnimationString()
        {
            int x = GetRandomDanceAnimationInt();

            return GLOBALS.SharedAnimations.m_FullAnimationData[x].szName;
        }

        /// <summary>
        /// Always builds mm:ss and adds hh: for any positive duration, so 45 seconds gives
        /// "00:00:45" and only a zero span gives "00:00". Hours come from the Hours component,
        /// which leaves out whole days, so 25 hours shows as "01".
        /// </summary>
        public static string HoursMinutesString(TimeSpan ts)
        {
            string Formatted;

            Formatted = (ts.Minutes).ToString("D2") + ':' +
                         ts.Seconds.ToString("D2");

            if (ts.TotalHours > 0.0)
            {
                Formatted = (ts.Hours).ToString("D2") + ':' + Formatted;
            }

            return Formatted;
        }

        /// <summary>
        /// While the game controls playback, returns the mean of the current frequency spectrum
        /// samples. When user music has control, it returns a fixed 1.0.
        /// </summary>
        public static float Volume()
        {
            if (MediaPlayer.GameHasControl)
            {
                VisualizationData profile = new VisualizationData();
                MediaPlayer.GetVisualizationData(profile);
                return profile.Frequencies.Average();
            }
            return 1.0f;
        }
        

        /// <summary>
        /// Every character the font has no glyph for becomes '*'. The length stays the same, and
        /// the text can then be drawn without hitting characters the font lacks.
        /// </summary>
        public static string GetCleanedText(string szText, SpriteFont font)
        {
            char[] cArray = new char[szText.Length];

            for(int i = 0; i < szText.Length; i++)
            {
                if(font.Characters.Contains(szText[i]))
                {
                    cArray[i] = szText[i];
                }
                else
                {
                    cArray[i] = '*';
                }
            }

            return new string(cArray);
        }

        public static void DrawHelpGlyphs(SpriteBatch sb, List<TEXTUREANDSTRING> p_TextureAndString, float p_fButtonSize, float p_fHelpTextScale, float fAlpha)
        {
            if (p_TextureAndString.Count == 0)
            {
                return;
            }

            // Fixed nudge in logical units that moves the glyph column left of the computed start.
            float fLeft = 28.0f;
            eFonts Font = eFonts.Miramonte_Bold;
            int iNumLines = p_TextureAndString.Count;

            // Line height in logical units, derived from the font's pixel line spacing at the
            // given text scale and adjusted by the 800-based scale factor. It is used to centre
            // text on each button.
            float fWordHeight = ScreenMath.ScaleFactorVs800() * ScreenMath.ScreenToLogicalSize(SharedFonts.m_Fonts[(int)Font].LineSpacing * p_fHelpTextScale);

            // The column is anchored at the right of the safe area. The vertical start moves up by
            // one button size per line, so more lines push the first glyph higher.
            float yTop = (GLOBALS.fLogicalScreenHeight * GLOBALS.fSafeAreaPercentage) / 2 - p_fButtonSize * iNumLines;
            float xStart = (GLOBALS.fLogicalScreenWidth * GLOBALS.fSafeAreaPercentage / 2) - (p_fButtonSize) / 2;

            Vector2 vStartPosition = new Vector2(xStart - fLeft, yTop);

            // (p_fButtonSize + 2f) / 2  is about the middle of one button texture
            // - fWordHeight / 2 is about the middle off one line of text
            Vector2 vHelpTextOffset = new Vector2((p_fButtonSize + 2f) / 2, - fWordHeight / 2);

            // This overload opens and closes its own batch, so the caller must not already be
            // inside Begin.
            sb.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            Color c = Color.White;
            // c is a struct, so there is no need to reinitialize it
            c.A = (byte)fAlpha;

            DrawHelpGlyphs(sb, p_TextureAndString, vStartPosition, vHelpTextOffset, eFontJustification.Left, p_fButtonSize, p_fHelpTextScale, c);
            
            sb.End();
        }

        /// <summary>
        /// Draws into a batch the caller has already begun. Each row's icon is centred at the
        /// running position, and its text sits at that position plus vHelpTextOffset.
        /// </summary>
        public static void DrawHelpGlyphs(SpriteBatch sb, List<TEXTUREANDSTRING> p_TextureAndString,
            Vector2 vStartPosition, Vector2 vHelpTextOffset, eFontJustification eJust,
            float fButtonSize, float fHelpTextScale, Color c)
        {
            // First Pass (j == 0): textures for all buttons
            // Then Pass (j == 1): text for all buttons
            // Done!  This way the lines can draw behind the text
            for (int j = 0; j < 2; j++)
            {
                // Both positions restart from the top on each pass, so icons and text line up row
                // by row.
                Vector2 vCurrentPos = vStartPosition;
                Vector2 vCurrentTextPos = vStartPosition + vHelpTextOffset;

                foreach (TEXTUREANDSTRING tas in p_TextureAndString)
                {
                    if (j == 0)
                    {
                        DrawSprite(sb, tas.tex, fButtonSize, vCurrentPos, 0, SpriteEffects.None, c);
                    }
                    else
                    {
                        SharedFonts.DrawString(sb, eFonts.Miramonte_Bold, tas.sz, vCurrentTextPos, c,
                                                fHelpTextScale * ScreenMath.ScaleFactorVs800(), eJust, false);
                    }

                    // Each row moves down by the button size times the global spacing factor. The
                    // icon and text positions advance together, so their offset stays fixed.
                    vCurrentPos.Y += fButtonSize * GLOBALS.fHelpGlyphExtraSpacingFactor;
                    vCurrentTextPos.Y += fButtonSize * GLOBALS.fHelpGlyphExtraSpacingFactor;
                }
            }
        }

        /// <summary>
        /// Draws one whole frame outside the normal draw cycle: clear, background, two centred
        /// lines, then Present at once so the frame appears while loading goes on.
        /// </summary>
        public static void RenderLoadingScreen(SpriteBatch spriteBatch, string szLine1, string szLine2)
        {
            GLOBALS.GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            // The center-based DrawSprite overload is used, so Vector2.Zero is the background's
            // centre and its width is stretched to the full logical screen width.
            DrawSprite(spriteBatch, SharedGraphics.m_HelpScreen, ScreenMath.m_vLogicalScreenDims.X, Vector2.Zero, 0f, SpriteEffects.None, Color.White);

            SharedFonts.DrawString(spriteBatch, eFonts.Miramonte_Bold, szLine1, new Vector2(0, -40),
                                                Color.White, 0.25f * ScreenMath.ScaleFactorVs800(), eFontJustification.Center, false);

            SharedFonts.DrawString(spriteBatch, eFonts.Miramonte_Bold, szLine2, new Vector2(0, -30),
                                                Color.White, 0.25f * ScreenMath.ScaleFactorVs800(), eFontJustification.Center, false);
            spriteBatch.End();
            GLOBALS.GraphicsDevice.Present();
        }

        /// <summary>
        /// Thumbstick directions are judged against GLOBALS.fDeadZone instead of XNA's own
        /// thresholds. With a dead zone of 0.5, a left-stick Y of 0.4 is not Up but 0.6 is. A
        /// single button or a combination outside the eight directions goes to
        /// GamePadState.IsButtonDown.
        /// </summary>
        public static bool IsButtonDown(ref GamePadState gamePadState,Buttons buttons)
        {
            switch (buttons)
            {
                case Buttons.LeftThumbstickUp:
                    return gamePadState.ThumbSticks.Left.Y > GLOBALS.fDeadZone;
                case Buttons.LeftThumbstickDown:
                    return gamePadState.ThumbSticks.Left.Y < (-GLOBALS.fDeadZone);
                case Buttons.LeftThumbstickRight:
                    return gamePadState.ThumbSticks.Left.X > (GLOBALS.fDeadZone);
                case Buttons.LeftThumbstickLeft:
                    return gamePadState.ThumbSticks.Left.X < (-GLOBALS.fDeadZone);
                case Buttons.RightThumbstickUp:
                    return gamePadState.ThumbSticks.Right.Y > GLOBALS.fDeadZone;
                case Buttons.RightThumbstickDown:
                    return gamePadState.ThumbSticks.Right.Y < (-GLOBALS.fDeadZone);
                case Buttons.RightThumbstickRight:
                    return gamePadState.ThumbSticks.Right.X > (GLOBALS.fDeadZone);
                case Buttons.RightThumbstickLeft:
                    return gamePadState.ThumbSticks.Right.X < (-GLOBALS.fDeadZone);
                default:
                    return gamePadState.IsButtonDown(buttons);
            }
        }

        public static bool IsButtonUp(ref GamePadState gamePadState, Buttons buttons)
        {
            // The exact opposite of IsButtonDown, so the stick directions follow the same custom
            // dead zone.
            return !IsButtonDown(ref gamePadState, buttons);
        }
    }
}
