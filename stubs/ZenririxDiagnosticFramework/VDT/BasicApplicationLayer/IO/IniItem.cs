// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses).
namespace VDT.BasicApplicationLayer.IO
{
    /// <summary>
    /// One key=value line of an INI section.
    /// </summary>
    public class IniItem
    {
        public IniItem()
        {
        }

        public IniItem(string strKey, string strValue)
        {
            Key = strKey;
            Value = strValue;
        }

        public string Key { get; set; } = "";

        public string Value { get; set; } = "";
    }
}
