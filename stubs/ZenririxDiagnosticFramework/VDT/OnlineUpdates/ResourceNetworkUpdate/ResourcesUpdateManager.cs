// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: there is no update server, no update is ever found or installed).
namespace VDT.OnlineUpdates.ResourceNetworkUpdate
{
    /// <summary>
    /// Updates of the program's resources (help, descriptions, data sets) from the maker's network.
    /// The stand-in reaches no server: a search finds no update and nothing leaves the machine.
    /// </summary>
    public class ResourcesUpdateManager
    {
        /// <summary>
        /// Searches for resource updates. There is no update server, so none is found.
        /// </summary>
        public void CheckForUpdates()
        {
        }

        /// <summary>
        /// Installs a resource update package chosen by the user. Its format is the maker's and
        /// unknown here, so the file is left alone and nothing is installed.
        /// </summary>
        /// <param name="strFilename">The package file</param>
        public void InstallFile(string strFilename)
        {
        }
    }
}
