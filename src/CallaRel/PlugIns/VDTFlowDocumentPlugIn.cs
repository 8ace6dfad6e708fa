using VDT.ApplicationFramework;
using System.Windows.Controls;

namespace CallaRel.PlugIns
{
    /// <summary>
    /// Descriptor that registers the flow document page with the plug-in host. The page is
    /// created with the descriptor and again on Restart, and MainInterface returns the current one.
    /// </summary>
    public class VDTFlowDocumentPlugIn : IPlugin
    {

        #region IPlugIn Members
        IPluginHost myHost;
        private string myName = "Flow document";
        private string myDescription = "Simple flow document";
        /// <summary>
        /// Constructed together with the descriptor and again by Restart, so the host receives the
        /// current page.
        /// </summary>
        private VDTPage myMainInterface = new VDTFlowDocument();

        public void Restart()
        {
            myMainInterface = new VDTFlowDocument();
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
