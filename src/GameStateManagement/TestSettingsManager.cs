#region Using Statements
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
#endregion

namespace GameStateManagement
{
    /// <summary>
    /// A class to encapsulate a particular test command.  We want the terseness of 1 string, but allow the arbitrary number of params that we get
    /// One command can only have a maximum number of params.  Note that real commands, of course, don't NEED any properties
    /// </summary>
    public class TESTCOMMAND
    {
        /// <summary>
        /// TurnArgumentIntoTestCommand rejects an argument with more than this many params plus one
        /// colon-separated pieces, and the param array is sized from this value. Changing it
        /// changes both.
        /// </summary>
        public static int g_iMaxCommandParams = 2;
        public string szCommand;
        public string[] szParam;

        public TESTCOMMAND()
        {
            // Slots start null, and GetWholeCommandString treats null and "" alike as the end of
            // the params.
            szParam = new string[g_iMaxCommandParams];
        }
        /// <summary>
        /// Get a single "command string" of format parameter:param1:param2
        /// </summary>
        /// <returns></returns>
        public string GetWholeCommandString()
        {
            string szOut = szCommand;

            for (int i = 0; i < g_iMaxCommandParams; i++)
            {
                // Stops at the first empty or null param, so any later params are hidden. Params {
                // "", "b" } give just the command.
                if (szParam[i] == "" || szParam[i] == null)
                    break;

                // For example, command "run" with params "a" and "b" gives "run:a:b".
                szOut = szOut + ":" + szParam[i];
            }
            return (szOut);
        }
    }

    /// <summary>
    /// Holds the app settings and the test commands read from the command line or a settings file.
    /// </summary>
    public class TESTSETTINGSMANAGER
    {
        /// <summary>
        /// A class to encapsulate the app parameters
        /// </summary>
        public class PARAMS
        {

            public string m_szStorageAbstractionFolder;                 
            public NetworkSessionType m_NetworkSessionType;             
            public bool m_bUseRefRast;                                  
            public int m_iRefWidth;                                     
            public int m_iRefHeight;

            public PARAMS()
            {
                // These defaults stay in force when no argument overrides them: SystemLink, no
                // reference rasterizer, 640x480.
                m_szStorageAbstractionFolder = "DefaultFolderAbstraction";
                m_NetworkSessionType = NetworkSessionType.SystemLink;
                m_bUseRefRast = false;
                m_iRefWidth = 640;
                m_iRefHeight = 480;
            }
        }

        PARAMS m_CommandLineParams;                                     /// This class's internal copy (leveraged version) of the default m_aParams
        List<TESTCOMMAND> m_TestCommandList;                            /// parses command line arguments and converts them to test commands
        bool m_bInitialized;                                            /// I know this seems backwords, but having an initialization function allows me to keep all the file-finding stuff
                                                                        /// in one place

        #region TextParametersForSpecialBuild
        // string params for the custom build parameters
        const string g_szDefaultSettingsFilename = "DefaultSettings.txt";       // the name of our default settings file, if desired
        const string g_szStorageAbstractionFolderParam = "FolderAbstraction";   // what folder system do we try to use
        /// <summary>
        /// These names are the keys matched against each argument or file line. Renaming one
        /// changes what a settings file must contain.
        /// </summary>
        const string g_szNetworkSessionTypeParam = "NetworkSessionType"; 
        const string g_szRefRastParam = "RefRast";
        const string g_szSettingsFilenameParam = "SettingsFilename";
        const string g_szRefWidthParam = "RefWidth";
        const string g_szRefHeightParam = "RefHeight";
        #endregion

        public TESTSETTINGSMANAGER()
        {
            m_CommandLineParams = new PARAMS();
            m_TestCommandList = new List<TESTCOMMAND>();
            m_bInitialized = false; // allow default to be picked up and have DefaultSettings File to be consulted
        }

        //=========================================================================================================================================
        // CheckAnArgForKnownValue
        //
        // In the case of a special build (buildflags /special) by storing the results in m_CommandLineParams
        // In the case of a normal build, stores the results in our internal Params structure (which also will get the init values)
        bool CheckAnArgForKnownValue(string szArg)
        {
            // Our data value used to test arguments with values
            string szSetting = "";
            string szNetworkSession = "systemlink"; // overwritten by the param, or default if we don't see the param

            #region StringToValueConversionsForSpecialBuild
            // Set a structure element for most of the specific commands
            // These structure elements will be inside the a_params structure, and are the transferrable tunable var handoff 
            if (HELPER.ParseArgumentForSetting(szArg, g_szRefRastParam, ref szSetting))
            {
                // RefRast is a flag. Its presence alone turns the reference rasterizer on, and any
                // value given with it is ignored.
                m_CommandLineParams.m_bUseRefRast = true;
                return (true);
            }
            if (HELPER.ParseArgumentForSetting(szArg, g_szRefWidthParam, ref m_CommandLineParams.m_iRefWidth))
                    return (true);

            if (HELPER.ParseArgumentForSetting(szArg, g_szRefHeightParam, ref m_CommandLineParams.m_iRefHeight))
                return (true);

            if (HELPER.ParseArgumentForSetting(szArg, g_szStorageAbstractionFolderParam, ref m_CommandLineParams.m_szStorageAbstractionFolder))
                return (true);

            // There is nothing special locally.  But SystemLink build gives you a valud
            // Note that currently the only way to run as the host is as a command line argument
            if (HELPER.ParseArgumentForSetting(szArg, g_szNetworkSessionTypeParam, ref szNetworkSession))
            {
                // The value is lowered first, so "Local", "LOCAL" and "local" all select Local.
                switch (szNetworkSession.ToLower())
                {
                    case "local":
                        m_CommandLineParams.m_NetworkSessionType = NetworkSessionType.Local;
                        break;
                    case "systemlink":
                        m_CommandLineParams.m_NetworkSessionType = NetworkSessionType.SystemLink;
                        break;
                    case "playermatch":
                        m_CommandLineParams.m_NetworkSessionType = NetworkSessionType.PlayerMatch;
                        break;
                    case "ranked":
                        m_CommandLineParams.m_NetworkSessionType = NetworkSessionType.Ranked;
                        break;
                    // An unrecognised value leaves the session type unchanged, but the argument
                    // still counts as handled.
                    default:
                        break;
                }
                return (true);
            }
            #endregion

            // False tells the caller this is not a known setting, so the argument may be tried as
            // a test command.
            return (false);
        }

        // TurnArgumentIntoTestCommand
        //
        // pares input string for one or two params in addition to the command itself
        bool TurnArgumentIntoTestCommand(string szArgument, out TESTCOMMAND TestCommand)
        {
            TESTCOMMAND tc = new TESTCOMMAND();
            // The out parameter is assigned before any early return. On rejection the caller still
            // receives an empty command and must not add it.
            TestCommand = tc;
            // An argument without colons becomes a command with no params. "cmd:a:b" gives command
            // "cmd" with params "a" and "b".
            string[] szsOut = szArgument.Split(':');
            if (szsOut.Length == 0)
                return (false);

            // The worrying case is that they have filenames delimited by colon
            if (szsOut.Length > (TESTCOMMAND.g_iMaxCommandParams + 1))
                return (false);
            
            // Assuming colon, our syntax is either 
            // parameter (shooty)
            // parameter:param1
            // parameter:param1:param2
            if (szsOut.Length >= 1)
                tc.szCommand = szsOut[0];

            // There are an arbitrary number of params
            for (int i = 1; i < szsOut.Length; i++)
                tc.szParam[i - 1] = szsOut[i];

            TestCommand = tc;
            return (true);
        }

        // read commands from the settings file ("DefaultSettings.txt" in the output directory unless the command line names another),
        // or from the command line if that file does not exist.
        //
        // NOTE:  It is easy to modify the command line to reference other files.  Have fun!
        [Conditional ("DEBUG")]
        void ActuallyReadTheFile(string[] szCommandLineArgs)
        {
            // This method is Conditional on DEBUG, so calls to it are removed from other builds.
            // An empty file name from the command line falls back to the default settings file.
            string szFilename = HELPER.FindParamValueFromCommandLine(szCommandLineArgs, g_szSettingsFilenameParam);
            string[] szLines;

            if (szFilename == "")
                szFilename = g_szDefaultSettingsFilename;

            // If we have a file to parse, pass its lines to the tester, otherwise, pass the command line arguments
            if (File.Exists(szFilename))
                szLines = HELPER.ReadAllLines(szFilename);
            else
                szLines = szCommandLineArgs;

            // Each line is tried as a known setting first and as a test command only otherwise, so
            // setting lines never land in the command list. Lines with too many colons are
            // dropped.
            for (int i = 0; i < szLines.Length; i++)
            {
                TESTCOMMAND tc;

                // Check to see if the line in question has something we expect..
                if (CheckAnArgForKnownValue(szLines[i]))
                    continue;
 
                //...or some other test type we know
                if (TurnArgumentIntoTestCommand(szLines[i], out tc))
                    m_TestCommandList.Add(tc);
            }
        }

        //=========================================================================================================================================
        // ParseAndStoreCommandLineParams
        // 
        // Read the settings file (or the command line) into the PARAM structure and the test command list
        // weird to have an initialize function, but I don't want the static storage going on while I'm also WANTING to initialize the thing
        public void ParseAndStoreCommandLineParams(string[] szCommandLineArgs)
        {
            ActuallyReadTheFile(szCommandLineArgs);
            m_bInitialized = true;
        }

        public List<TESTCOMMAND> GetTestCommandList()
        {
            // Returns the live list rather than a copy, so changes made by the caller show up
            // here.
            return (m_TestCommandList);
        }

        public PARAMS GetTestParams()
        {
            // Returns the live object, so changes made by the caller alter the stored settings.
            return (m_CommandLineParams);
        }
    }
}
