// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses).
using System;

namespace VDT.BasicApplicationLayer.Security
{
    /// <summary>
    /// Content of an ALC licence file: the user it was made for and its expiry
    /// (DateTime(0) means no expiry).
    /// </summary>
    public class SecurityFileContent
    {
        public string UserMailAdr { get; set; } = "";

        public DateTime ExpireDate { get; set; } = new DateTime(0);
    }
}
