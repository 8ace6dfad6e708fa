using VDT.ApplicationFramework;
using System.Windows.Controls;

namespace CallaRel.PlugIns
{
    /// <summary>
    /// Descriptor that registers the logger page with the plug-in host. The page is built once with
    /// this descriptor, and MainInterface always returns it.
    /// </summary>
    public class VDTLoggerPlugIn : IPlugin
    {

        #region IPlugIn Members
        IPluginHost myHost;
        private string myName = "Logger";
        private string myDescription = "Simple Logger";
        /// <summary>
        /// Created at descriptor construction, so every caller of MainInterface shares this page
        /// and its loaded file list.
        /// </summary>
        private VDTPage myMainInterface = new VDTLogger();

        public void Restart()
        {
            new VDTLogger();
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
