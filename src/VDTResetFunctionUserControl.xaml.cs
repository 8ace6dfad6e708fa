/*
 * Shows one diagnostic reset function, or a group of them under the name of the first entry, as a
 * row with a status icon, and runs the reset on the ECU in the background once the technician
 * confirms. A constructor stores the function or the list, then calls GetMessageTexts and
 * LoadResetFunction. A click on the button, hyperlink or name label goes to PrepareReset, which
 * asks for confirmation, builds KWP or UDS request strings into shared fields and starts a
 * BackgroundWorker. ResetWorker_DoWork sends those strings through Communication and maps the
 * replies to a ResetResult. ResetWorker_RunWorkerCompleted turns that result into an icon, a
 * tooltip and an enabled state. Each status icon is chosen by setting one of seven
 * ImageOpacityClass resources to opacity 1.0 and the other six to 0.0.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.BasicApplicationLayer.IO.XML;
using VDT.DiagnosticLayer.ResetFunctions;
using System.ComponentModel;
using CallaRel.VDTMessageBox;
using GraphicControl;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTResetFunctionUserControl.xaml
    /// </summary>
    public partial class VDTResetFunctionUserControl : UserControl
    {
        /// <summary>
        /// This is the enumeration for the reset results
        /// </summary>
        public enum ResetResult
        {
            /// <summary>
            /// The reset was successful
            /// </summary>
            OK = 1,
            /// <summary>
            /// The reset was successful
            /// </summary>
            OKregistered = 2,
            /// <summary>
            /// The requested sub function is not supported by the ECU
            /// </summary>
            SubFunctonNotSupported = 3,
            /// <summary>
            /// An communication error between the actual function and the IFM interface has occured 
            /// </summary>            
            IFMError = 4,
        }

        /// <summary>
        /// Set by the single-reset constructor and null in multi-reset mode or after the
        /// parameterless constructor. PrepareReset checks it before the list when it builds the
        /// name shown in the confirmation text.
        /// </summary>
        ResetFunctionDefinition objActualResetFunction = null;
        /// <summary>
        /// Set only by the multi-reset constructor. The displayed name comes from its first entry
        /// and every entry gets its own request string, so the list must hold at least one item or
        /// indexing entry 0 throws.
        /// </summary>
        List<ResetFunctionDefinition> objActualResetFunctionList = null;
        private XMLReader xmlTextaccess;
        /// <summary>
        /// Static, so it is shared by every instance of the control. The first constructor that
        /// receives a reset function creates it and later instances reuse it. PrepareReset reads
        /// its CommunicationProtocol to choose between the KWP and UDS paths.
        /// </summary>
        private static VDT.ApplicationFramework.Global objGlobalDPLink = null;

        /// <summary>
        /// Tooltip texts for the completion states, filled from the Messages resources by
        /// GetMessageTexts. They stay empty strings if that method has not run.
        /// </summary>
        private string TXTtoolTipResetOK = "";
        private string TXTtoolTipResetOKregistered = "";
        private string TXTtoolTipResetSubFunctionNotSupported = "";
        private string TXTtoolTipResetError = "";
        private string TXTtoolTipResetNoUserRight = "";
        /// <summary>
        /// Title, message and detail prefix for the confirmation box. PrepareReset appends a space
        /// and the localized function name to the detail prefix.
        /// </summary>
        private string TXTResetfunctionInfo;
        private string TXTResetfunctionMessage;
        private string TXTResetfunctionDetails;
        /// <summary>
        /// Chooses between the two parallel paths in LoadResetFunction, PrepareReset and the
        /// worker: the single-function fields or the list fields.
        /// </summary>
        private bool bIsMultiResetControl;



        /// <summary>
        /// This contructor do initialise the control for non multireset
        /// </summary>
        public VDTResetFunctionUserControl()
        {
            // Leaves both function fields null and loads no texts. It also does not call
            // LoadResetFunction, so the control keeps the look defined in its XAML.
            InitializeComponent();
            bIsMultiResetControl = false;
        }

        /// <summary>
        /// This contructor do initialise the control for a single reset
        /// </summary>
        /// <param name="resetFunction"></param>
        public VDTResetFunctionUserControl(ResetFunctionDefinition resetFunction)
        {
            InitializeComponent();
            objActualResetFunction = resetFunction;
            objActualResetFunctionList = null;
            bIsMultiResetControl = false;
            if (objGlobalDPLink == null)
            {
                // Created lazily and kept in the static field, so one Global object serves all
                // instances.
                objGlobalDPLink = new VDT.ApplicationFramework.Global();
            }
            // GetMessageTexts fills the tooltip and dialog strings that PrepareReset and the
            // completion handler use later. LoadResetFunction then sets the initial icon, the name
            // and the enabled state.
            GetMessageTexts();
            LoadResetFunction();
        }

        /// <summary>
        /// This contructor do initialise the control for a multi reset
        /// </summary>
        /// <param name="resetFunctions"></param>
        public VDTResetFunctionUserControl(List<ResetFunctionDefinition> resetFunctions)
        {
            InitializeComponent();
            objActualResetFunction = null;
            objActualResetFunctionList = resetFunctions;
            // Marks this control as a group. The worker sends the list fields in one call and
            // judges the whole group by the first reply.
            bIsMultiResetControl = true;
            if (objGlobalDPLink == null)
            {
                objGlobalDPLink = new VDT.ApplicationFramework.Global();
            }
            GetMessageTexts();
            LoadResetFunction();
        }

        private void GetMessageTexts()
        {
            // Looks up strings in the Messages resource of the localization assembly for the
            // current UI culture. GetString returns null for a key that does not exist.
            System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);

            this.TXTtoolTipResetOK = resourceManager.GetString("TT_ResetDone");
            this.TXTtoolTipResetOKregistered = resourceManager.GetString("TT_ResetReg");
            this.TXTtoolTipResetSubFunctionNotSupported = resourceManager.GetString("TT_ResetNA");
            this.TXTtoolTipResetError = resourceManager.GetString("TT_ResetError");
            this.TXTtoolTipResetNoUserRight = resourceManager.GetString("TT_ResetNoRights");

            this.TXTResetfunctionInfo = resourceManager.GetString("ResetFunc");
            this.TXTResetfunctionMessage = resourceManager.GetString("ResetDoIt");
            this.TXTResetfunctionDetails = resourceManager.GetString("ResetFeature");
        }


        #region Functions

        /// <summary>
        /// This function loads the reset function to GUI
        /// </summary>
        private void LoadResetFunction()
        {
            ((ImageOpacityClass)Resources["IconVisibilityNAOpacity"]).Opacity = 1.0;
            // Starts from the not-available state: the N/A icon and the name "n.a.". If neither a
            // function nor a list was given, the control stays like this and the button and
            // hyperlink are not enabled here.
            NameLable.Text = "n.a.";
            if ((objActualResetFunction != null) || (objActualResetFunctionList != null))
            {
                ((ImageOpacityClass)Resources["IconVisibilityBlueOKOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityDisabledOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityEmptyOpacity"]).Opacity = 1.0;
                ((ImageOpacityClass)Resources["IconVisibilityErrorOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityGrayOKOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityNAOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityBusyOpacity"]).Opacity = 0.0;
                
                // A single control shows its own function name and a multi-reset control shows the
                // name of the first list entry. The German name is used only when the control
                // language is German, and the English name otherwise.
                if (!bIsMultiResetControl)
                {
                    if (VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.ActualControlLanguage == VDT.BasicApplicationLayer.LanguageCodesControl.German)
                    {
                        NameLable.Text = objActualResetFunction.NameDE;
                    }
                    else
                    {
                        NameLable.Text = objActualResetFunction.NameEN;
                    }
                }
                else
                {
                    if (VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.ActualControlLanguage == VDT.BasicApplicationLayer.LanguageCodesControl.German)
                    {
                        NameLable.Text = objActualResetFunctionList[0].NameDE;
                    }
                    else
                    {
                        NameLable.Text = objActualResetFunctionList[0].NameEN;
                    }
                }
                // Enabled only when there is something to reset. The empty icon set above marks a
                // function that has not been run yet.
                ResetButton.IsEnabled = true;
                ResetHyperLink.IsEnabled = true;
            }
        }
        #endregion        



        #region EventHandler

        /// <summary>
        /// This function asks for confirmation and starts the reset
        /// </summary>
        private void PrepareReset()
        {
            // Detail text for the confirmation box: the feature prefix, a space, then the name of
            // the single function or of the first list entry, in German or English depending on
            // the control language.
            string text = TXTResetfunctionDetails + " ";
            if (objActualResetFunction != null)
            {
                if (VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.ActualControlLanguage == VDT.BasicApplicationLayer.LanguageCodesControl.German)
                {
                    text += objActualResetFunction.NameDE;
                }
                else
                {
                    text += objActualResetFunction.NameEN;
                }
            }
            else if (objActualResetFunctionList != null)
            {
                if (VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.ActualControlLanguage == VDT.BasicApplicationLayer.LanguageCodesControl.German)
                {
                    text += objActualResetFunctionList[0].NameDE;
                }
                else
                {
                    text += objActualResetFunctionList[0].NameEN;
                }
            }
            // The KWP branch runs only when the protocol is KWP and the technician confirms. Under
            // KWP a Cancel falls through and changes nothing; only a protocol that is neither KWP
            // nor UDS reaches the final else branch and shows the disabled icon.
            if ((objGlobalDPLink.CommunicationProtocol == VDT.DiagnosticLayer.Defines.ComProtocolTyp.KWP) && (VDTMessageBox.VDTMessageBox.Show(TXTResetfunctionInfo, TXTResetfunctionMessage, text, VDTMessageBoxButtons.OKCancel) == VDTMessageBoxResult.Ok))
            {
                ((ImageOpacityClass)Resources["IconVisibilityBlueOKOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityDisabledOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityEmptyOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityErrorOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityGrayOKOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityNAOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityBusyOpacity"]).Opacity = 1.0;
                // The button and hyperlink stay disabled while the worker runs. The completion
                // handler enables them again for OK, OKregistered and IFMError, or when it throws.
                ResetButton.IsEnabled = false;
                ResetHyperLink.IsEnabled = false;
                if (!bIsMultiResetControl)
                {
                    // KWP requests are written as hex-byte strings. For a SID of 0x0A, X2 formats
                    // it as "0A", which gives the write request "3B 0A 01"
                    // (WriteDataByLocalIdentifier) and the read-back "21 0A"
                    // (ReadDataByLocalIdentifier). The worker parses the read-back reply to decide
                    // the result.
                    ResetRequestSID = "3B " + objActualResetFunction.KWPAccess.SID.ToString("X2") + " 01";
                    QueckRequest = "21 " + objActualResetFunction.KWPAccess.SID.ToString("X2");
                    ResetRequestSIDList = null;
                    QueckRequestList = null;
                }
                else
                {
                    // Builds one write request and one read request per list entry, in list order.
                    // The worker passes each list whole to a single SendRequest call.
                    ResetRequestSIDList = new List<string>();
                    QueckRequestList = new List<string>();

                    foreach (ResetFunctionDefinition singleResetFunction in objActualResetFunctionList)
                    {
                        string resetRequestSID = "3B " + singleResetFunction.KWPAccess.SID.ToString("X2") + " 01";
                        string queckRequest = "21 " + singleResetFunction.KWPAccess.SID.ToString("X2");
                        ResetRequestSIDList.Add(resetRequestSID);
                        QueckRequestList.Add(queckRequest);
                    }
                }
                // A new worker is created for each confirmed click. DoWork reads the request
                // fields set above, so they must be filled before RunWorkerAsync. The completed
                // handler runs on the UI thread that started the worker, so it can change the
                // icons directly.
                BackgroundWorker bGWorker = new BackgroundWorker();
                bGWorker.DoWork += new DoWorkEventHandler(ResetWorker_DoWork);
                bGWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ResetWorker_RunWorkerCompleted);
                bGWorker.RunWorkerAsync();
                return;
            }
            if (objGlobalDPLink.CommunicationProtocol == VDT.DiagnosticLayer.Defines.ComProtocolTyp.UDS)
            {
                if (VDTMessageBox.VDTMessageBox.Show(TXTResetfunctionInfo, TXTResetfunctionMessage, text, VDTMessageBoxButtons.OKCancel) == VDTMessageBoxResult.Ok)
                {
                    ((ImageOpacityClass)Resources["IconVisibilityBlueOKOpacity"]).Opacity = 0.0;
                    ((ImageOpacityClass)Resources["IconVisibilityDisabledOpacity"]).Opacity = 0.0;
                    ((ImageOpacityClass)Resources["IconVisibilityEmptyOpacity"]).Opacity = 0.0;
                    ((ImageOpacityClass)Resources["IconVisibilityErrorOpacity"]).Opacity = 0.0;
                    ((ImageOpacityClass)Resources["IconVisibilityGrayOKOpacity"]).Opacity = 0.0;
                    ((ImageOpacityClass)Resources["IconVisibilityNAOpacity"]).Opacity = 0.0;
                    ((ImageOpacityClass)Resources["IconVisibilityBusyOpacity"]).Opacity = 1.0;
                    ResetButton.IsEnabled = false;
                    ResetHyperLink.IsEnabled = false;

                    if (!bIsMultiResetControl)
                    {
                        // UDS RoutineControl request: 0x31, sub-function 0x01 (start routine), and
                        // the two-byte routine identifier made of F0 and the SID. For example, SID
                        // 0x0A gives "31 01 F0 0A". No read-back request is built, because the
                        // worker checks the positive reply directly.
                        ResetRequestSID = "31 01 F0 " + objActualResetFunction.UDSAccess.SID.ToString("X2"); ;
                        ResetRequestSIDList = null;
                        QueckRequestList = null;
                    }
                    else
                    {
                        ResetRequestSIDList = new List<string>();
                        QueckRequestList = new List<string>();

                        foreach (ResetFunctionDefinition singleResetFunction in objActualResetFunctionList)
                        {
                            string resetRequestSID = "31 01 F0 " + singleResetFunction.UDSAccess.SID.ToString("X2"); ;
                            ResetRequestSIDList.Add(resetRequestSID);
                            // The UDS path never sends read-back requests, so the read list is set
                            // to null on every pass.
                            QueckRequestList = null;                        
                        }
                    }
                    BackgroundWorker bGWorker = new BackgroundWorker();
                    bGWorker.DoWork += new DoWorkEventHandler(ResetWorker_DoWork);
                    bGWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ResetWorker_RunWorkerCompleted);
                    bGWorker.RunWorkerAsync();
                }
            }
            else if (objGlobalDPLink.CommunicationProtocol != VDT.DiagnosticLayer.Defines.ComProtocolTyp.KWP)
            {
                ((ImageOpacityClass)Resources["IconVisibilityBlueOKOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityDisabledOpacity"]).Opacity = 1.0;
                ((ImageOpacityClass)Resources["IconVisibilityEmptyOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityErrorOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityGrayOKOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityNAOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityBusyOpacity"]).Opacity = 0.0;
                // No confirmation is shown and no worker starts, so no request reaches the ECU.
                ResetButton.IsEnabled = false;
            }
        }
        #endregion

        /// <summary>
        /// This function is the event handler for the load reset hyperlink
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The hyperlink, the button and the name label all start the same confirmation and
            // reset flow.
            PrepareReset();
        }

        /// <summary>
        /// This function is the event handler for the reset button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            PrepareReset();
        }

        
        /// <summary>
        /// This function is the event handler for the label beyond the button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NameLable_Click(object sender, RoutedEventArgs e)
        {
            PrepareReset();
        }

        #region BackgroundWorker

        /// <summary>
        /// Request strings handed from PrepareReset on the UI thread to ResetWorker_DoWork on the
        /// worker thread. Single mode uses the two strings and multi mode uses the two lists. Under
        /// UDS the read-back request is not used.
        /// </summary>
        private string ResetRequestSID = "";
        private List<string> ResetRequestSIDList = null;
        private string QueckRequest = "";
        private List<string> QueckRequestList = null;
        void ResetWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Waits 1.1 seconds on the worker thread before the first request. The UI stays
                // responsive and keeps showing the busy icon during the wait.
                System.Threading.Thread.Sleep(1100);
                BackgroundWorker bGWorker = sender as BackgroundWorker;


                Communication com = null;

                // A new Communication object is created for each run, and the same object sends
                // both the reset request and any read-back.
                com = new Communication();
                if (!bIsMultiResetControl)
                {
                    CommunicationResult comResult = com.SendRequest(bGWorker, ResetRequestSID);
                    // A ResultState of 0 or more counts as a reply. -100 maps to
                    // SubFunctonNotSupported. Any other negative value maps to IFMError.
                    if (comResult.ResultState >= 0 || comResult.ResultState == -100)
                    {
                        if (comResult.ResultState == -100)
                        {
                            e.Result = ResetResult.SubFunctonNotSupported;
                        }
                        else
                        {
                            // The protocol is taken from the Communication object here, not from
                            // the shared Global object that PrepareReset used to build the
                            // request.
                            if (com.GetProtocolInfo() == VDT.DiagnosticLayer.Defines.ComProtocolTyp.UDS)
                            {
                                // A positive UDS RoutineControl reply starts with 0x71 (0x31 +
                                // 0x40) and echoes sub-function 01 and the identifier. A reply
                                // such as "71 01 F0 0A" therefore means OK, and anything else
                                // counts as not supported.
                                if ((comResult.Result.Length > 2) && (comResult.Result.IndexOf("71 01 F0") == 0))
                                    {
                                        e.Result = ResetResult.OK;
                                    }
                                    else
                                    {
                                        e.Result = ResetResult.SubFunctonNotSupported;
                                    }
                            }
                            else
                            {
                                // Under KWP the reply to the write request is not inspected. The
                                // read-back of the same local identifier decides the result.
                                CommunicationResult result2 = com.SendRequest(bGWorker, QueckRequest);
                                if (result2.ResultState >= 0 || result2.ResultState == -100)
                                {
                                    if (result2.ResultState == -100)
                                    {
                                        e.Result = ResetResult.SubFunctonNotSupported;
                                    }
                                    else
                                    {
                                        // Reads the third byte of a reply made of space-separated
                                        // hex pairs. For "61 0A 04", characters 6 and 7 are "04",
                                        // which gives 4 and OK; "03" gives OKregistered; any other
                                        // value gives not supported. Convert.ToInt32 reads the
                                        // pair as decimal, so a pair with a hex letter, or a reply
                                        // shorter than eight characters, throws and ends as
                                        // IFMError in the catch block.
                                        int iResult = Convert.ToInt32(result2.Result.Trim().Substring(6, 2));
                                        if (iResult == 4)
                                        {
                                            e.Result = ResetResult.OK;
                                        }
                                        else if (iResult == 3)
                                        {
                                            e.Result = ResetResult.OKregistered;
                                        }
                                        else
                                        {
                                            e.Result = ResetResult.SubFunctonNotSupported;
                                        }
                                    }

                                }
                                else
                                {
                                    e.Result = ResetResult.IFMError;
                                }
                            }
                        }
                    }
                    else
                    {
                        e.Result = ResetResult.IFMError;
                    }
                }
                else
                {
                    // Multi mode sends the whole request list in one SendRequest call. It judges
                    // the group by the combined ResultState and only the first entry of
                    // ResultList.
                    CommunicationResult comResult = com.SendRequest(bGWorker, ResetRequestSIDList);
                    if (comResult.ResultState >= 0 || comResult.ResultState == -100)
                    {
                        if (comResult.ResultState == -100)
                        {
                            e.Result = ResetResult.SubFunctonNotSupported;
                        }
                        else
                        {
                            if (com.GetProtocolInfo() == VDT.DiagnosticLayer.Defines.ComProtocolTyp.UDS)
                            {
                                // Under UDS, a null ResultList is treated as not supported.
                                if (comResult.ResultList != null)
                                {
                                    if ((comResult.ResultList[0].Length > 2) && (comResult.ResultList[0].IndexOf("71 01 F0") == 0))
                                    {
                                        e.Result = ResetResult.OK;
                                    }
                                    else
                                    {
                                        e.Result = ResetResult.SubFunctonNotSupported;
                                    }
                                }
                                else
                                {
                                    e.Result = ResetResult.SubFunctonNotSupported;
                                }
                            }
                            else
                            {
                                // Sends all read-back requests together. As in single mode, the
                                // third byte of the first reply decides the result for the whole
                                // group.
                                CommunicationResult result2 = com.SendRequest(bGWorker, QueckRequestList);
                                if (result2.ResultState >= 0 || result2.ResultState == -100)
                                {
                                    if (result2.ResultState != -100)
                                    {
                                        if (result2.ResultList != null)
                                        {
                                            int iResult = Convert.ToInt32(result2.ResultList[0].Trim().Substring(6, 2));
                                            if (iResult == 4)
                                            {
                                                e.Result = ResetResult.OK;
                                            }
                                            else if (iResult == 3)
                                            {
                                                e.Result = ResetResult.OKregistered;
                                            }
                                            else
                                            {
                                                e.Result = ResetResult.SubFunctonNotSupported;
                                            }
                                        }
                                    }

                                }
                                else
                                {
                                    e.Result = ResetResult.IFMError;
                                }
                            }
                        }
                    }
                    else
                    {
                        e.Result = ResetResult.IFMError;
                    }                
                }
                
            }
            catch (Exception ex)
            {
                // Any exception on the worker thread, including the parse failures above, is
                // logged and reported as IFMError. The completed handler therefore gets a result
                // instead of an error.
                Logger objLogger = new Logger();
                objLogger.Log(ex);
                e.Result = ResetResult.IFMError;
            }
        }

        void ResetWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Clears the tooltip first, so a result that matches no case leaves the row with
                // no tooltip and with the button and hyperlink still disabled.
                ToolTiper.ToolTip = "";
                // e.Result holds the boxed ResetResult that ResetWorker_DoWork set.
                switch ((ResetResult)e.Result)
                {
                    // OK shows the blue check icon and enables the controls again, so the reset
                    // can be run again.
                    case ResetResult.OK:
                        {                            
                            ResetButton.IsEnabled = true;
                            ResetHyperLink.IsEnabled = true;

                            ((ImageOpacityClass)Resources["IconVisibilityBlueOKOpacity"]).Opacity = 1.0;
                            ((ImageOpacityClass)Resources["IconVisibilityDisabledOpacity"]).Opacity = 0.0;
                            ((ImageOpacityClass)Resources["IconVisibilityEmptyOpacity"]).Opacity = 0.0;
                            ((ImageOpacityClass)Resources["IconVisibilityErrorOpacity"]).Opacity = 0.0;
                            ((ImageOpacityClass)Resources["IconVisibilityGrayOKOpacity"]).Opacity = 0.0;
                            ((ImageOpacityClass)Resources["IconVisibilityNAOpacity"]).Opacity = 0.0;
                            ((ImageOpacityClass)Resources["IconVisibilityBusyOpacity"]).Opacity = 0.0;
                            ToolTiper.ToolTip = TXTtoolTipResetOK;
                        }
                        break;

                    // A registered reset shows the gray check icon with its own tooltip, and the
                    // controls are enabled again.
                    case ResetResult.OKregistered:
                        {
                            ResetButton.IsEnabled = true;
                            ResetHyperLink.IsEnabled = true;
                            ((ImageOpacityClass)Resources["IconVisibilityBlueOKOpacity"]).Opacity = 0.0;
                            ((ImageOpacityClass)Resources["IconVisibilityDisabledOpacity"]).Opacity = 0.0;
                            ((ImageOpacityClass)Resources["IconVisibilityEmptyOpacity"]).Opacity = 0.0;
                            ((ImageOpacityClass)Resources["IconVisibilityErrorOpacity"]).Opacity = 0.0;
                            ((ImageOpacityClass)Resources["IconVisibilityGrayOKOpacity"]).Opacity = 1.0;
                            ((ImageOpacityClass)Resources["IconVisibilityNAOpacity"]).Opacity = 0.0;
                            ((ImageOpacityClass)Resources["IconVisibilityBusyOpacity"]).Opacity = 0.0;
                            ToolTiper.ToolTip = TXTtoolTipResetOKregistered;
                        }
                        break;
                    
                    // Not supported shows the N/A icon. The button and hyperlink stay disabled
                    // after this result.
                    case ResetResult.SubFunctonNotSupported:
                        {
                            ResetButton.IsEnabled = false;
                            ResetHyperLink.IsEnabled = false;
                            ((ImageOpacityClass)Resources["IconVisibilityBlueOKOpacity"]).Opacity = 0.0;
                            ((ImageOpacityClass)Resources["IconVisibilityDisabledOpacity"]).Opacity = 0.0;
                            ((ImageOpacityClass)Resources["IconVisibilityEmptyOpacity"]).Opacity = 0.0;
                            ((ImageOpacityClass)Resources["IconVisibilityErrorOpacity"]).Opacity = 0.0;
                            ((ImageOpacityClass)Resources["IconVisibilityGrayOKOpacity"]).Opacity = 0.0;
                            ((ImageOpacityClass)Resources["IconVisibilityNAOpacity"]).Opacity = 1.0;
                            ((ImageOpacityClass)Resources["IconVisibilityBusyOpacity"]).Opacity = 0.0;
                            ToolTiper.ToolTip = TXTtoolTipResetSubFunctionNotSupported;
                        }
                        break;
                    
                    // A communication error shows the error icon and enables the controls again,
                    // so the technician can retry.
                    case ResetResult.IFMError:
                        {
                            ResetButton.IsEnabled = true;
                            ResetHyperLink.IsEnabled = true;
                            ((ImageOpacityClass)Resources["IconVisibilityBlueOKOpacity"]).Opacity = 0.0;
                            ((ImageOpacityClass)Resources["IconVisibilityDisabledOpacity"]).Opacity = 0.0;
                            ((ImageOpacityClass)Resources["IconVisibilityEmptyOpacity"]).Opacity = 0.0;
                            ((ImageOpacityClass)Resources["IconVisibilityErrorOpacity"]).Opacity = 1.0;
                            ((ImageOpacityClass)Resources["IconVisibilityGrayOKOpacity"]).Opacity = 0.0;
                            ((ImageOpacityClass)Resources["IconVisibilityNAOpacity"]).Opacity = 0.0;
                            ((ImageOpacityClass)Resources["IconVisibilityBusyOpacity"]).Opacity = 0.0;
                            ToolTiper.ToolTip = TXTtoolTipResetError;
                        }
                        break;
                    
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure while applying the result is logged and shown as the
                // communication-error state, with the button and hyperlink enabled again.
                Logger objLogger = new Logger();
                objLogger.Log(ex);
                ResetButton.IsEnabled = true;
                ResetHyperLink.IsEnabled = true;
                ((ImageOpacityClass)Resources["IconVisibilityBlueOKOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityDisabledOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityEmptyOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityErrorOpacity"]).Opacity = 1.0;
                ((ImageOpacityClass)Resources["IconVisibilityGrayOKOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityNAOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityBusyOpacity"]).Opacity = 0.0;
                ToolTiper.ToolTip = TXTtoolTipResetError;
            }
        }
        #endregion  
    }
}
