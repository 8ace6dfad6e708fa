// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: no licence is ever accepted, no feature is granted).
using System;
using System.Collections.Generic;

namespace VDT.BasicApplicationLayer.Security
{
    /// <summary>
    /// Licence rights. No licence exists and none is ever accepted: every Access... check
    /// answers false, the list of licence files is empty, an import is refused, and expiry
    /// checks treat the system time as not valid. The program runs in its default mode.
    /// </summary>
    public class SecurityManager
    {
        private static string strUserMailAdr = "";

        /// <summary>
        /// E-mail address of the user (a licence is tied to it); empty until set.
        /// </summary>
        public string UserMailAdr
        {
            get { return strUserMailAdr; }
            set { strUserMailAdr = value ?? ""; }
        }

        /// <summary>
        /// Imported licence files with their expiry (DateTime(0) = none); always empty.
        /// </summary>
        public Dictionary<string, DateTime> ALCFiles
        {
            get { return new Dictionary<string, DateTime>(); }
        }

        /// <summary>
        /// Whether the system time can be trusted for expiry checks; never, without a licence.
        /// </summary>
        public bool SystemTimeIsValid
        {
            get { return false; }
        }

        /// <summary>
        /// The default mode shows some reset functions without their right; with no licence it is
        /// never on, so every function goes through its access check.
        /// </summary>
        public bool IsDefaultMode
        {
            get { return false; }
        }

        public bool ServerMode
        {
            get { return false; }
        }

        public bool IsZenririxDeveloper
        {
            get { return false; }
        }

        public bool AccessFeature(ALADINMainFeatures feature)
        {
            return false;
        }

        public bool AccessFeature(ALADINServiceFeatures feature)
        {
            return false;
        }

        public bool AccessFeatures(ALADINSpecialServices service)
        {
            return false;
        }

        public bool AccessResetService(int iResetFunctionId)
        {
            return false;
        }

        public bool AccessTIMService()
        {
            return false;
        }

        public bool AccessEOLService()
        {
            return false;
        }

        public bool AccessSPconfigurationService()
        {
            return false;
        }

        /// <summary>
        /// Refuses the import: no licence file is accepted. Returns false.
        /// </summary>
        public bool ImportALCFile(string strFilename)
        {
            return false;
        }
    }
}
