// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: plays the chosen .wav file or the system sound).
using System;
using System.IO;
using System.Media;
using VDT.BasicApplicationLayer.IO.Logging;

namespace VDT.BasicApplicationLayer.Sound
{
    /// <summary>
    /// Sounds of the program.
    /// </summary>
    public static class PlaySounds
    {
        /// <summary>
        /// Plays the information sound: the user's sound file from the settings when one is set
        /// and exists, else the system's "asterisk" sound. Never throws.
        /// </summary>
        public static void PlayInform()
        {
            try
            {
                string strFile = Settings.Settings.Instance.AllSettings.ApplicationSets.IndividualSoundFile;
                if (!string.IsNullOrEmpty(strFile) && File.Exists(strFile))
                {
                    using (SoundPlayer player = new SoundPlayer(strFile))
                    {
                        player.Play();
                    }
                }
                else
                {
                    SystemSounds.Asterisk.Play();
                }
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }
    }
}
