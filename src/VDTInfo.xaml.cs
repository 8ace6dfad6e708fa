using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Forms;
using Microsoft.Win32;
using VDT.ApplicationFramework;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer.ApplicationInformation;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.BasicApplicationLayer.Security;
using VDT.OnlineUpdates.ResourceNetworkUpdate;

namespace CallaRel.Pages
{
	/// <summary>
	/// Interaction logic for VDTInfo.xaml
	/// </summary>
	public partial class VDTInfo : VDTPage
	{
		/// <summary>
		/// application informations
		/// </summary>
		private CApplicationInformation appInfo;

		private BackgroundWorker registryScanner;

		private BackgroundWorker smartCaseVersionWorker;

		/// <summary>
		/// constructor
		/// </summary>
		public VDTInfo()
		{
			InitializeComponent();
			appInfo = new CApplicationInformation();
			// Starts in the constructor, so the version lookup can run while the page is still
			// loading.
			checkSmartCaseVersion();
		}

		#region Events
		/// <summary>
		/// page loaded event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void VDTPage_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			TXTmanufacturer.Text = appInfo.ApplicationCompanyName;
			// A beta build gets " Beta" after the version, e.g. "Name Version: 1.2 Beta".
			if (appInfo.IsBetaVersion)
				TXTproduct.Text = appInfo.ApplicationName + " Version: " + appInfo.ApplicationVersion + " Beta";
			else
				TXTproduct.Text = appInfo.ApplicationName + " Version: " + appInfo.ApplicationVersion;
			TXTcopyright.Text = appInfo.ApplicationCopyright;

			// Each load starts a fresh scan, so the list is rebuilt every time the page is shown.
			ScanRegistry();

			// The resource upgrade section is shown only when the security manager grants the
			// network feature.
			if (objSecurityManager.AccessFeatures(ALADINSpecialServices.VDTEnableNetwork))
			{
				ResourceUpgrades.Visibility = System.Windows.Visibility.Visible;
			}
			else
				ResourceUpgrades.Visibility = System.Windows.Visibility.Collapsed;
		}
		#endregion Events

		#region Registry Scanner
		/// <summary>
		/// a background worker that scan for installed VDTs
		/// results been written to the listbox
		/// </summary>
		private void ScanRegistry()
		{
			// Empties the list right away so old entries do not stay visible while the new scan
			// runs.
			InstalledList.Items.Clear();

			registryScanner = new BackgroundWorker();
			registryScanner.DoWork += new DoWorkEventHandler(registryScanner_DoWork);
			registryScanner.RunWorkerCompleted += new RunWorkerCompletedEventHandler(registryScanner_RunWorkerCompleted);
			registryScanner.RunWorkerAsync();
		}

		/// <summary>
		/// Registry Scanner Background worker completed
		/// -> fill the items to the listbox
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void registryScanner_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			try
			{
				InstalledList.Items.Clear();
				// If the scan failed before setting e.Result, the cast gives null and the foreach
				// throws. The catch then logs it and leaves the list empty.
				foreach (string x in e.Result as List<string>)
				{
					InstalledList.Items.Add(x);
				}
			}
			catch (Exception ex)
			{
				objLogger.Log(ex);
				InstalledList.Items.Clear();
			}
		}

		/// <summary>
		/// start the Registry Scanner background worker
		/// -> search for all "CallaRel" and write them into an string list
		/// -> return the list of all String (see: e.Result)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void registryScanner_DoWork(object sender, DoWorkEventArgs e)
		{
            try
            {
                List<string> installedUD = new List<string>();

                // Reads the machine-wide uninstall key, which has one subkey per installed
                // program.
                foreach (string x in Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall").GetSubKeyNames())
                {
                    // Each subkey has its own try, so one unreadable entry is logged and skipped
                    // without stopping the scan.
                    try
                    {
                        RegistryKey subkey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + x);
                        string publisher = (string)subkey.GetValue("Publisher");
                        string version = (string)subkey.GetValue("DisplayVersion");
                        string name = (string)subkey.GetValue("DisplayName");
                        string uninstall = (string)subkey.GetValue("UninstallString");
                        if (publisher != null)
                        {
                            // A publisher matches if it contains "callarel", or if it contains both
                            // "zenririx" and "turbo". The comparison ignores case and surrounding
                            // spaces.
                            if ((publisher.Trim().ToLower().Contains("callarel")) || ((publisher.Trim().ToLower().Contains("zenririx")) && (publisher.Trim().ToLower().Contains("turbo"))))
                            {
                                // The list text is the display name and version, each followed by
                                // two spaces. For example "Tool" and "1.2" give "Tool  1.2  ".
                                installedUD.Add(name + "  " + version + "  ");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        objLogger.Log(ex);
                    }
                }
                // Set only after all subkeys are read. If opening the uninstall key fails,
                // e.Result stays unset.
                e.Result = installedUD;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
		}
		#endregion Registry Scanner

		#region SmartCase Info
		private void checkSmartCaseVersion()
		{
			smartCaseVersionWorker = new BackgroundWorker();
			smartCaseVersionWorker.DoWork += new DoWorkEventHandler(checkSmartCaseVersion_DoWork);
			smartCaseVersionWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(checkSmartCaseVersion_Completed);
			smartCaseVersionWorker.RunWorkerAsync();
		}

		private void checkSmartCaseVersion_DoWork(object sender, DoWorkEventArgs e)
		{
			Communication objCommunication = new Communication();
			// Writes the shared field on the worker thread. The completion handler reads it only
			// after this method returns.
			smartCase = objCommunication.GetSmartCaseVersionInfo();
		}

		private void checkSmartCaseVersion_Completed(object sender, RunWorkerCompletedEventArgs e)
		{
			// An empty string, which is also the field's starting value, hides the version grid.
			if(smartCase != "")
			{
				SmartCaseVersion_Text.Text = smartCase;
				SmartCaseVersion_Grid.Visibility = System.Windows.Visibility.Visible; 
			}
			else
			{
				SmartCaseVersion_Grid.Visibility = System.Windows.Visibility.Collapsed;
			}
		}

		#endregion

		#region ResourceUpgrades
		private void ButtonCheckSources_Click(object sender, System.Windows.RoutedEventArgs e)
		{
            try
            {
                // FindResource throws if the key is missing, and the as cast gives null for a
                // different type. In both cases the exception is logged.
                ResourcesUpdateManager objass = this.FindResource("TheUpdateManager") as ResourcesUpdateManager;
                objass.CheckForUpdates();
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
		}

		private void ButtonInstallFile_Click(object sender, System.Windows.RoutedEventArgs e)
		{
            try
            {
                ResourcesUpdateManager objass = this.FindResource("TheUpdateManager") as ResourcesUpdateManager;

                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
                // The file is installed only when the user confirms the dialog with OK.
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    objass.InstallFile(dlg.FileName);
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
		}
		#endregion ResourceUpgrades

		/// <summary>
		/// Filled by the version worker and read by its completion handler. It starts empty so the
		/// grid stays hidden until a value arrives.
		/// </summary>
		private string smartCase = "";
	}
}
