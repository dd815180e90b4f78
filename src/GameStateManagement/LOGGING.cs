/*
 * Debug logging helpers. Each method is marked Conditional, so every call to it is removed,
 * argument evaluation included, unless the calling build defines DEBUG. Indent and Unindent change
 * the shared Debug indent level and need to be called in pairs. WriteError throws rather than
 * logs, so in DEBUG builds it ends the current call path; in other builds the call disappears and
 * execution continues.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using System.Runtime.CompilerServices;
using System.Diagnostics;

namespace GameStateManagement
{
    class LOGGING
    {
        [Conditional("DEBUG")]
        public static void Indent()
        {
            Debug.IndentLevel++;
        }
        [Conditional("DEBUG")]
        public static void Unindent()
        {
            Debug.IndentLevel--;
        }
        [Conditional("DEBUG")]
        public static void WriteLine(int iLogLevel, string szString)
        {
            if (iLogLevel <= GLOBALS.iLogLevel)
            {
            }
        }

        [Conditional("DEBUG")]
        public static void WriteError(string szString)
        {
            throw new Exception(szString);
        }

        [Conditional("DEBUG")]
        public static void LogGamerJoinedEventArgs(int iLogLevel, GamerJoinedEventArgs e)
        {
        }
        [Conditional("DEBUG")]
        public static void LogAvailableNetworkSession(int iLogLevel, int iSessionNumber, AvailableNetworkSession availableSession)
        {
        }
        [Conditional("DEBUG")]
        public static void LogAvailableNetworkSessionCollection(int iLogLevel, AvailableNetworkSessionCollection availableSessions)
        {
        }
        [Conditional("DEBUG")]
        public static void LogGenericException(Exception e)
        {
            Exception innerException = e.InnerException;
        }

    }
}
