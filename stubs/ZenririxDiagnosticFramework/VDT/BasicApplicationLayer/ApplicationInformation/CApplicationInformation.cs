// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: name, version and folders of the running program).
using System;
using System.IO;
using System.Reflection;

namespace VDT.BasicApplicationLayer.ApplicationInformation
{
    /// <summary>
    /// Information about the running program, read from its entry assembly's attributes.
    /// </summary>
    public class CApplicationInformation
    {
        private readonly Assembly objAssembly;

        public CApplicationInformation()
        {
            objAssembly = Assembly.GetEntryAssembly() ?? typeof(CApplicationInformation).Assembly;
        }

        /// <summary>
        /// Product name (AssemblyProduct, else AssemblyTitle, else the assembly name).
        /// </summary>
        public string ApplicationName
        {
            get
            {
                AssemblyProductAttribute product = GetAttribute<AssemblyProductAttribute>();
                if (product != null && !string.IsNullOrEmpty(product.Product))
                {
                    return product.Product;
                }
                AssemblyTitleAttribute title = GetAttribute<AssemblyTitleAttribute>();
                if (title != null && !string.IsNullOrEmpty(title.Title))
                {
                    return title.Title;
                }
                return objAssembly.GetName().Name;
            }
        }

        /// <summary>
        /// Version as "major.minor.build" (the file version when set, else the assembly version).
        /// </summary>
        public string ApplicationVersion
        {
            get
            {
                Version version = objAssembly.GetName().Version;
                AssemblyFileVersionAttribute fileVersion = GetAttribute<AssemblyFileVersionAttribute>();
                Version parsed;
                if (fileVersion != null && Version.TryParse(fileVersion.Version, out parsed))
                {
                    version = parsed;
                }
                if (version == null)
                {
                    return "0.0.0";
                }
                return version.ToString(version.Build >= 0 ? 3 : 2);
            }
        }

        /// <summary>
        /// Whether this is a beta build: its informational version has a pre-release suffix
        /// (e.g. "1.2.3-beta").
        /// </summary>
        public bool IsBetaVersion
        {
            get
            {
                AssemblyInformationalVersionAttribute info = GetAttribute<AssemblyInformationalVersionAttribute>();
                return info != null && info.InformationalVersion != null && info.InformationalVersion.IndexOf("beta", StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        public string ApplicationCopyright
        {
            get
            {
                AssemblyCopyrightAttribute copyright = GetAttribute<AssemblyCopyrightAttribute>();
                return copyright != null ? copyright.Copyright : "";
            }
        }

        public string ApplicationCompanyName
        {
            get
            {
                AssemblyCompanyAttribute company = GetAttribute<AssemblyCompanyAttribute>();
                return company != null ? company.Company : "";
            }
        }

        /// <summary>
        /// The signed-in user ("DOMAIN\user" on a domain, else the user name).
        /// </summary>
        public string ApplicationCurrentUser
        {
            get
            {
                string strDomain = Environment.UserDomainName;
                string strUser = Environment.UserName;
                if (!string.IsNullOrEmpty(strDomain) && !string.Equals(strDomain, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                {
                    return strDomain + "\\" + strUser;
                }
                return strUser;
            }
        }

        /// <summary>
        /// Folder above the program's folder: the help and description files lie below it in
        /// "&lt;program folder name&gt;\Resources\...".
        /// </summary>
        public string ProgramFilesPathFixResources
        {
            get
            {
                string strProgramFolder = Path.GetDirectoryName(objAssembly.Location) ?? AppDomain.CurrentDomain.BaseDirectory;
                DirectoryInfo parent = Directory.GetParent(strProgramFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                return parent != null ? parent.FullName : strProgramFolder;
            }
        }

        private T GetAttribute<T>() where T : Attribute
        {
            object[] attributes = objAssembly.GetCustomAttributes(typeof(T), false);
            return attributes.Length > 0 ? (T)attributes[0] : null;
        }
    }
}
