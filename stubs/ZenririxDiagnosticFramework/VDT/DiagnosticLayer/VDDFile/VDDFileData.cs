// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): the content of a data-set description (VDD) file.
using System.Collections.Generic;

namespace VDT.DiagnosticLayer.VDDFile
{
    /// <summary>
    /// The variables of a VDD file. DataIsOK is false (and the list empty) when no file for the
    /// software was found or the file was not valid.
    /// </summary>
    public class VDDFileData
    {
        public VDDFileData()
        {
            VDDDataList = new List<VDDFileEntrie>();
        }

        public bool DataIsOK { get; set; }

        public List<VDDFileEntrie> VDDDataList { get; set; }
    }
}
