using System.Collections.Generic;
using System.Windows.Controls;
using VDT.ApplicationFramework;

namespace CallaRel.PlugIns
{
    /// <summary>
    /// Descriptor that registers the event list maker page with the plug-in host. The page is
    /// created together with this descriptor and again on Restart, and MainInterface hands back
    /// the current instance.
    /// </summary>
    public class VDTEventListMakerPlugIn : IPlugin
    {

        #region IPlugIn Members
        IPluginHost myHost;
        private string myName = "Event List maker";
        private string myDescription = "Simple Event List Maker";
        /// <summary>
        /// Built when the descriptor is constructed and rebuilt by Restart, so every caller of MainInterface shares this
        /// one page and its state.
        /// </summary>
        private VDTPage myMainInterface = new VDTEventListMaker();

        public void Restart()
        {
            myMainInterface = new VDTEventListMaker();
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
