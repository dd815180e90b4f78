#region Using Statements
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
#endregion

namespace GameStateManagement
{
    /// <summary>
    /// A test harness for the Avatar Testbed.  Not to be shipped
    /// </summary>
    class HELPAVATAR
    {
        #region AntoherNormalFunction
        static string[] szTestNames = { "Goober", "Lonnie", "Fester", "Moonbad", "Honkworth", "Badger", "Scrubbles", "Spankness", "Petula", "Rubster",
                                     "Harbin", "Cuzbot", "Pinkledorf", "Axelette", "Hubbadon", "Pookibo", "Vinnypants"};

        static string[] szVerbs = { "Pick", "Hug", "Play", "Lick", "Run away from", "lose", "fire", "push", "assimilate" };
        static string[] szMid = { "your", "the", "a", "Mamas", "Dad's", "George Bush's", "the random", "an ugly" };
        static string[] szNouns = { "Grill", "Homie", "Mazda", "Hangnail", "Cup", "Dingleberry", "Cat Toy", "Dolphin", "Money Clip", "Strap" };

        /// <summary>
        /// indicate whether two avatars have identical raw data
        /// </summary>
        /// <param name="a1">The first Avatar</param>
        /// <param name="a2">the second Avatar</param>
        /// <returns>true, if the two avatars match raw data, otherwise false</returns>
        public static bool AreAvatarsRawDataEqual(ref AvatarAndOwner a1, ref AvatarAndOwner a2)
        {
            // Lengths are compared first so the loop below can index both arrays with one bound.
            // Two empty arrays count as equal.
            if (a1.m_bRawData.Length != a2.m_bRawData.Length)
                return (false);

            // Stops at the first differing byte.
            for (int i = 0; i < a1.m_bRawData.Length; i++)
                if (a1.m_bRawData[i] != a2.m_bRawData[i])
                    return (false);

            return (true);
        }
        /// <summary>
        /// returns true if the two avatars have the same submission timestamp and identical raw data, false otherwise
        /// </summary>
        /// <param name="a1">The first Avatar</param>
        /// <param name="a2">the second Avatar</param>
        public static bool AreAvatarsRawDataAndTimestampsEqual(ref AvatarAndOwner a1, ref AvatarAndOwner a2)
        {
            // The cheap timestamp check runs before the byte scan. Both must match for true.
            if (a1.m_dtAvatarSubmittedTimestamp != a2.m_dtAvatarSubmittedTimestamp)
                return (false);
            if (!HELPAVATAR.AreAvatarsRawDataEqual(ref a1, ref a2))
                return (false);
            return (true);
        }

        /// <summary>
        /// Random, yet understandable string of arbitrary size
        /// </summary>
        public static String GetTotallyRandomString(uint uiLength)
        {
            // One char per requested position, so a length of zero gives an empty string.
            char[] szOut = new char[uiLength];

            for (int i = 0; i < uiLength; i++)
            {
                // Next(n) returns 0 to n-1, so every index is valid for the alphabet. Characters
                // may repeat.
                int iIndex = HELPER.m_Random.Next(GLOBALS.szAllLettersAndDigits.Length);
                szOut[i] = GLOBALS.szAllLettersAndDigits[iIndex];
            }
            return (new String(szOut));
        }

        public static AvatarAndOwner GetRandomAvatarAndOwner()
        {
            byte[] bRawData = AvatarDescription.CreateRandom().Description;
            
            // Avatars built from a description carry the placeholder name, an empty second field,
            // zero and DateTime.MinValue. Avatars taken from a signed-in gamer carry the gamertag
            // and the current UTC time instead.
            return new AvatarAndOwner(GLOBALS.szRandomAvatarName, "", 0, ref bRawData, DateTime.MinValue);
        }
        public static AvatarAndOwner GetAvatarAndOwner(AvatarDescription ad)
        {
            byte[] bRawData = ad.Description;
            return new AvatarAndOwner(GLOBALS.szRandomAvatarName, "", 0, ref bRawData, DateTime.MinValue);
        }

        public static AvatarAndOwner GetAvatarAndOwner(PlayerIndex index)
        {
            // Returns null when no gamer is signed in at that index, so callers must check before
            // use.
            if (!HELPER.IsSignedInGamer(index))
                return (null);

            // You can't get an avatar from a Gamer object, so we'll need to query for a SignedInGamer object
            SignedInGamer sgCurrent = HELPER.GetSignedInGamer(index);
            byte[] bRawData = sgCurrent.Avatar.Description;
            // The gamertag becomes the owner name, and the current UTC time becomes the submitted
            // timestamp.
            return new AvatarAndOwner(sgCurrent.Gamertag, "", 0, ref bRawData, DateTime.UtcNow);
        }


        /// <summary>
        /// Generate some TestData for the specified signedInGamer
        /// </summary>
        /// <param name="index">the player we are to simulate as submitting a bunch of test data</param>
        /// <param name="ds">the associated Datastore, so that we know his gamertag</param>
        /// <param name="iNumRatings">how many ratings to generate for ourselves</param>
        /// <param name="t">random sentences OR a list of names</param>
        /// <param name="m">whether we are inserting these ratings locally, or over a network</param>
        public static void GenerateTestRatingsUser(PlayerIndex index, DataStoreUser ds, int iNumRatings, GLOBALS.TestDataType t, GLOBALS.TestDataInputMechanism m)
        {
            DateTime dtCurTime = DateTime.UtcNow;
            String szGamerTag = ds.GetGamerTag();
            DSGamerTagData gtData = new DSGamerTagData();
            AvatarAndOwner CurrentAvatarAndOwner = HELPER.GetCurrentSubmittedAvatarAndOwner();

            // Each rating gets a category from Next(6), which is 0 to 5, and a score from Next(10)
            // + 1, which is 1 to 10.
            for (int i = 0; i < iNumRatings; i++)
            {
                int iRand = HELPER.m_Random.Next(6);
                String szSubject;

                // Make sure someone isn't ranking themselves.  It's just wrong
                do
                {
                    // Draws again until the subject differs from this datastore's gamertag. With
                    // random strings a repeat is very unlikely.
                    if (t == GLOBALS.TestDataType.RANDOMNAMES)
                        szSubject = szTestNames[HELPER.m_Random.Next(szTestNames.Length)];
                    else
                        szSubject = GetTotallyRandomString(16);
                }
                while (HELPER.StringsAreIdenticalI(szSubject, szGamerTag));

                // Make sure the rankings have unique dates.  At present, the NetworkSession object (and GameSession object) does not
                // permit sending of this metatdata.
                gtData.AddRating(CurrentAvatarAndOwner, (GLOBALS.eRatingCategory)iRand, szSubject, HELPER.m_Random.Next(10) + 1, dtCurTime);
                // Each rating is stamped 2 seconds before the previous one, so three ratings get
                // T, T-2s and T-4s and no two share a date.
                dtCurTime -= TimeSpan.FromSeconds(2);
            }
            ds.AddDSGamerTagData(gtData);
        }
        #endregion
    }
}
