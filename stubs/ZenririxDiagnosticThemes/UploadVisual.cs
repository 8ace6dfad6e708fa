// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Message list of the upload and single hex file pages, with the communication state.
    /// The stand-in has no upload animation; the state is only kept.
    /// </summary>
    public class UploadVisual : NewsTicker
    {
        /// <summary>
        /// Gets or sets the communication state shown by the visual.
        /// </summary>
        public CommunicationVisualStates CommunicationVisualState { get; set; }
    }
}
