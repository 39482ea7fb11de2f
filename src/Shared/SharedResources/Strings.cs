/*
 * Maps fixed string names to English display texts held in one static dictionary. Each public
 * property passes its own name to Get, which forwards it to GetEngByName, and that method looks
 * the name up in the table. A name absent from the table is returned as it is, so a missing entry
 * shows up in messages as its raw name rather than as an error. The table is filled once, when the
 * type is first used, and is only read afterwards.
 */
using System.Collections.Generic;

namespace Brarenix.Musketeer.Shared.SharedResources.Resources
{
    /// <summary>
    /// The texts the server writes into messages and events. The server speaks English; GetEngByName gives the English
    /// text of a name whatever the language, as the messages store both.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// Keys are matched by the default string comparer, so case and underscores must match
        /// exactly: "strCard" finds "Card" but "strcard" does not. A duplicate key in this
        /// initializer makes Add throw while the type initializes, after which every member of
        /// Strings fails with TypeInitializationException.
        /// </summary>
        private static readonly Dictionary<string, string> dctEnglish = new Dictionary<string, string>
        {
            { "strCommunicationProblems", "Communication problems" },
            { "strCommunication_was_established", "Communication was established" },
            { "strAntipassbackForgiveManually", "Anti-passback forgiven manually" },
            { "strCard", "Card" },
            { "strComplete", "Complete" },
            { "strDoor", "Door" },
            { "strDownload", "Download" },
            { "strFailed", "Failed" },
            { "strFinish", "Finish" },
            { "strFireInputAlarm", "Fire input alarm" },
            { "strFirmware_update", "Firmware update" },
            { "strGlobalAntipassbacks", "Global anti-passbacks" },
            { "strHASPNotInserted", "HASP key not inserted" },
            { "strHolidays", "Holidays" },
            { "strInputGroups", "Input groups" },
            { "strInputManual", "Input manual" },
            { "strInputs", "Inputs" },
            { "strLinks", "Links" },
            { "strManualOperation", "Manual operation" },
            { "strManual_snapshot", "Manual snapshot" },
            { "strNetworkInactive", "Network inactive" },
            { "strOpen_all_Outputs_of_selected_Output_group", "Open all outputs of selected output group" },
            { "strOutputGroups", "Output groups" },
            { "strPINCode", "PIN code" },
            { "strPanel", "Panel" },
            { "strPanelEventFilter", "Panel event filter" },
            { "strPassword", "Password" },
            { "strReader", "Reader" },
            { "strReaderManual", "Reader manual" },
            { "strReupload_all_events_from_panel_memory", "Re-upload all events from panel memory" },
            { "strSave_current_snapshot", "Save current snapshot" },
            { "strServer", "Server" },
            { "strSounderManual", "Sounder manual" },
            { "strStart", "Start" },
            { "strStarted", "Started" },
            { "strTimeZone", "Time zone" },
            { "strUnknown", "Unknown" },
            { "strUser", "User" },
            { "strViTraxServer", "ViTrax server" },
            { "strWrongCode", "Wrong code" },
        };

        /// <summary>
        /// Every property below goes through this one method, so changing the lookup here changes
        /// every text at once.
        /// </summary>
        private static string Get(string name)
        {
            return GetEngByName(name);
        }

        /// <summary>The English text of the string named <paramref name="name"/>, or the name when there is none.</summary>
        public static string GetEngByName(string name)
        {
            string s;
            // TryGetValue leaves s null on a miss, so the fallback returns the name itself; for
            // example "strFoo" yields "strFoo". A null name is not caught here and makes the
            // dictionary throw ArgumentNullException.
            return dctEnglish.TryGetValue(name, out s) ? s : name;
        }

        /// <summary>
        /// Each property repeats its own name as a string literal. The literal, not the property
        /// name, is what gets looked up, so a typo in it silently yields that typo as the text.
        /// Nothing is cached: every read performs one dictionary lookup.
        /// </summary>
        public static string strAntipassbackForgiveManually { get { return Get("strAntipassbackForgiveManually"); } }
        public static string strCommunicationProblems { get { return Get("strCommunicationProblems"); } }
        public static string strCommunication_was_established { get { return Get("strCommunication_was_established"); } }
        public static string strCard { get { return Get("strCard"); } }
        public static string strComplete { get { return Get("strComplete"); } }
        public static string strDoor { get { return Get("strDoor"); } }
        public static string strDownload { get { return Get("strDownload"); } }
        public static string strFailed { get { return Get("strFailed"); } }
        public static string strFinish { get { return Get("strFinish"); } }
        public static string strFireInputAlarm { get { return Get("strFireInputAlarm"); } }
        public static string strFirmware_update { get { return Get("strFirmware_update"); } }
        public static string strGlobalAntipassbacks { get { return Get("strGlobalAntipassbacks"); } }
        public static string strHASPNotInserted { get { return Get("strHASPNotInserted"); } }
        public static string strHolidays { get { return Get("strHolidays"); } }
        public static string strInputGroups { get { return Get("strInputGroups"); } }
        public static string strInputManual { get { return Get("strInputManual"); } }
        public static string strInputs { get { return Get("strInputs"); } }
        public static string strLinks { get { return Get("strLinks"); } }
        public static string strManualOperation { get { return Get("strManualOperation"); } }
        public static string strManual_snapshot { get { return Get("strManual_snapshot"); } }
        public static string strNetworkInactive { get { return Get("strNetworkInactive"); } }
        /// <summary>
        /// The long name is matched whole, underscores included, against its key, which maps to a
        /// sentence with lower-case words, so a caller sees "Open all outputs of selected output
        /// group".
        /// </summary>
        public static string strOpen_all_Outputs_of_selected_Output_group { get { return Get("strOpen_all_Outputs_of_selected_Output_group"); } }
        public static string strOutputGroups { get { return Get("strOutputGroups"); } }
        public static string strPINCode { get { return Get("strPINCode"); } }
        public static string strPanel { get { return Get("strPanel"); } }
        public static string strPanelEventFilter { get { return Get("strPanelEventFilter"); } }
        public static string strPassword { get { return Get("strPassword"); } }
        public static string strReader { get { return Get("strReader"); } }
        public static string strReaderManual { get { return Get("strReaderManual"); } }
        public static string strReupload_all_events_from_panel_memory { get { return Get("strReupload_all_events_from_panel_memory"); } }
        public static string strSave_current_snapshot { get { return Get("strSave_current_snapshot"); } }
        public static string strServer { get { return Get("strServer"); } }
        public static string strSounderManual { get { return Get("strSounderManual"); } }
        public static string strStart { get { return Get("strStart"); } }
        public static string strStarted { get { return Get("strStarted"); } }
        public static string strTimeZone { get { return Get("strTimeZone"); } }
        public static string strUnknown { get { return Get("strUnknown"); } }
        public static string strUser { get { return Get("strUser"); } }
        public static string strViTraxServer { get { return Get("strViTraxServer"); } }
        /// <summary>
        /// Nothing checks that every property has a table entry or that every entry has a property.
        /// The two lists are kept in step by hand, and their order does not have to match.
        /// </summary>
        public static string strWrongCode { get { return Get("strWrongCode"); } }
    }
}
