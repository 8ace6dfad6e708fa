// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses).
namespace VDT.BasicApplicationLayer.Defines
{
    /// <summary>
    /// Marker values for "error" and "not available" that readers and converters return in place
    /// of a real value.
    /// </summary>
    public static class Constants
    {
        /// <summary>Integer result of a failed conversion or read.</summary>
        public const int i32Error = int.MinValue;

        /// <summary>Integer result when no value is available (e.g. an empty text).</summary>
        public const int i32NotAvailable = int.MinValue + 1;

        /// <summary>Double value marking "not available".</summary>
        public const double dNotAvailable = double.MinValue;

        /// <summary>Text result of a failed read.</summary>
        public const string strError = "#Error#";

        /// <summary>Text shown when no value is available.</summary>
        public const string strNotAvailable = "n.a.";
    }
}
