/*
 * A WPF user control that lets the user reset adaption data on a connected device and then checks
 * that the reset took effect. The constructor loads localized texts and sets the idle icon. Any of
 * three click handlers opens a confirmation dialog; on OK the control shows a busy icon, disables
 * the button and hyperlink, and starts a BackgroundWorker. The worker picks a request by hardware
 * type, sends it, waits, uploads the device data and checks that every adaption value is zero,
 * then hands back a ResetResult. The completion handler maps that result to one visible icon, the
 * enabled state and a tooltip, with icons switched by the Opacity of ImageOpacityClass resources.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using VDT.ApplicationFramework;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.BasicApplicationLayer.IO.XML;
using VDT.BasicApplicationLayer.Settings;
using VDT.DiagnosticLayer.AdaptionData;
using VDT.DiagnosticLayer.Defines;
using VDT.DiagnosticLayer.ECUFile;
using VDT.Localization.Resources;
using CallaRel.VDTMessageBox;
using GraphicControl;

namespace CallaRel.Pages
{
	/// <summary>
	/// Interaction logic for VDTResetFunctionAdaptionE200UserControl.xaml
	/// </summary>
	public partial class VDTResetFunctionAdaptionE200UserControl : UserControl
	{
        #region Member

        private XMLReader xmlTextaccess;
        /// <summary>
        /// Static, so it is shared by every instance of this control; it is created by the first
        /// constructor call that finds it null and is reused afterwards.
        /// </summary>
        private static Global objGlobalDPLink;

		/// <summary>
		/// Tooltip texts start empty and are filled by GetMessageTexts;
		/// ResetWorker_RunWorkerCompleted shows one of them after each reset.
		/// </summary>
		private string TXTtoolTipResetOK = "";
		private string TXTtoolTipResetOKregistered = "";
		private string TXTtoolTipResetSubFunctionNotSupported = "";
		private string TXTtoolTipResetError = "";
		private string TXTtoolTipResetNoUserRight = "";
		/// <summary>
		/// Title, message and detail texts for the confirmation dialog, passed to
		/// VDTMessageBox.Show in this order.
		/// </summary>
		private string TXTResetfunctionInfo;
		private string TXTResetfunctionMessage;
		private string TXTResetfunctionDetails;
        #endregion

        #region Enums

        /// <summary>
        /// Outcome of one reset run, set as the BackgroundWorker result in ResetWorker_DoWork and
        /// unboxed in ResetWorker_RunWorkerCompleted, where each member selects one icon and
        /// tooltip.
        /// </summary>
        public enum ResetResult
        {
            OK = 1,
            OKregistered = 2,
            SubFunctonNotSupported = 3,
            IFMError = 4
        }

        #endregion

        #region Constructor

        public VDTResetFunctionAdaptionE200UserControl()
		{
			// Must run first, because LoadResetFunction reads this.Resources and the named
			// elements that the XAML defines.
			InitializeComponent();

            if (objGlobalDPLink == null)
            {
                objGlobalDPLink = new Global();
            }

            // Texts are loaded before LoadResetFunction enables the controls, so the dialog and
            // tooltips have their strings before any click can happen.
            GetMessageTexts();

            LoadResetFunction();
		}

		#endregion

		#region Event's

        /// <summary>
        /// Holt sich die Texte für die Tooltips und  Messages aus der Resource-Datei.
        /// </summary>
        private void GetMessageTexts()
        {
            //alle Texte holen
            System.Reflection.Assembly assembly = typeof(VDT.Localization.Resources.Messages).Assembly;
            // Uses the current UI culture to pick the localized texts; ResourceManager.GetString
            // returns null for a key it cannot find, so a missing key leaves that field null.
            ResourceManager LocRM = new ResourceManager("VDT.Localization.Resources.Messages", assembly);

            TXTtoolTipResetOK = LocRM.GetString("TT_ResetDone");
            TXTtoolTipResetOKregistered = LocRM.GetString("TT_ResetReg");
            TXTtoolTipResetSubFunctionNotSupported = LocRM.GetString("TT_ResetNA");
            TXTtoolTipResetError = LocRM.GetString("TT_ResetError");
            TXTtoolTipResetNoUserRight = LocRM.GetString("TT_ResetNoRights");

            TXTResetfunctionInfo = LocRM.GetString("ResetFunc");
            TXTResetfunctionMessage = LocRM.GetString("ResetDoIt");
            TXTResetfunctionDetails = LocRM.GetString("ResetFeature");
        }

        /// <summary>
        /// Initialisiert Anzeige und Bedienelemente der Reset-Funktion.
        /// </summary>
        private void LoadResetFunction()
        {
            ((ImageOpacityClass)this.Resources["IconVisibilityNAOpacity"]).Opacity = 1;
            NameLable.Text = "n.a.";

            ((ImageOpacityClass)this.Resources["IconVisibilityBlueOKOpacity"]).Opacity = 0;
            ((ImageOpacityClass)this.Resources["IconVisibilityDisabledOpacity"]).Opacity = 0;
            ((ImageOpacityClass)this.Resources["IconVisibilityEmptyOpacity"]).Opacity = 1;
            ((ImageOpacityClass)this.Resources["IconVisibilityErrorOpacity"]).Opacity = 0;
            ((ImageOpacityClass)this.Resources["IconVisibilityGrayOKOpacity"]).Opacity = 0;
            ((ImageOpacityClass)this.Resources["IconVisibilityNAOpacity"]).Opacity = 0;
            ((ImageOpacityClass)this.Resources["IconVisibilityBusyOpacity"]).Opacity = 0;

            // The label text comes from the control-language setting and not from the resource
            // file: German only for LanguageCodesControl.de, English for every other language.
            if (Settings.Instance.AllSettings.ApplicationSets.ActualControlLanguage == LanguageCodesControl.de)
            {
                NameLable.Text = "Adaption zurücksetzten";
            }
            else
            {
                NameLable.Text = "Reset adaption";	
            }

            // Enabled at start so the user can begin a reset; PrepareReset disables them again
            // while a reset runs.
            ResetButton.IsEnabled = true;
            ResetHyperLink.IsEnabled = true;
        }

        /// <summary>
        /// The hyperlink, the button and the label all route to PrepareReset, so each starts the
        /// same confirmation and reset sequence.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            PrepareReset();
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            PrepareReset();
        }

        private void NameLable_Click(object sender, RoutedEventArgs e)
        {
            PrepareReset();
        }

        /// <summary>
        /// Prepares the reset.
        /// </summary>
        private void PrepareReset()
        {
            // Only an Ok answer starts the reset; Cancel leaves the icons and controls exactly as
            // they were.
            if (VDTMessageBox.VDTMessageBox.Show(this.TXTResetfunctionInfo, this.TXTResetfunctionMessage,
                this.TXTResetfunctionDetails, VDTMessageBoxButtons.OKCancel) == VDTMessageBoxResult.Ok)
            {
                ((ImageOpacityClass)this.Resources["IconVisibilityBlueOKOpacity"]).Opacity = 0;
                ((ImageOpacityClass)this.Resources["IconVisibilityDisabledOpacity"]).Opacity = 0;
                ((ImageOpacityClass)this.Resources["IconVisibilityEmptyOpacity"]).Opacity = 0;
                ((ImageOpacityClass)this.Resources["IconVisibilityErrorOpacity"]).Opacity = 0;
                ((ImageOpacityClass)this.Resources["IconVisibilityGrayOKOpacity"]).Opacity = 0;
                ((ImageOpacityClass)this.Resources["IconVisibilityNAOpacity"]).Opacity = 0;
                ((ImageOpacityClass)this.Resources["IconVisibilityBusyOpacity"]).Opacity = 1;

                // Disabled so a second worker cannot be started from these controls while one is
                // running; the completion handler decides whether they come back.
                ResetButton.IsEnabled = false;
                ResetHyperLink.IsEnabled = false;

                // A new worker is created for each reset. DoWork runs on a pool thread, and
                // because RunWorkerAsync is called from the UI thread, RunWorkerCompleted runs
                // back on the UI thread, where touching resources and controls is allowed.
                BackgroundWorker ResetWorker = new BackgroundWorker();
                ResetWorker.DoWork += new DoWorkEventHandler(ResetWorker_DoWork);
                ResetWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ResetWorker_RunWorkerCompleted);
                ResetWorker.RunWorkerAsync();
            }
        }
        
        /// <summary>
        /// Führt im Backgroundthread den Reset durch.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void ResetWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Every path below, including the catch, sets e.Result to a ResetResult, which the
            // cast in the completion handler relies on.
            try
            {
                // Pauses 1100 ms on the worker thread before any communication, so the busy icon
                // stays visible for at least that long.
                System.Threading.Thread.Sleep(1100);

                // Two request strings, sent unchanged to SendRequest; the hardware check below
                // picks which one goes out.
                const string command_VacuumNew = "01 04 00 E0 00 00 01 00 01";
                const string command_VacuumOld = "01 04 03 00 10 00 01 00 01";
              
                // This initial value is always overwritten by one of the two branches below.
                string command = command_VacuumNew;

                // The worker itself is passed to SendRequest along with the request.
                var backgroundWorker = sender as BackgroundWorker;

                var Communication  = new Communication();

                // The hardware type read here decides the request: ECUHardwareTyp.E200 gets
                // command_VacuumNew, every other type gets command_VacuumOld.
                var ValveType = Communication.GetHardwareInfo();

                if (ValveType == ECUHardwareTyp.E200)
                {
                    command = command_VacuumNew;
                }
                else
                {
                    command = command_VacuumOld;
                }

                // ResultState of zero or more counts as a successful send; a negative state ends
                // the run as IFMError.
                var result = Communication.SendRequest(backgroundWorker, command);

                if (result.ResultState >= 0)
                {
                    // The reply must match this exact string, spaces included; any other reply is
                    // treated as a failed reset.
                    if (result.Result == "FE 00 00 00 00")
                    {
                        // Waits 30 s (30 * 1000 ms) before reading the device back; this blocks
                        // only the worker thread, and the UI keeps the busy icon meanwhile.
                        Thread.Sleep(30*1000);

                        // Reads the device data back so the reset can be checked against what is
                        // actually stored.
                        var dpUploadResult = Communication.Upload(null);

                        if (dpUploadResult.ResultState >= 0)
                        {
                            // Exactly one upload is required; a null list, an empty list or two or
                            // more uploads all give IFMError.
                            if (dpUploadResult.uploadResult.Uploads != null && dpUploadResult.uploadResult.Uploads.Count == 1)
                            {
                                // Parses the uploaded content with the fixed name "NoFilename",
                                // then reads it as ECU data for the checks below.
                                var checkUpload = new ECUfileManager(dpUploadResult.uploadResult.Uploads[0].UploadContent, "NoFilename");

                                var checkEcuData = checkUpload.GetECUData();

                                // The parsed data must be valid and hold exactly one upload entry,
                                // and that entry exactly one ECU, before its adaption data is
                                // checked.
                                if (checkEcuData.DataIsValid && checkEcuData.ECUFileDataUploads != null && checkEcuData.ECUFileDataUploads.Count == 1)
                                {
                                    //Prüfung auf PA = 0 und PR = 0
                                    if (checkEcuData.ECUFileDataUploads[0].ECUList != null && checkEcuData.ECUFileDataUploads[0].ECUList.Count == 1)
                                    {
                                        // Only a KWP_DIWA3_E200 project is analysed; any other
                                        // project type counts as a failed check.
                                        if (checkEcuData.ECUFileDataUploads[0].ECUList[0].ProjectTyp == ProjectTyp.KWP_DIWA3_E200)
                                        {
                                            // The ECU object is cast to the E200 file type and its
                                            // AdaptionData is evaluated by DIWAAdaptionManager
                                            // into one analysis object.
                                            var e200EcuFile = checkEcuData.ECUFileDataUploads[0].ECUList[0].Object as KWP_DIWA3_E200_ECUFile;
                                            var adaptionData = new DIWAAdaptionManager();

                                            DIWAAdaptionAnalysis analysis = adaptionData.GetDIWAAdaptionAnalysis(e200EcuFile.AdaptionData);

                                            // The reset counts as done only if all 120 values are
                                            // exactly zero: Brake_PA, Brake_PR and BrakeCounter
                                            // for M0 to M7, plus Shift_PA and Shift_PR for 1_2,
                                            // 2_1, 2_3, 3_2, 3_4 and 4_3, each for M0 to M7. The
                                            // doubles are compared exactly with 0.0, so a single
                                            // Shift_PR_3_4_M5 of 0.001 already makes the whole
                                            // check fail.
                                            if ((analysis.Brake_PA_M0.Value == 0.0) && (analysis.Brake_PA_M1.Value == 0.0) && (analysis.Brake_PA_M2.Value == 0.0) && (analysis.Brake_PA_M3.Value == 0.0) && (analysis.Brake_PA_M4.Value == 0.0) && (analysis.Brake_PA_M5.Value == 0.0) && (analysis.Brake_PA_M6.Value == 0.0) && (analysis.Brake_PA_M7.Value == 0.0) &&
                                                (analysis.Brake_PR_M0.Value == 0.0) && (analysis.Brake_PR_M1.Value == 0.0) && (analysis.Brake_PR_M2.Value == 0.0) && (analysis.Brake_PR_M3.Value == 0.0) && (analysis.Brake_PR_M4.Value == 0.0) && (analysis.Brake_PR_M5.Value == 0.0) && (analysis.Brake_PR_M6.Value == 0.0) && (analysis.Brake_PR_M7.Value == 0.0) &&
                                                (analysis.BrakeCounter_M0 == 0) && (analysis.BrakeCounter_M1 == 0) && (analysis.BrakeCounter_M2 == 0) && (analysis.BrakeCounter_M3 == 0) && (analysis.BrakeCounter_M4 == 0) && (analysis.BrakeCounter_M5 == 0) && (analysis.BrakeCounter_M6 == 0) && (analysis.BrakeCounter_M7 == 0) &&
                                                (analysis.Shift_PA_1_2_M0.Value == 0.0) && (analysis.Shift_PA_1_2_M1.Value == 0.0) && (analysis.Shift_PA_1_2_M2.Value == 0.0) && (analysis.Shift_PA_1_2_M3.Value == 0.0) && (analysis.Shift_PA_1_2_M4.Value == 0.0) && (analysis.Shift_PA_1_2_M5.Value == 0.0) && (analysis.Shift_PA_1_2_M6.Value == 0.0) && (analysis.Shift_PA_1_2_M7.Value == 0.0) &&
                                                (analysis.Shift_PR_1_2_M0.Value == 0.0) && (analysis.Shift_PR_1_2_M1.Value == 0.0) && (analysis.Shift_PR_1_2_M2.Value == 0.0) && (analysis.Shift_PR_1_2_M3.Value == 0.0) && (analysis.Shift_PR_1_2_M4.Value == 0.0) && (analysis.Shift_PR_1_2_M5.Value == 0.0) && (analysis.Shift_PR_1_2_M6.Value == 0.0) && (analysis.Shift_PR_1_2_M7.Value == 0.0) &&
                                                (analysis.Shift_PA_2_1_M0.Value == 0.0) && (analysis.Shift_PA_2_1_M1.Value == 0.0) && (analysis.Shift_PA_2_1_M2.Value == 0.0) && (analysis.Shift_PA_2_1_M3.Value == 0.0) && (analysis.Shift_PA_2_1_M4.Value == 0.0) && (analysis.Shift_PA_2_1_M5.Value == 0.0) && (analysis.Shift_PA_2_1_M6.Value == 0.0) && (analysis.Shift_PA_2_1_M7.Value == 0.0) &&
                                                (analysis.Shift_PR_2_1_M0.Value == 0.0) && (analysis.Shift_PR_2_1_M1.Value == 0.0) && (analysis.Shift_PR_2_1_M2.Value == 0.0) && (analysis.Shift_PR_2_1_M3.Value == 0.0) && (analysis.Shift_PR_2_1_M4.Value == 0.0) && (analysis.Shift_PR_2_1_M5.Value == 0.0) && (analysis.Shift_PR_2_1_M6.Value == 0.0) && (analysis.Shift_PR_2_1_M7.Value == 0.0) &&
                                                (analysis.Shift_PA_2_3_M0.Value == 0.0) && (analysis.Shift_PA_2_3_M1.Value == 0.0) && (analysis.Shift_PA_2_3_M2.Value == 0.0) && (analysis.Shift_PA_2_3_M3.Value == 0.0) && (analysis.Shift_PA_2_3_M4.Value == 0.0) && (analysis.Shift_PA_2_3_M5.Value == 0.0) && (analysis.Shift_PA_2_3_M6.Value == 0.0) && (analysis.Shift_PA_2_3_M7.Value == 0.0) &&
                                                (analysis.Shift_PR_2_3_M0.Value == 0.0) && (analysis.Shift_PR_2_3_M1.Value == 0.0) && (analysis.Shift_PR_2_3_M2.Value == 0.0) && (analysis.Shift_PR_2_3_M3.Value == 0.0) && (analysis.Shift_PR_2_3_M4.Value == 0.0) && (analysis.Shift_PR_2_3_M5.Value == 0.0) && (analysis.Shift_PR_2_3_M6.Value == 0.0) && (analysis.Shift_PR_2_3_M7.Value == 0.0) &&
                                                (analysis.Shift_PA_3_2_M0.Value == 0.0) && (analysis.Shift_PA_3_2_M1.Value == 0.0) && (analysis.Shift_PA_3_2_M2.Value == 0.0) && (analysis.Shift_PA_3_2_M3.Value == 0.0) && (analysis.Shift_PA_3_2_M4.Value == 0.0) && (analysis.Shift_PA_3_2_M5.Value == 0.0) && (analysis.Shift_PA_3_2_M6.Value == 0.0) && (analysis.Shift_PA_3_2_M7.Value == 0.0) &&
                                                (analysis.Shift_PR_3_2_M0.Value == 0.0) && (analysis.Shift_PR_3_2_M1.Value == 0.0) && (analysis.Shift_PR_3_2_M2.Value == 0.0) && (analysis.Shift_PR_3_2_M3.Value == 0.0) && (analysis.Shift_PR_3_2_M4.Value == 0.0) && (analysis.Shift_PR_3_2_M5.Value == 0.0) && (analysis.Shift_PR_3_2_M6.Value == 0.0) && (analysis.Shift_PR_3_2_M7.Value == 0.0) &&
                                                (analysis.Shift_PA_3_4_M0.Value == 0.0) && (analysis.Shift_PA_3_4_M1.Value == 0.0) && (analysis.Shift_PA_3_4_M2.Value == 0.0) && (analysis.Shift_PA_3_4_M3.Value == 0.0) && (analysis.Shift_PA_3_4_M4.Value == 0.0) && (analysis.Shift_PA_3_4_M5.Value == 0.0) && (analysis.Shift_PA_3_4_M6.Value == 0.0) && (analysis.Shift_PA_3_4_M7.Value == 0.0) &&
                                                (analysis.Shift_PR_3_4_M0.Value == 0.0) && (analysis.Shift_PR_3_4_M1.Value == 0.0) && (analysis.Shift_PR_3_4_M2.Value == 0.0) && (analysis.Shift_PR_3_4_M3.Value == 0.0) && (analysis.Shift_PR_3_4_M4.Value == 0.0) && (analysis.Shift_PR_3_4_M5.Value == 0.0) && (analysis.Shift_PR_3_4_M6.Value == 0.0) && (analysis.Shift_PR_3_4_M7.Value == 0.0) &&
                                                (analysis.Shift_PA_4_3_M0.Value == 0.0) && (analysis.Shift_PA_4_3_M1.Value == 0.0) && (analysis.Shift_PA_4_3_M2.Value == 0.0) && (analysis.Shift_PA_4_3_M3.Value == 0.0) && (analysis.Shift_PA_4_3_M4.Value == 0.0) && (analysis.Shift_PA_4_3_M5.Value == 0.0) && (analysis.Shift_PA_4_3_M6.Value == 0.0) && (analysis.Shift_PA_4_3_M7.Value == 0.0) &&
                                                (analysis.Shift_PR_4_3_M0.Value == 0.0) && (analysis.Shift_PR_4_3_M1.Value == 0.0) && (analysis.Shift_PR_4_3_M2.Value == 0.0) && (analysis.Shift_PR_4_3_M3.Value == 0.0) && (analysis.Shift_PR_4_3_M4.Value == 0.0) && (analysis.Shift_PR_4_3_M5.Value == 0.0) && (analysis.Shift_PR_4_3_M6.Value == 0.0) && (analysis.Shift_PR_4_3_M7.Value == 0.0))
                                            {
                                                // OK is set only here, after the send, the reply
                                                // string, the upload and the all-zero check have all
                                                // passed.
                                                e.Result = ResetResult.OK;
                                            }
                                            else //Check nicht geklappt
                                            {
                                                e.Result = ResetResult.IFMError;
                                            }
                                        }
                                        else //Check nicht geklappt
                                        {
                                            e.Result = ResetResult.IFMError;
                                        }
                                    }
                                    else
                                    {
                                        e.Result = ResetResult.IFMError;    
                                    }
                                }
                                else //Check nicht geklappt
                                {
                                    e.Result = ResetResult.IFMError;
                                }
                            }
                            else //Check nicht geklappt
                            {
                                e.Result = ResetResult.IFMError;
                            }
                        }
                        else //Check nicht geklappt
                        {
                            e.Result = ResetResult.IFMError;
                        }
                    }
                    else //Check nicht geklappt
                    {
                        e.Result = ResetResult.IFMError;
                    }
                }
                else //Check nicht geklappt
                {
                    e.Result = ResetResult.IFMError;
                }

            }
            catch (Exception ex)
            {
                // Any exception from communication, parsing or analysis is logged and turned into
                // IFMError, so the worker never ends with an error that leaves e.Result unset.
                var logging = new Logger();
                logging.Log(ex);

                e.Result = ResetResult.IFMError;
            }
        }


        /// <summary>
        /// Gibt den Erfolg des Resets an die UI wieder.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResetWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cleared first; each case below then sets its own text, so no tooltip from an earlier
            // run stays visible.
            this.ToolTiper.ToolTip = "";

            // Unboxes the value set in ResetWorker_DoWork, which every path there sets.
            switch ((ResetResult)e.Result)
            {
                // Success: blue OK icon only, with the controls enabled again so the reset can be
                // repeated.
                case ResetResult.OK:
                    ResetButton.IsEnabled = true;
                    ResetHyperLink.IsEnabled = true;

                    ((ImageOpacityClass)this.Resources["IconVisibilityBlueOKOpacity"]).Opacity = 1;
                    ((ImageOpacityClass)this.Resources["IconVisibilityDisabledOpacity"]).Opacity = 0;
                    ((ImageOpacityClass)this.Resources["IconVisibilityEmptyOpacity"]).Opacity = 0;
                    ((ImageOpacityClass)this.Resources["IconVisibilityErrorOpacity"]).Opacity = 0;
                    ((ImageOpacityClass)this.Resources["IconVisibilityGrayOKOpacity"]).Opacity = 0;
                    ((ImageOpacityClass)this.Resources["IconVisibilityNAOpacity"]).Opacity = 0;
                    ((ImageOpacityClass)this.Resources["IconVisibilityBusyOpacity"]).Opacity = 0;

                    this.ToolTiper.ToolTip = TXTtoolTipResetOK;
                    break;
                // Gray OK icon only, with the controls enabled again.
                case ResetResult.OKregistered:
                    ResetButton.IsEnabled = true;
                    ResetHyperLink.IsEnabled = true;

                    ((ImageOpacityClass)this.Resources["IconVisibilityBlueOKOpacity"]).Opacity = 0;
                    ((ImageOpacityClass)this.Resources["IconVisibilityDisabledOpacity"]).Opacity = 0;
                    ((ImageOpacityClass)this.Resources["IconVisibilityEmptyOpacity"]).Opacity = 0;
                    ((ImageOpacityClass)this.Resources["IconVisibilityErrorOpacity"]).Opacity = 0;
                    ((ImageOpacityClass)this.Resources["IconVisibilityGrayOKOpacity"]).Opacity = 1;
                    ((ImageOpacityClass)this.Resources["IconVisibilityNAOpacity"]).Opacity = 0;
                    ((ImageOpacityClass)this.Resources["IconVisibilityBusyOpacity"]).Opacity = 0;

                    this.ToolTiper.ToolTip = TXTtoolTipResetOKregistered;

                    break;
                // Not-supported: only the n.a. icon shows, and unlike every other case the button
                // and hyperlink stay disabled, so this control cannot start another reset through
                // them.
                case ResetResult.SubFunctonNotSupported:
                    ResetButton.IsEnabled = false;
                    ResetHyperLink.IsEnabled = false;

                    ((ImageOpacityClass)this.Resources["IconVisibilityBlueOKOpacity"]).Opacity = 0;
                    ((ImageOpacityClass)this.Resources["IconVisibilityDisabledOpacity"]).Opacity = 0;
                    ((ImageOpacityClass)this.Resources["IconVisibilityEmptyOpacity"]).Opacity = 0;
                    ((ImageOpacityClass)this.Resources["IconVisibilityErrorOpacity"]).Opacity = 0;
                    ((ImageOpacityClass)this.Resources["IconVisibilityGrayOKOpacity"]).Opacity = 0;
                    ((ImageOpacityClass)this.Resources["IconVisibilityNAOpacity"]).Opacity = 1;
                    ((ImageOpacityClass)this.Resources["IconVisibilityBusyOpacity"]).Opacity = 0;

                    this.ToolTiper.ToolTip = TXTtoolTipResetSubFunctionNotSupported;

                    break;
                // Any failed step from ResetWorker_DoWork ends here: only the error icon shows,
                // and the controls are enabled again so the user can retry.
                case ResetResult.IFMError:
                    ResetButton.IsEnabled = true;
                    ResetHyperLink.IsEnabled = true;

                    ((ImageOpacityClass)this.Resources["IconVisibilityBlueOKOpacity"]).Opacity = 0;
                    ((ImageOpacityClass)this.Resources["IconVisibilityDisabledOpacity"]).Opacity = 0;
                    ((ImageOpacityClass)this.Resources["IconVisibilityEmptyOpacity"]).Opacity = 0;
                    ((ImageOpacityClass)this.Resources["IconVisibilityErrorOpacity"]).Opacity = 1;
                    ((ImageOpacityClass)this.Resources["IconVisibilityGrayOKOpacity"]).Opacity = 0;
                    ((ImageOpacityClass)this.Resources["IconVisibilityNAOpacity"]).Opacity = 0;
                    ((ImageOpacityClass)this.Resources["IconVisibilityBusyOpacity"]).Opacity = 0;

                    this.ToolTiper.ToolTip = TXTtoolTipResetError;
                    break;
            }
        }

		#endregion
	}
}
