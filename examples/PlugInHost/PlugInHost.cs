// Example: the host's part for CallaRel's plug-in descriptors (CallaRel.PlugIns.*PlugIn), whose host program is not part of this repository.
using System;
using System.Windows;
using System.Windows.Controls;
using CallaRel.PlugIns;
using VDT.ApplicationFramework;

namespace PlugInHost
{
    /// <summary>
    /// A plug-in host: hands itself to each descriptor, initializes it and shows its page in a
    /// window of its own; closing the window disposes the descriptor.
    /// </summary>
    public class ExampleHost : IPluginHost
    {
        [STAThread]
        public static void Main()
        {
            Application objApplication = new Application();
            ExampleHost objHost = new ExampleHost();
            foreach (IPlugin objPlugin in new IPlugin[] { new VDTEventListMakerPlugIn(), new VDTFlowDocumentPlugIn(), new VDTLoggerPlugIn() })
            {
                objPlugin.Host = objHost;
                objPlugin.Initialize();
                Frame objFrame = new Frame();
                objFrame.Navigate(objPlugin.MainInterface);
                Window objWindow = new Window { Title = objPlugin.Name, Content = objFrame };
                objWindow.Closed += (sender, e) => objPlugin.Dispose();
                objWindow.Show();
            }
            objApplication.Run();
        }
    }
}
