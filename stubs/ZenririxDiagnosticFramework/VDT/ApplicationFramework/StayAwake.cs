// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework: keeps Windows from sleeping while the program runs.
using System;
using System.Runtime.InteropServices;

namespace VDT.ApplicationFramework
{
    /// <summary>
    /// Keeps the system and the display awake while the program runs (a download or upload must not
    /// be cut off by standby), through SetThreadExecutionState of kernel32.
    /// </summary>
    public static class StayAwake
    {
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// Asks Windows to keep the system and the display on until Clear is called. The request
        /// belongs to the calling thread, so it is made from the UI thread.
        /// </summary>
        public static void SetStayAwake()
        {
            SetState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED);
        }

        /// <summary>
        /// Lets Windows sleep again.
        /// </summary>
        public static void Clear()
        {
            SetState(ES_CONTINUOUS);
        }

        private static void SetState(uint uiFlags)
        {
            try
            {
                SetThreadExecutionState(uiFlags);
            }
            catch (DllNotFoundException)
            {
                // Not on Windows: there is no such power request to make.
            }
            catch (EntryPointNotFoundException)
            {
            }
        }
    }
}
