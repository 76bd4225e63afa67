/*
 * Holds process-wide static switches and file names that the UI reads when it lays itself out.
 * EventControl, for one, checks ColumnView to pick its layout and HideOptions to collapse its
 * delay and repetition fields. Each property is a plain get/set over a private static field. A
 * change therefore shows only when a control next reads the value, for example through
 * EventControl.UpdateView.
 */
using System.Collections.Generic;

namespace Voicehandler
{
    static class ApplicationSettings
    {
        // True if the main control should be in two columns. Just a quick way to make the tool 
        // easier to manage for non-admin users.
        static bool mbColumsView = false;
        public static bool ColumnView
        {
            get { return mbColumsView; }
            set { mbColumsView = value; }
        }

        /// <summary>
        /// EventControl reads this only in its one-column layout. The two-column layout shows every
        /// option field whatever this holds.
        /// </summary>
        static bool mbHideOptions = false;
        public static bool HideOptions
        {
            get { return mbHideOptions; }
            set { mbHideOptions = value; }
        }

        static bool mbDisableLocalId = false;
        public static bool DisableLocalId
        {
            get { return mbDisableLocalId; }
            set { mbDisableLocalId = value; }
        }

        static string msFileName;
        public static string FileName
        {
            get { return msFileName; }
            set { msFileName = value; }
        }

        static bool mbEventOnly = false;
        public static bool EventOnly
        {
            get { return mbEventOnly; }
            set { mbEventOnly = value; }
        }

        static bool mbVoiceOnly = false;
        public static bool VoiceOnly
        {
            get { return mbVoiceOnly; }
            set { mbVoiceOnly = value; }
        }

        static string msGlobalEventFile;
        public static string GlobalEventFile
        {
            get { return msGlobalEventFile; }
            set { msGlobalEventFile = value; }
        }

        static string msGlobalVoiceFile;
        public static string GlobalVoiceFile
        {
            get { return msGlobalVoiceFile; }
            set { msGlobalVoiceFile = value; }
        }

        /// <summary>
        /// One public mutable list shared by every caller. It starts empty and nothing here fills
        /// it.
        /// </summary>
        public static List<string> OutputTypes = new List<string>();
    }
}
