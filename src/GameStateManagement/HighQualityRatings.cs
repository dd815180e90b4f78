/*
 * Stores per-rater numeric ratings for one rating category and exchanges them with another gamer
 * in a session. Each SpecificRating serializes itself as a gamer tag, a rating and a UTC file
 * time. CategoryData keeps at most one rating per rater and computes their average. It sends a
 * header packet, then the ratings in acknowledged batches, and the receiver mirrors the same
 * sequence. Each side waits for the other's ack string before going on, so both must use the same
 * batch size and ack strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Net;
using System.Diagnostics;

namespace GameStateManagement
{
    /// <summary>
    /// One rating given by one rater, stamped with when it was made so that newer ratings can
    /// replace older ones.
    /// </summary>
    public class SpecificRating
    {
        public string m_szGamerTagRater;
        public int m_iRating;
        public DateTime m_DateTime;

        /// <summary>
        /// Stamps the rating with the current UTC time.
        /// </summary>
        public SpecificRating(string p_szGamerTagRater, int p_iRating)
        {
            m_szGamerTagRater = p_szGamerTagRater;
            m_iRating = p_iRating;
            m_DateTime = DateTime.UtcNow;
        }

        public SpecificRating(string p_szGamerTagRater, int p_iRating, DateTime p_DateTime)
        {
            m_szGamerTagRater = p_szGamerTagRater;
            m_iRating = p_iRating;
            m_DateTime = p_DateTime;
        }

        /// <summary>
        /// Writes the tag, then the rating, then the time as a 64-bit UTC file time; ReadFromPacket
        /// must read in the same order.
        /// </summary>
        public void WriteToPacket( PacketWriter w )
        {
            w.Write( m_szGamerTagRater );
            w.Write( m_iRating );
            w.Write( m_DateTime.ToFileTimeUtc() );
        }

        /// <summary>
        /// Overwrites all three fields from the packet; the time is rebuilt from the file-time
        /// value written by WriteToPacket.
        /// </summary>
        public void ReadFromPacket( PacketReader r)
        {
            m_szGamerTagRater = r.ReadString();
            m_iRating = r.ReadInt32();
            long nFileTimeUtc= r.ReadInt64();
            m_DateTime = DateTime.FromFileTimeUtc( nFileTimeUtc );
        }
    }

    /// <summary>
    /// All ratings for one category, keyed by rater gamer tag, so each rater counts once.
    /// </summary>
    class CategoryData
    {
        public GLOBALS.eRatingCategory m_Category;
        public SortedList<string, SpecificRating> m_SpecificRatingList;

        public CategoryData(GLOBALS.eRatingCategory Category)
        {
            m_Category = Category;
            m_SpecificRatingList = new SortedList<string, SpecificRating>();
        }

        /// <summary>
        /// Adds a new rater's rating, or replaces an existing one only when the incoming timestamp
        /// is strictly later; equal or older timestamps are ignored. The TryGetValue check keeps
        /// Add from throwing on a duplicate key.
        /// </summary>
        public void AddRating(string szGamerTagRater, int iRating, DateTime dtRatingTimestamp)
        {
            SpecificRating sr;

            bool bIsKeyPresent = m_SpecificRatingList.TryGetValue(szGamerTagRater, out sr);
            if (!bIsKeyPresent)
            {                
                SpecificRating newSR = new SpecificRating(szGamerTagRater, iRating, dtRatingTimestamp);
                m_SpecificRatingList.Add(szGamerTagRater, newSR);
            }
            else
            {
                // Check for overrides
                if (dtRatingTimestamp > sr.m_DateTime)
                {
                    sr.m_DateTime = dtRatingTimestamp;
                    sr.m_iRating = iRating;
                }
            }
        }

        /// <summary>
        /// Averages all ratings and returns how many there are; e.g. ratings 4, 5 and 3 give a sum
        /// of 12 and a count of 3, so the result is 4.0. With no ratings it returns 0.0 and a count
        /// of 0 rather than dividing by zero.
        /// </summary>
        public void GetRating(out float p_fRating, out UInt32 p_uiCount)
        {
            UInt32 uiTotalScore = 0;
            UInt32 uiCount = 0;

            foreach (KeyValuePair<string, SpecificRating> KVP in m_SpecificRatingList)
            {
                uiTotalScore += (UInt32)KVP.Value.m_iRating;
                uiCount++;
            }

            if (uiCount > 0)
            {
                p_fRating = ((float)uiTotalScore) / ((float)uiCount);
            }
            else
            {
                p_fRating = 0.0f;
            }

            p_uiCount = uiCount;
        }

        /// <summary>
        /// Returns false as soon as any send or ack wait fails; later steps are skipped.
        /// </summary>
        public bool SendOverNetwork( NetworkSession session, LocalNetworkGamer gamer, NetworkGamer gamerTo, uint uiTimeout )
        {
            bool bSuccess = true;

            PacketWriter outgoingPacket = new PacketWriter();

            // The header carries the category and rating count, which ReceiveOverNetwork uses to
            // know how many ratings follow.
            outgoingPacket.Write((int)m_Category);
            outgoingPacket.Write( m_SpecificRatingList.Count() );
            bSuccess = HELPER.GamerSendData( gamer, outgoingPacket, SendDataOptions.ReliableInOrder, gamerTo );
            if (bSuccess)
            {
                if (DEFINES.LOGDETAILEDNETWORKINFO)
                {
                    Debug.WriteLine("Wrote category and number of ratings");
                }

                bSuccess = HELPER.VerifyGotAckString(session, gamer, uiTimeout, "ack_categoryandnumratings");
                if (bSuccess)
                {
                    if (DEFINES.LOGDETAILEDNETWORKINFO)
                    {
                        Debug.WriteLine("Verified sent category and number of ratings");
                    }
                }
       
            }


		    const int BATCHSIZE = GLOBALS.iNumRatingsToSendAtOnce;

            outgoingPacket = new PacketWriter();
		    int nRatingsWritten;
    
		    // A failed ack stops the loop early.
		    for( nRatingsWritten = 0; 
			    nRatingsWritten < m_SpecificRatingList.Count()  &&
			    bSuccess != false;
			    ++nRatingsWritten )
		    {
                m_SpecificRatingList.ElementAt(nRatingsWritten).Value.WriteToPacket(outgoingPacket);
			    // Sends after every BATCHSIZE ratings; with a batch size of 10 and 25 ratings,
			    // packets go out after indexes 9 and 19.
			    if (nRatingsWritten % BATCHSIZE == BATCHSIZE - 1)
			    {
                    gamer.SendData( outgoingPacket, SendDataOptions.ReliableInOrder, gamerTo);
				    bSuccess = HELPER.VerifyGotAckString(session, gamer, uiTimeout, "ack_sentsomeratings");
			    }
		    }

		    // Sends the partial last batch, which holds the remaining 5 in the example above. With
		    // an exact multiple, or with no ratings, nothing more is sent.
		    if ( bSuccess && (nRatingsWritten % BATCHSIZE) != 0)
		    {
                bSuccess = HELPER.GamerSendData( gamer, outgoingPacket, SendDataOptions.ReliableInOrder, gamerTo );
                if (bSuccess)
                {
                    bSuccess = HELPER.VerifyGotAckString(session, gamer, uiTimeout, "ack_sentsomeratings");
                }
            }

            if ( DEFINES.LOGDETAILEDNETWORKINFO )
            {
                Debug.WriteLine("Done sending category");
            }

            return ( bSuccess );
        }

        /// <summary>
        /// Mirrors SendOverNetwork: it reads the header, then reads batches until the announced
        /// count is used up. Each received packet is acked before it is parsed.
        /// </summary>
        public bool ReceiveOverNetwork( NetworkSession session, LocalNetworkGamer gamer, NetworkGamer gamerTo, uint uiTimeout )
        {
		    PacketReader incomingPacket = new PacketReader();
		    bool bSuccess = true;
    
		    int nNumBytesRead = 0;
		    int iTotalRatings = 0;
            bSuccess = HELPER.ReceiveDataWithTimeout(session, gamer, incomingPacket, uiTimeout, out nNumBytesRead);
		    if (bSuccess)
		    {

                HELPER.SendAckString(session, gamer, gamerTo, "ack_categoryandnumratings");
                m_Category = (GLOBALS.eRatingCategory)incomingPacket.ReadInt32();
			    iTotalRatings = incomingPacket.ReadInt32();
		    }

		    // If the header was not received, the count stays 0 and the loop does not run.
		    int nRemainingNumToRead = iTotalRatings;
            while (nRemainingNumToRead > 0 && bSuccess != false)
            {
                bSuccess = HELPER.ReceiveDataWithTimeout(session, gamer, incomingPacket, uiTimeout, out nNumBytesRead);
                if (bSuccess)
                {
                    HELPER.SendAckString(session, gamer, gamerTo, "ack_sentsomeratings");

                    // Expects a full batch, or the remainder on the last packet; e.g. with 5 left
                    // and a batch size of 10, it reads 5.
                    int nActuallyRead = Math.Min(GLOBALS.iNumRatingsToSendAtOnce, nRemainingNumToRead);
                    for (int i = 0; i < nActuallyRead; i++)
                    {
                        // Stops early if the packet holds fewer ratings than expected.
                        if (incomingPacket.Position >= incomingPacket.Length)
                        {
                            break;
                        }
                        SpecificRating sr = new SpecificRating( "", 0 );
                        try
                        {
                            sr.ReadFromPacket(incomingPacket);
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            // A rating that fails to parse is skipped, and the loop goes on with
                            // the next one.
                            continue;
                        }
                        if (sr.m_szGamerTagRater == null)
                        {
                            continue;
                        }
                        // Merged through AddRating, so a rater already present keeps whichever
                        // rating is newer.
                        AddRating(sr.m_szGamerTagRater, sr.m_iRating, sr.m_DateTime);
                    }
                    // Counts the whole batch as consumed even if some entries were skipped or
                    // missing.
                    nRemainingNumToRead -= nActuallyRead;
                }
            }
            return (bSuccess);
        }
    }
}
