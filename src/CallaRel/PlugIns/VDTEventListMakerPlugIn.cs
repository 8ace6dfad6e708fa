using System.Collections.Generic;
using System.Windows.Controls;
using VDT.ApplicationFramework;

namespace CallaRel.PlugIns
{
    /// <summary>
    /// Descriptor that registers the event list maker page with the plug-in host. The page is
    /// created once, together with this descriptor, and MainInterface always hands back that same
    /// instance.
    /// </summary>
    public class VDTEventListMakerPlugIn : IPlugin
    {

        #region IPlugIn Members
        IPluginHost myHost;
        private string myName = "Event List maker";
        private string myDescription = "Simple Event List Maker";
        /// <summary>
        /// Built when the descriptor is constructed, so every caller of MainInterface shares this
        /// one page and its state.
        /// </summary>
        private VDTPage myMainInterface = new VDTEventListMaker();

        public void Restart()
        {
            new VDTEventListMaker();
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
