// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): tree node of an .ecu file.
using System.Windows.Controls;

namespace VDT.DiagnosticLayer.ECUFile
{
    /// <summary>
    /// Tree node of an .ecu file: shows ShortFilename and keeps the full Filename.
    /// </summary>
    public class ECUFileTreeViewItem : TreeViewItem
    {
        private string strShortFilename = "";

        /// <summary>Full path of the file.</summary>
        public string Filename { get; set; } = "";

        /// <summary>The shown name.</summary>
        public string ShortFilename
        {
            get { return strShortFilename; }
            set
            {
                strShortFilename = value;
                Header = value;
            }
        }
    }
}
