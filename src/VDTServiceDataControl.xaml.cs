/*
 * A WPF user control that wraps a ServiceDataManager and shows its service data in tabs for
 * customer, service, engine, hybrid, transmission and vehicle. The manager's lists and flags are
 * copied into dependency properties for XAML binding, and later changes arrive through the
 * manager's PropertyChanged event, which also raises this control's DataChanged. Most template,
 * ECU-file and import methods first move keyboard focus or select a tab, then hand the work to the
 * manager. An upload flag and a one-time flag decide when a localized warning tells the user that
 * data not yet read from the ECU cannot be written back. A VIN check shows or hides an inline
 * warning.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VDT.DiagnosticLayer.ECUFile;
using static VDT.DiagnosticLayer.ECUFile.ECUFileData.ECUFileDataUpload;
using VDT.DiagnosticLayer.ServiceData;
using System.Windows.Forms;
using System.Resources;
using VDT.Localization.Resources;
using ZenririxDiagnosticThemes;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaktionslogik für VDTServiceDataControl.xaml
    /// </summary>
    /// 

        public partial class VDTServiceDataControl : System.Windows.Controls.UserControl
        {
            

        #region variables

        /// <summary>
        /// Label prefixes for the lines GetVersions builds. GetMessageTexts replaces only the
        /// attention text, so these labels stay in English.
        /// </summary>
        private string TXTVersionInfoCountries = "Countrieslist: ";
        private string TXTVersionInfoLubricants = "List of lubricants: ";
        private string TXTVersionInfoTyres = "tyre list: ";
        private string TXTVersionInfoApplications = "Applications list: ";
        private string TXTVersionInfoModels = "Vehicles list: ";
        private string TXTVersionInfoFahrzeugÜbersicht = "Vehicles overview list: ";
        // ECUFile
        private string TXTWriteAttention = "Achtung! Die Servicedaten wurden noch nicht aus der ECU gelesen und können daher nicht zurückgeschrieben werden. Durch das Auslesen werden alle vorhandenen Eintragungen überschrieben! Sie können die Änderungen nur als Template abspeichern!";
        /// <summary>
        /// Set to true the first time the attention message is shown. Nothing in this control
        /// resets it, so each control instance shows the message at most once.
        /// </summary>
        private bool UserIsInformedOverWriteDenied;
        /// <summary>
        /// True only while SetServiceDataViaUpload is running, so notifications the manager raises
        /// during an upload do not show the attention message.
        /// </summary>
        private bool UploadInProgress;
        #endregion

        #region control variables

        /// <summary>
        /// Registered without metadata, so its default is null until the constructor assigns the
        /// manager it creates.
        /// </summary>
        public static readonly DependencyProperty ServiceDataObjectProperty = DependencyProperty.Register("ServiceDataObject", typeof(ServiceDataManager), typeof(VDTServiceDataControl));
        public ServiceDataManager ServiceDataObject
        {
            get { return (ServiceDataManager)GetValue(ServiceDataObjectProperty); }

            set { SetValue(ServiceDataObjectProperty, value); }
        }

        /// <summary>
        /// Mirrors the manager's DataReady2Write property; the names differ, and the handler maps
        /// one to the other.
        /// </summary>
        public static readonly DependencyProperty DataReadyToWriteProperty = DependencyProperty.Register("DataReadyToWrite", typeof(bool), typeof(VDTServiceDataControl));
        public bool DataReadyToWrite
        {
            get { return (bool)GetValue(DataReadyToWriteProperty); }

            set { SetValue(DataReadyToWriteProperty, value); }
        }

        /// <summary>
        /// The list properties have a null default and get their values from the manager in the
        /// constructor and in the change handler.
        /// </summary>
        public static readonly DependencyProperty EnginesListProperty = DependencyProperty.Register("EnginesList", typeof(List<string>), typeof(VDTServiceDataControl));
        public List<string> EnginesList
        {
            get { return (List<string>)GetValue(EnginesListProperty); }
            set { SetValue(EnginesListProperty, value); }
        }

        public static readonly DependencyProperty CustomersListProperty = DependencyProperty.Register("CustomersList", typeof(List<string>), typeof(VDTServiceDataControl));
        public List<string> CustomersList
        {
            get { return (List<string>)GetValue(CustomersListProperty); }
            set { SetValue(CustomersListProperty, value); }
        }

        public static readonly DependencyProperty VehiclesListProperty = DependencyProperty.Register("VehiclesList", typeof(List<string>), typeof(VDTServiceDataControl));
        public List<string> VehiclesList
        {
            get { return (List<string>)GetValue(VehiclesListProperty); }
            set { SetValue(VehiclesListProperty, value); }
        }

        public static readonly DependencyProperty TransmissionListProperty = DependencyProperty.Register("TransmissionList", typeof(List<string>), typeof(VDTServiceDataControl));
        public List<string> TransmissionList
        {
            get { return (List<string>)GetValue(TransmissionListProperty); }
            set { SetValue(TransmissionListProperty, value); }
        }

        public static readonly DependencyProperty FullTemplateListProperty = DependencyProperty.Register("FullTemplateList", typeof(List<string>), typeof(VDTServiceDataControl));
        public List<string> FullTemplateList
        {
            get { return (List<string>)GetValue(FullTemplateListProperty); }
            set { SetValue(FullTemplateListProperty, value); }
        }

        /// <summary>
        /// Starts false and changes only when the manager reports "UploadIsValid"; while it is
        /// false, the change handler may show the attention message.
        /// </summary>
        public static readonly DependencyProperty UploadIsValidProperty = DependencyProperty.Register("UploadIsValid", typeof(bool), typeof(VDTServiceDataControl));
        public bool UploadIsValid
        {
            get { return (bool)GetValue(UploadIsValidProperty); }
            set { SetValue(UploadIsValidProperty, value); }
        }

        public static readonly DependencyProperty ECUFileIsSetProperty = DependencyProperty.Register("ECUFileIsSet", typeof(bool), typeof(VDTServiceDataControl));
        public bool ECUFileIsSet
        {
            get { return (bool)GetValue(ECUFileIsSetProperty); }
            set { SetValue(ECUFileIsSetProperty, value); }
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Raised when the manager reports a "ValueChanged" property change.
        /// </summary>
        public event EventHandler DataChanged;

        #endregion

        public VDTServiceDataControl()
        {
            InitializeComponent();
            UserIsInformedOverWriteDenied = false;
            // The manager has to exist before the list properties below can be read from it.
            ServiceDataObject = new ServiceDataManager();
            DataReadyToWrite = false;
            UploadIsValid = false;
            ECUFileIsSet = false;

            CustomersList = new List<string>();
            VehiclesList = new List<string>();
            EnginesList = new List<string>();
            TransmissionList = new List<string>();
            FullTemplateList = new List<string>();


            // These assignments replace the empty lists created just above, so the bound lists are
            // whatever the manager's properties return.
            CustomersList = ServiceDataObject.CustomersList;
            VehiclesList = ServiceDataObject.VehiclesList;
            EnginesList = ServiceDataObject.EnginesList;
            TransmissionList = ServiceDataObject.TransmissionsList;
            FullTemplateList = ServiceDataObject.FullTemplateList;

            // The handler is attached after the first sync and only to the manager created here,
            // so assigning another object to ServiceDataObject later does not move this
            // subscription.
            ServiceDataObject.PropertyChanged += new PropertyChangedEventHandler(ServiceDataObject_PropertyChanged);
        }

        #region event handling

        /// <summary>
        /// Maps manager notifications onto this control's properties by comparing exact name
        /// strings. Two names differ from the local property: "TransmissionsList" feeds
        /// TransmissionList, and "DataReady2Write" feeds DataReadyToWrite. Each property is read
        /// fresh from the manager rather than taken from the event arguments.
        /// </summary>
        void ServiceDataObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValueChanged")
            {
                if (DataChanged != null)
                {
                    DataChanged(this, new System.EventArgs());
                }
            }

            if (e.PropertyName == "CustomersList")
            {
                CustomersList = ServiceDataObject.CustomersList;
            }

            if (e.PropertyName == "VehiclesList")
            {
                VehiclesList = ServiceDataObject.VehiclesList;
            }

            if (e.PropertyName == "EnginesList")
            {
                EnginesList = ServiceDataObject.EnginesList;
            }

            if (e.PropertyName == "TransmissionsList")
            {
                TransmissionList = ServiceDataObject.TransmissionsList;
            }
            if (e.PropertyName == "FullTemplateList")
            {
                FullTemplateList = ServiceDataObject.FullTemplateList;
            }
            if (e.PropertyName == "DataReady2Write")
            {
                DataReadyToWrite = ServiceDataObject.DataReady2Write;
            }

            if (e.PropertyName == "UploadIsValid")
            {
                UploadIsValid = ServiceDataObject.UploadIsValid;
            }

            if (e.PropertyName == "ECUFileIsSet")
            {
                ECUFileIsSet = ServiceDataObject.ECUFileIsSet;
            }

            // This runs after every notification, whatever its name. Because UploadIsValid starts
            // false, the first notification outside an upload shows the message, for example a
            // "ValueChanged" from editing a field before any upload.
            if (!this.UploadIsValid && !UserIsInformedOverWriteDenied && !UploadInProgress)
            {
                UserIsInformedOverWriteDenied = true;
                System.Windows.MessageBox.Show(TXTWriteAttention, "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        #endregion

        /// <summary>
        /// Loads the localized attention text. A notification that arrives before Loaded still
        /// shows the English default.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            GetMessageTexts();
        }

        private void GetMessageTexts()
        {
            // Base name and assembly of the shared message resources; the same lookup is repeated
            // in validateVIN.
            ResourceManager rmTextMessages = new ResourceManager("VDT.Localization.Resources.Messages", typeof(Messages).Assembly);

            TXTWriteAttention = rmTextMessages.GetString("M_ReadbeforeWrite");
        }

        #region manage templates

        /// <summary>
        /// Each group of template methods first moves keyboard focus to its tab item, so the input
        /// field that had focus gives it up before the manager is asked for names, paths or
        /// filters. Text bindings that update on lost focus, which is the WPF default for
        /// TextBox.Text, then commit their values first.
        /// </summary>
        public string GetCustomerTemplateDefaultFilename()
        {
            Keyboard.Focus(TabItemCustomer);
            return ServiceDataObject.GetCustomerTemplateDefaultFilename();
        }

        public string GetCustomerTemplateDefaultExtension()
        {
            Keyboard.Focus(TabItemCustomer);
            return ServiceDataObject.ExtCustomerTemplates;
        }

        public string GetCustomerTemplateFilter()
        {
            Keyboard.Focus(TabItemCustomer);
            return ServiceDataObject.FilterCustomerTemplates;
        }

        public string GetCustomerTemplatesPath()
        {
            Keyboard.Focus(TabItemCustomer);
            return ServiceDataObject.PathCustomerTemplates;
        }

        public void SetCustomerTemplate(string Filename)
        {
            Keyboard.Focus(TabItemCustomer);
            ServiceDataObject.SetCustomerTemplate(Filename);
        }

        /// <summary>
        /// Moves focus off the current field, selects the customer tab so the user sees the group
        /// being replaced, and then loads the template by key.
        /// </summary>
        public void LoadCustomerTemplate(string CustomerKey)
        {
            Keyboard.Focus(TabItemTransmission);

            SetFocus(ServiceGroups.customer);
            ServiceDataObject.LoadCustomerTemplate(CustomerKey);
        }

        public string GetVehicleTemplateDefaultFilename()
        {
            Keyboard.Focus(TabItemVehicle);
            return ServiceDataObject.GetVehicleTemplateDefaultFilename();
        }

        public string GetVehicleTemplateDefaultExtension()
        {
            Keyboard.Focus(TabItemVehicle);
            return ServiceDataObject.ExtVehicleTemplates;
        }

        public string GetVehicleTemplateFilter()
        {
            Keyboard.Focus(TabItemVehicle);
            return ServiceDataObject.FilterVehicleTemplates;
        }

        public string GetVehicleTemplatesPath()
        {
            Keyboard.Focus(TabItemVehicle);
            return ServiceDataObject.PathVehcileTemplates;
        }

        public void SetVehicleTemplate(string Filename)
        {
            Keyboard.Focus(TabItemVehicle);
            ServiceDataObject.SetVehicleTemplate(Filename);
        }

        /// <summary>
        /// Same order as LoadCustomerTemplate: focus leaves the current field, the vehicle tab is
        /// selected, then the template loads.
        /// </summary>
        public void LoadVehicleTemplate(string VehicleKey)
        {
            Keyboard.Focus(TabItemTransmission);

            SetFocus(ServiceGroups.vehicle);
            ServiceDataObject.LoadVehicleTemplate(VehicleKey);
        }

        public string GetEngineTemplateDefaultFilename()
        {
            Keyboard.Focus(TabItemEngine);
            return ServiceDataObject.GetEngineTemplateDefaultFilename();
        }

        public string GetEngineTemplateDefaultExtension()
        {
            Keyboard.Focus(TabItemEngine);
            return ServiceDataObject.ExtEngineTemplates;
        }

        public string GetEngineTemplateFilter()
        {
            Keyboard.Focus(TabItemEngine);
            return ServiceDataObject.FilterEngineTemplates;
        }

        public string GetEngineTemplatesPath()
        {
            Keyboard.Focus(TabItemEngine);
            return ServiceDataObject.PathEngineTemplates;
        }

        public void SetEngineTemplate(string Filename)
        {
            Keyboard.Focus(TabItemEngine);
            ServiceDataObject.SetEngineTemplate(Filename);
        }

        /// <summary>
        /// Same order as the other group loads, ending on the engine tab.
        /// </summary>
        public void LoadEngineTemplate(string EngineKey)
        {
            Keyboard.Focus(TabItemTransmission);

            SetFocus(ServiceGroups.engine);
            ServiceDataObject.LoadEngineTemplate(EngineKey);
        }

        public string GetTransmissionTemplateDefaultFilename()
        {
            Keyboard.Focus(TabItemTransmission);
            return ServiceDataObject.GetTransmissionTemplateDefaultFilename();
        }

        public string GetTransmissionTemplateDefaultExtension()
        {
            Keyboard.Focus(TabItemTransmission);
            return ServiceDataObject.ExtTransmissionTemplates;
        }

        public string GetTransmissionTemplateFilter()
        {
            Keyboard.Focus(TabItemTransmission);
            return ServiceDataObject.FilterTransmissionTemplates;
        }

        public string GetTransmissionTemplatesPath()
        {
            Keyboard.Focus(TabItemTransmission);
            return ServiceDataObject.PathTransmissionTemplates;
        }

        public void SetTransmissionTemplate(string Filename)
        {
            Keyboard.Focus(TabItemTransmission);
            ServiceDataObject.SetTransmissionTemplate(Filename);
        }

        /// <summary>
        /// Unlike the other group loads, focus goes to the service tab item, then the transmission
        /// tab is selected before loading.
        /// </summary>
        public void LoadTransmissionTemplate(string TransmissionKey)
        {
            Keyboard.Focus(TabItemService);

            SetFocus(ServiceGroups.transmission);
            ServiceDataObject.LoadTransmissionTemplate(TransmissionKey);
        }
        #endregion

        #region manage full Templates

        /// <summary>
        /// Full-template methods do not move focus; LoadFullTemplate handles focus itself.
        /// </summary>
        public string GetFullTemplateDefaultFilename()
        {
            return ServiceDataObject.GetFullTemplateDefaultFilename();
        }


        public string GetFullTemplateDefaultExtension()
        {
            return ServiceDataObject.ExtFullTemplates;
        }


        public string GetFullTemplateFilter()
        {
            return ServiceDataObject.FilterFullTemplates;
        }


        public string GetFullTemplatesPath()
        {
            return ServiceDataObject.PathFullTemplates;
        }


        public void SetFullTemplate(string Filename)
        {
            ServiceDataObject.SetFullTemplate(Filename);
        }

        
        public void LoadFullTemplate(string FullKey)
        {
            //while a data-grid focus is active, the key_up event won't work
            //so we need to disable the field not at this time
            //fix over the time, because the binding update only works with keyup
            if(SerialNumber_EnterTextbox.IsFocused || EingabeVIN.IsFocused)
            {
                // Only the focused serial number or VIN box case disables focusability, so the
                // load can change those values while neither box can hold focus.
                SetNumbersFocusable(false);
            }
            ServiceDataObject.LoadFullTemplate(FullKey);
            // Re-enabled whether or not it was disabled above, so both boxes are focusable after a
            // normal return.
            SetNumbersFocusable(true);
        }

        //when the user is in conifg, than he can change the vin und gear numbers without
        //a template disapear
        private void SetNumbersFocusable(bool focus)
        {
            SerialNumber_EnterTextbox.Focusable = focus;
            EingabeVIN.Focusable = focus;
        }

        #endregion

        #region manage ALADIN 3.x Templates

        /// <summary>
        /// Moves focus off the current field before the manager reads the ALADIN 3.x file; no tab
        /// is selected.
        /// </summary>
        public void LoadALADIN3xTemplate(string Filename)
        {
            Keyboard.Focus(TabItemTransmission);
            ServiceDataObject.LoadALADIN3Template(Filename);
        }

        #endregion

        /// <summary>
        /// Clears the focused input without changing which tab the user sees. Later checks win, so
        /// the last selected tab in this order sets CurrentGroup, and customer is the fallback. The
        /// control then switches to the customer tab, moves logical focus to Focus1 and then Focus2
        /// in this focus scope, and restores the recorded tab.
        /// </summary>
        public void ClearFocus()
        {
             ServiceGroups CurrentGroup;

            CurrentGroup = ServiceGroups.customer;
            if (TabItemCustomer.IsSelected)
            {
                CurrentGroup = ServiceGroups.customer;
            }
            if (TabItemService.IsSelected)
            {
                CurrentGroup = ServiceGroups.service;
            }
            if (TabItemEngine.IsSelected)
            {
                CurrentGroup = ServiceGroups.engine;
            }
            if (TabItemHybrid.IsSelected)
            {
                CurrentGroup = ServiceGroups.hybrid;
            }
            if (TabItemTransmission.IsSelected)
            {
                CurrentGroup = ServiceGroups.transmission;
            }
            if (TabItemVehicle.IsSelected)
            {
                CurrentGroup = ServiceGroups.vehicle;
            }

            SetFocus(ServiceGroups.customer);

            FocusManager.SetFocusedElement(this, Focus1);
            FocusManager.SetFocusedElement(this, Focus2);

            SetFocus(CurrentGroup);
        }

        /// <summary>
        /// Builds one line per data list, each ending with Environment.NewLine, for example "tyre
        /// list: " followed by VersInfoTyres and a newline, six lines in all.
        /// </summary>
        public String GetVersions()
        {
            string Temp;

            Temp = "";
            Temp = Temp + TXTVersionInfoCountries + ServiceDataObject.VersInfoCountries + System.Environment.NewLine;
            Temp = Temp + TXTVersionInfoLubricants + ServiceDataObject.VersInfoLubricants + System.Environment.NewLine;
            Temp = Temp + TXTVersionInfoTyres + ServiceDataObject.VersInfoTyres + System.Environment.NewLine;
            Temp = Temp + TXTVersionInfoApplications + ServiceDataObject.VersInfoApplications + System.Environment.NewLine;
            Temp = Temp + TXTVersionInfoModels + ServiceDataObject.VersInfoModels + System.Environment.NewLine;
            Temp = Temp + TXTVersionInfoFahrzeugÜbersicht + ServiceDataObject.VersInfoVehicleOverview + System.Environment.NewLine;

            return Temp;
        }

        /// <summary>
        /// Setzt den Tab auf den ServiceDaten Bereich fest
        /// </summary>
        /// <param name="group">group für welche der Fokus gesetzt werden soll</param>
        public void SetFocus(ServiceGroups group)
        {
            // invTemplate shares the service tab. Any value not listed leaves the selection
            // unchanged.
            switch (group)
            {
                case ServiceGroups.customer:
                    TabItemCustomer.IsSelected = true;
                    break;
                case ServiceGroups.service:
                case ServiceGroups.invTemplate:
                    TabItemService.IsSelected = true;
                    break;
                case ServiceGroups.engine:
                    TabItemEngine.IsSelected = true;
                    break;
                case ServiceGroups.hybrid:
                    TabItemHybrid.IsSelected = true;
                    break;
                case ServiceGroups.transmission:
                    TabItemTransmission.IsSelected = true;
                    break;
                case ServiceGroups.vehicle:
                    TabItemVehicle.IsSelected = true;
                    break;
                default: 
                    break;
            }
        }

        #region ECUFile

        /// <summary>
        /// Raises the upload flag only for the length of the manager call, so the change handler's
        /// attention check is skipped while the upload sends its notifications.
        /// </summary>
        public bool SetServiceDataViaUpload(ECU ecu)
        {
            bool result;

            this.UploadInProgress = true;
            result = ServiceDataObject.SetServiceDataViaUpload(ecu);
            this.UploadInProgress = false;

            return result;
        }

/// <summary>
/// Opens ecu file.
/// </summary>
/// <param name="filename"></param>
/// <returns> 
/// true - file is set 
/// false - file doesnt exist
/// </returns>
        public bool SetECUFile(string filename)
        {
            ECUFileData ecuFileData;

            // Reads the ECU file once to decide whether the user must pick an upload and an ECU
            // before the manager opens it.
            ecuFileData = new ECUfileManager(filename).GetECUData();
            if (ecuFileData.ECUFileDataUploads != null)
            {
                // The selector is needed when there is more than one upload, or when the first
                // upload lists more than one ECU. For example, one upload with three ECUs opens
                // the dialog, while one upload with one ECU, or a null ECU list, goes straight to
                // upload 0, ECU 0.
                if (ecuFileData.ECUFileDataUploads.Count > 1 || (ecuFileData.ECUFileDataUploads[0].ECUList != null && ecuFileData.ECUFileDataUploads[0].ECUList.Count > 1))
                {
                    VDTECUFileUploadSelector selector;
                    bool?   result;

                    selector = new VDTECUFileUploadSelector { Filename = filename };
                    result = selector.ShowDialog();
                    // If the dialog is cancelled or closed without confirming, the short-circuit
                    // returns false and the manager's SetECUFile is never called.
                    return (result == true && ServiceDataObject.SetECUFile(filename, selector.SelectedUploadID, selector.SelectedECUID));
                }
            }
            // Reached when the file has no upload list, or has a single choice; the first upload
            // and its first ECU are used.
            return ServiceDataObject.SetECUFile(filename, 0, 0);
        }       

        /// <summary>
        /// Focus passes through the transmission and vehicle tab items, so the fields on those tabs
        /// give up focus before the manager saves.
        /// </summary>
        public bool SaveECUFile()
        {
            Keyboard.Focus(TabItemTransmission);
            Keyboard.Focus(TabItemVehicle);
            return ServiceDataObject.SaveECUFile();
        }

        #endregion

        #region IntelHEX

        /// <summary>
        /// Intel HEX output is produced entirely by the manager; these methods only forward its
        /// results.
        /// </summary>
        public string GetDownloadIntelHex()
        {
            return ServiceDataObject.GetDownloadIntelHEXContent();
        }

        public List<string> GetHexContent()
        {
            return ServiceDataObject.GetHexContent();
        }

        //VDTDATA-294: Fehlermeldung verbessern, unspezifisch ist schlecht
        public List<string> GetHexContent(string ErrorMessageBoxText, string ErrorMessageBoxHeader)
        {
            return ServiceDataObject.GetHexContent(ErrorMessageBoxText, ErrorMessageBoxHeader);
        }

        /// <summary>
        /// Start address of the service data area in FRAM, as the manager reports it.
        /// </summary>
        public int GetStartAdr()
        {
            return ServiceDataObject.ServiceDataFRAMStartAdr;
        }

        #endregion

        /// <summary>
        /// Hilfsfunktion um die Servicedaten aus dem Import zu setzen
        /// </summary>
        /// <param name="serviceGesellschaft"></param>
        /// <param name="serviceBearbeiter"></param>
        /// <param name="serviceTelefon"></param>
        /// <param name="serviceEMail"></param>
        public void SetServiceItems(string serviceGesellschaft, string serviceBearbeiter, string serviceTelefon, string serviceEMail)
        {
            // Focus leaves the current field first, then each service item is written through
            // ValueAutoSet in the order of the parameters.
            Keyboard.Focus(TabItemService);
            ServiceDataObject.ServiceGesellschaft.ValueAutoSet = serviceGesellschaft;
            ServiceDataObject.ServiceBearbeiter.ValueAutoSet = serviceBearbeiter;
            ServiceDataObject.ServiceTelefon.ValueAutoSet = serviceTelefon;
            ServiceDataObject.ServiceEMail.ValueAutoSet = serviceEMail;
        }

        /// <summary>
        /// Hilfsfunktion um die Servicedaten aus dem Import zu setzen
        /// </summary>
        /// <param name="getriebeSeriennummer"></param>
        /// <param name="getriebeBauart"></param>
        /// <param name="getriebeTyp"></param>
        public void SetTransmissionItems(string getriebeSeriennummer, string getriebeBauart, string getriebeTyp)
        {
            // Same pattern for the transmission items: focus first, then the three values through
            // ValueAutoSet.
            Keyboard.Focus(TabItemTransmission);
            ServiceDataObject.GetriebeSeriennummer.ValueAutoSet = getriebeSeriennummer;
            ServiceDataObject.GetriebeBauart.ValueAutoSet = getriebeBauart;
            ServiceDataObject.GetriebeTyp.ValueAutoSet = getriebeTyp;
        }

        /// <summary>
        /// Checks the text again after every key release so the warning follows typing. The sender
        /// is cast with "as", so this handler expects an EnterTextBox.
        /// </summary>
        private void EingabeVIN_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            EnterTextBox txtbox = sender as EnterTextBox;

            if (validateVIN(txtbox.Text) == true)
            {
                VIN_Invalid.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                VIN_Invalid.Visibility = System.Windows.Visibility.Visible;
            }

        }

        /// <summary>
        /// Same check as the KeyUp handler, but callable from outside and it reads EingabeVIN
        /// directly, for example to refresh the warning after data was loaded.
        /// </summary>
        public void checkVINandWarning()
        {
            if (validateVIN(this.EingabeVIN.Text) == true)
            {
                VIN_Invalid.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                VIN_Invalid.Visibility = System.Windows.Visibility.Visible;
            }
        }

        // VDTDATA-328, add validation of VIN before save
        private bool validateVIN(string value)
        {
            ResourceManager rmTextMessages = new ResourceManager("VDT.Localization.Resources.Messages", typeof(Messages).Assembly);

            string str = value.ToString();
            string chkstr = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

            foreach (char ch in str)
            {
                if (chkstr.IndexOf(ch) < 0)
                {
                    this.VIN_Invalid_Txt.Text = rmTextMessages.GetString("ServiceData_NoSymbols");
                    return false;
                }
            }
            if (str.Length == 17)
            {
                return true;
            }
            else
            {
                this.VIN_Invalid_Txt.Text = rmTextMessages.GetString("ServiceData_Length");
                return false;
            }
        }


    }
}
