// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: the program's fixed folders).
using System;
using System.IO;
using System.Reflection;

namespace VDT.BasicApplicationLayer.IO
{
    /// <summary>
    /// Fixed folders of the installation: the shipped software and loader hex files next to
    /// the program (Resources\Software, Resources\Loader), the ones added later in the common
    /// application data (%ProgramData%\CallaRel\Software, \Loader), and the troubleshooting
    /// descriptions (Resources\Desc\TroubleShooting).
    /// </summary>
    public class FileNameMapping
    {
        private static readonly FileNameMapping objInstance = new FileNameMapping();

        private FileNameMapping()
        {
        }

        public static FileNameMapping Instance
        {
            get { return objInstance; }
        }

        public string PathProgFilesSoftware
        {
            get { return Path.Combine(ProgramFolder, "Resources", "Software"); }
        }

        public string PathProgFilesLoader
        {
            get { return Path.Combine(ProgramFolder, "Resources", "Loader"); }
        }

        public string PathProgDataSoftware
        {
            get { return Path.Combine(ProgramDataFolder, "Software"); }
        }

        public string PathProgDataLoader
        {
            get { return Path.Combine(ProgramDataFolder, "Loader"); }
        }

        public string PathDIWATroubleShooting
        {
            get { return Path.Combine(ProgramFolder, "Resources", "Desc", "TroubleShooting"); }
        }

        private static string ProgramFolder
        {
            get
            {
                Assembly assembly = Assembly.GetEntryAssembly() ?? typeof(FileNameMapping).Assembly;
                return Path.GetDirectoryName(assembly.Location) ?? AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        private static string ProgramDataFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CallaRel"); }
        }
    }
}
