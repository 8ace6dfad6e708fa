using VDT.ApplicationFramework;
using System.Windows.Controls;

namespace CallaRel.PlugIns
{
    /// <summary>
    /// Descriptor that registers the logger page with the plug-in host. The page is built with
    /// this descriptor and again on Restart, and MainInterface returns the current one.
    /// </summary>
    public class VDTLoggerPlugIn : IPlugin
    {

        #region IPlugIn Members
        IPluginHost myHost;
        private string myName = "Logger";
        private string myDescription = "Simple Logger";
        /// <summary>
        /// Created at descriptor construction and again by Restart, so every caller of MainInterface
        /// shares the current page and its loaded file list.
        /// </summary>
        private VDTPage myMainInterface = new VDTLogger();

        public void Restart()
        {
            myMainInterface = new VDTLogger();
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
