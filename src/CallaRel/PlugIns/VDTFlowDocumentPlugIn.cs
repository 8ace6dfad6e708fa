using VDT.ApplicationFramework;
using System.Windows.Controls;

namespace CallaRel.PlugIns
{
    /// <summary>
    /// Descriptor that registers the flow document page with the plug-in host. A single page is
    /// created with the descriptor, and MainInterface always returns that same instance.
    /// </summary>
    public class VDTFlowDocumentPlugIn : IPlugin
    {

        #region IPlugIn Members
        IPluginHost myHost;
        private string myName = "Flow document";
        private string myDescription = "Simple flow document";
        /// <summary>
        /// Constructed together with the descriptor, so the host always receives this one page.
        /// </summary>
        private VDTPage myMainInterface = new VDTFlowDocument();

        public void Restart()
        {
            new VDTFlowDocument();
        }


        public string Description
        {
            get
            {
                return myDescription;
            }
        }

        public IPluginHost Host
        {
            get
            {
                return myHost;
            }

            set
            {
                myHost = value;
            }
        }

        public string Name
        {
            get
            {
                return myName;
            }
        }

        public VDTPage MainInterface
        {
            get
            {
                return myMainInterface;
            }
        }

        public void Initialize()
        { }

        public void Dispose()
        { }
        #endregion
    }
}
