/*
 * A WPF navigation page that serves as a menu of service tools. When the page loads, it sets the
 * window title and picks a background from application settings: the animated Aurora control, a
 * user image, or plain white. It then shows or hides each tool button according to the security
 * manager's feature checks. The buttons fall into three groups, and each group's header is
 * collapsed when none of its buttons is granted. Each click handler builds a new instance of the
 * target page and navigates to it through the page's NavigationService. The only state kept across
 * loads is the Aurora control in objAurora.
 */
namespace CallaRel.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.Windows.Navigation;
    using System.Diagnostics.CodeAnalysis;

    using VDT.BasicApplicationLayer.Security;
    using VDT.ApplicationFramework;

    public partial class VDTDispatcherService : VDTPage
    {
        #region Private members

        /// <summary>
        /// The background animation control. It stays null until the first load that has the
        /// animation enabled, and is then kept so later loads reuse the same instance. The
        /// user-image and white branches pass it to Remove even if it was never created.
        /// </summary>
        private ZenririxDiagnosticThemes.ZenririxAurora objAurora;

        #endregion

        #region Construction and Dispose

        /// <summary>
        /// InitializeComponent builds the XAML-defined elements, such as TheBackground and the
        /// named tool buttons. It has to run before the Loaded handler touches them, because those
        /// fields are null until then.
        /// </summary>
        public VDTDispatcherService()
        {
            this.InitializeComponent();
        }

        #endregion //Construction and Dispose

        #region Event-Handler

        /// <summary>
        /// WPF can raise Loaded more than once, for example when the page re-enters the visual tree
        /// after navigating back. So the background choice and the rights check are redone on every
        /// load rather than only once.
        /// </summary>
        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The title is built as application name, a spaced dash, then the page's own Title. An
            // application named "Tool" and a page titled "Service" give "Tool - Service".
            objGlobalDPLink.WindowTitle = base.objAppInfo.ApplicationName + " - " + base.Title;

            // The three background options are checked in order. When both the animation and the
            // user image are enabled in settings, the animation wins and the image setting is
            // ignored.
            if (VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.ActivateAurora)
            {
                //Start Background animation if activated
                try
                {
                    // Reuses the control created on an earlier load instead of building a second
                    // animation.
                    if (objAurora == null)
                    {
                        objAurora = new ZenririxDiagnosticThemes.ZenririxAurora();
                    }
                    // Inserting at index 0 makes the animation the first child, so later children
                    // are drawn on top of it and the buttons stay above the background. Any
                    // exception here is logged and the page continues without the animation.
                    this.TheBackground.Children.Insert(0, objAurora);
                }
                catch (Exception ex)
                {
                    //If exception try an empty backgroud with this message in log file!
                    objLogger.Log(ex);
                }
            }
            else if (VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.ActivateUserImage)
            {
                //Set UserImage as background if allowed
                try
                {
                    // The brush is built straight from the configured path. An invalid path makes
                    // the Uri constructor throw, which lands in the catch below. In that case the
                    // background and children stay as they were and the removal on the next lines
                    // does not run.
                    ImageBrush objBrush = new ImageBrush(new BitmapImage(new Uri(VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.UserImagePath)));
                    this.TheBackground.Background = objBrush;
                    // Removing the animation child matters because it would otherwise cover the
                    // image brush set on the panel itself.
                    this.TheBackground.Children.Remove(objAurora);
                }
                catch (Exception ex)
                {
                    //If exception try an empty backgroud with this message in log file!
                    objLogger.Log(ex);
                }
            }
            else
            {
                //Take white colored background, if neither animation nor user image is activated
                try
                {
                    // All four ARGB components at 255 give fully opaque white.
                    this.TheBackground.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                    this.TheBackground.Children.Remove(objAurora);
                }
                catch (Exception ex)
                {
                    objLogger.Log(ex);

                    // The removal is repeated here so the animation still comes off the background
                    // when setting the brush failed before the first Remove ran.
                    this.TheBackground.Children.Remove(objAurora);
                }
            }
            // Background errors are caught inside each branch, so a failed background still leads
            // on to the rights check and the buttons are filtered either way.
            SetUserRights();
        }

        /// <summary>
        /// Each button follows the same pattern. If the security manager grants its feature, the
        /// button is made Visible and enabled. Otherwise it is Collapsed, which also frees its
        /// layout space, and disabled so it cannot be clicked. The buttons are checked in three
        /// groups, each closed by its own header check. This code only ever collapses a header and
        /// never sets one back to Visible.
        /// </summary>
        private void SetUserRights()
        {
            // Records whether at least one button in the current group was granted. It is what
            // decides whether that group's header is kept.
            bool blnFunctionAccess = false;
            //Anzeigen der unterschiedlichen Buttons in Abhängigkeit der Benutzerrechte
            if (objSecurityManager.AccessFeature(ALADINServiceFeatures.ReprogMonkey))
            {
                blnFunctionAccess = true;
                this.LogFilers.Visibility = Visibility.Visible;
                this.LogFilers.IsEnabled = true;
            }
            else
            {
                this.LogFilers.Visibility = Visibility.Collapsed;
                this.LogFilers.IsEnabled = false;
            }
            if (objSecurityManager.AccessFeature(ALADINServiceFeatures.ECUFileListExport))
            {
                blnFunctionAccess = true;
                this.ECUFileListExport.Visibility = Visibility.Visible;
                this.ECUFileListExport.IsEnabled = true;
            }
            else
            {
                this.ECUFileListExport.Visibility = Visibility.Collapsed;
                this.ECUFileListExport.IsEnabled = false;
            }
            // Closes the first group, made of LogFilers and ECUFileListExport. A user who has
            // neither ReprogMonkey nor ECUFileListExport loses the HeaderDevelopers header along
            // with both buttons.
            if (!blnFunctionAccess)
            {
                this.HeaderDevelopers.Visibility = Visibility.Collapsed;
            }

            // The flag is reset here so that a right from the first group cannot keep the second
            // group's header visible.
            blnFunctionAccess = false;
            // The second group runs from TestBox through ECUFileConverter, covering four buttons
            // under HeaderHelpers.
            if (objSecurityManager.AccessFeature(ALADINServiceFeatures.DevTools))
            {
                blnFunctionAccess = true;
                this.TestBox.Visibility = Visibility.Visible;
                this.TestBox.IsEnabled = true;
            }
            else
            {
                this.TestBox.Visibility = Visibility.Collapsed;
                this.TestBox.IsEnabled = false;
            }

            if (objSecurityManager.AccessFeature(ALADINServiceFeatures.EventListExporter))
            {
                blnFunctionAccess = true;
                this.EventListExport.Visibility = Visibility.Visible;
                this.EventListExport.IsEnabled = true;
            }
            else
            {
                this.EventListExport.Visibility = Visibility.Collapsed;
                this.EventListExport.IsEnabled = false;
            }
            if (objSecurityManager.AccessFeature(ALADINServiceFeatures.DIWACalculation))
            {
                blnFunctionAccess = true;
                this.DiwaCalculator.Visibility = Visibility.Visible;
                this.DiwaCalculator.IsEnabled = true;
            }
            else
            {
                this.DiwaCalculator.Visibility = Visibility.Collapsed;
                this.DiwaCalculator.IsEnabled = false;
            }
            if (objSecurityManager.AccessFeature(ALADINServiceFeatures.ECUFileConverter))
            {
                blnFunctionAccess = true;
                this.ECUFileConverter.Visibility = Visibility.Visible;
                this.ECUFileConverter.IsEnabled = true;
            }
            else
            {
                this.ECUFileConverter.Visibility = Visibility.Collapsed;
                this.ECUFileConverter.IsEnabled = false;
            }
            // If none of DevTools, EventListExporter, DIWACalculation or ECUFileConverter is
            // granted, HeaderHelpers is collapsed.
            if (!blnFunctionAccess)
            {
                this.HeaderHelpers.Visibility = Visibility.Collapsed;
            }

            // Reset again before the third group, which runs from ResetFunctions down to SORT
            // under HeaderService.
            blnFunctionAccess = false;
            if (objSecurityManager.AccessFeature(ALADINServiceFeatures.Reset))
            {
                blnFunctionAccess = true;
                this.ResetFunctions.Visibility = Visibility.Visible;
                this.ResetFunctions.IsEnabled = true;
            }
            else
            {
                this.ResetFunctions.Visibility = Visibility.Collapsed;
                this.ResetFunctions.IsEnabled = false;
            }
            if (objSecurityManager.AccessFeature(ALADINServiceFeatures.TransmissionInterfaceManager))
            {
                blnFunctionAccess = true;
                this.TIMFunctions.Visibility = Visibility.Visible;
                this.TIMFunctions.IsEnabled = true;
            }
            else
            {
                this.TIMFunctions.Visibility = Visibility.Collapsed;
                this.TIMFunctions.IsEnabled = false;
            }
            if (objSecurityManager.AccessFeature(ALADINServiceFeatures.StorePointSequence))
            {
                blnFunctionAccess = true;
                this.SPconfiguration.Visibility = Visibility.Visible;
                this.SPconfiguration.IsEnabled = true;
            }
            else
            {
                this.SPconfiguration.Visibility = Visibility.Collapsed;
                this.SPconfiguration.IsEnabled = false;
            }
            if (objSecurityManager.AccessFeature(ALADINServiceFeatures.EndOfLine))
            {
                blnFunctionAccess = true;
                this.EOLconfiguration.Visibility = Visibility.Visible;
                this.EOLconfiguration.IsEnabled = true;
            }
            else
            {
                this.EOLconfiguration.Visibility = Visibility.Collapsed;
                this.EOLconfiguration.IsEnabled = false;
            }
            // The ActuatorTest feature is checked a second time further down for the RelaisTest
            // button. The two buttons are therefore always shown or hidden together.
            if (objSecurityManager.AccessFeature(ALADINServiceFeatures.ActuatorTest))
            {
                blnFunctionAccess = true;
                this.ActuatorTest.Visibility = Visibility.Visible;
                this.ActuatorTest.IsEnabled = true;
            }
            else
            {
                this.ActuatorTest.Visibility = Visibility.Collapsed;
                this.ActuatorTest.IsEnabled = false;
            }
            if (objSecurityManager.AccessFeature(ALADINServiceFeatures.EventMonitor))
            {
                blnFunctionAccess = true;
                this.EventMonitor.Visibility = Visibility.Visible;
                this.EventMonitor.IsEnabled = true;
            }
            else
            {
                this.EventMonitor.Visibility = Visibility.Collapsed;
                this.EventMonitor.IsEnabled = false;
            }
            // The VehicleMonitor feature controls the button named TransmissionMonitor. The
            // matching handler is VehicleMonitor_Click, which opens VDTTransmissionMonitor.
            if (objSecurityManager.AccessFeature(ALADINServiceFeatures.VehicleMonitor))
            {
                blnFunctionAccess = true;
                this.TransmissionMonitor.Visibility = Visibility.Visible;
                this.TransmissionMonitor.IsEnabled = true;
            }
            else
            {
                this.TransmissionMonitor.Visibility = Visibility.Collapsed;
                this.TransmissionMonitor.IsEnabled = false;
            }
            if (objSecurityManager.AccessFeature(ALADINServiceFeatures.GearrangeTest))
            {
                blnFunctionAccess = true;
                this.GearRangeSelectorTest.Visibility = Visibility.Visible;
                this.GearRangeSelectorTest.IsEnabled = true;
            }
            else
            {
                this.GearRangeSelectorTest.Visibility = Visibility.Collapsed;
                this.GearRangeSelectorTest.IsEnabled = false;
            }
            if (objSecurityManager.AccessFeature(ALADINServiceFeatures.DigitalIOMux))
            {
                blnFunctionAccess = true;
                this.DigitalIOTest.Visibility = Visibility.Visible;
                this.DigitalIOTest.IsEnabled = true;
            }
            else
            {
                this.DigitalIOTest.Visibility = Visibility.Collapsed;
                this.DigitalIOTest.IsEnabled = false;
            }
            if (objSecurityManager.AccessFeature(ALADINServiceFeatures.BrakingTest))
            {
                blnFunctionAccess = true;
                this.BrakingTest.Visibility = Visibility.Visible;
                this.BrakingTest.IsEnabled = true;
            }
            else
            {
                this.BrakingTest.Visibility = Visibility.Collapsed;
                this.BrakingTest.IsEnabled = false;
            }
            if (objSecurityManager.AccessFeature(ALADINServiceFeatures.LoadTransmitterTest))
            {
                blnFunctionAccess = true;
                this.LoadTransmitterTest.Visibility = Visibility.Visible;
                this.LoadTransmitterTest.IsEnabled = true;
            }
            else
            {
                this.LoadTransmitterTest.Visibility = Visibility.Collapsed;
                this.LoadTransmitterTest.IsEnabled = false;
            }
            if (objSecurityManager.AccessFeature(ALADINServiceFeatures.SensorTest))
            {
                blnFunctionAccess = true;
                this.SensorTest.Visibility = Visibility.Visible;
                this.SensorTest.IsEnabled = true;
            }
            else
            {
                this.SensorTest.Visibility = Visibility.Collapsed;
                this.SensorTest.IsEnabled = false;
            }
            if (objSecurityManager.AccessFeature(ALADINServiceFeatures.ServiceData))
            {
                blnFunctionAccess = true;
                this.ServiceData.Visibility = Visibility.Visible;
                this.ServiceData.IsEnabled = true;
            }
            else
            {
                this.ServiceData.Visibility = Visibility.Collapsed;
                this.ServiceData.IsEnabled = false;
            }
            if (objSecurityManager.AccessFeature(ALADINServiceFeatures.KWPDIWAFlushCockpit))
            {
                blnFunctionAccess = true;
                this.FlushConverter.Visibility = Visibility.Visible;
                this.FlushConverter.IsEnabled = true;
            }
            else
            {
                this.FlushConverter.Visibility = Visibility.Collapsed;
                this.FlushConverter.IsEnabled = false;
            }
            // Same feature as the ActuatorTest button above, so RelaisTest has no separate right
            // of its own.
            if (objSecurityManager.AccessFeature(ALADINServiceFeatures.ActuatorTest))
            {
                blnFunctionAccess = true;
                this.RelaisTest.Visibility = Visibility.Visible;
                this.RelaisTest.IsEnabled = true;
            }
            else
            {
                this.RelaisTest.Visibility = Visibility.Collapsed;
                this.RelaisTest.IsEnabled = false;
            }
            if (objSecurityManager.AccessFeature(ALADINServiceFeatures.WarningLampTest))
            {
                blnFunctionAccess = true;
                this.WarningLampTest.Visibility = Visibility.Visible;
                this.WarningLampTest.IsEnabled = true;
            }
            else
            {
                this.WarningLampTest.Visibility = Visibility.Collapsed;
                this.WarningLampTest.IsEnabled = false;
            }
            if (objSecurityManager.AccessFeature(ALADINServiceFeatures.SORT))
            {
                blnFunctionAccess = true;
                this.SORT.Visibility = Visibility.Visible;
                this.SORT.IsEnabled = true;
            }
            else
            {
                this.SORT.Visibility = Visibility.Collapsed;
                this.SORT.IsEnabled = false;
            }
            // Any single granted feature in the third group keeps HeaderService. For example, a
            // user who has only SORT still sees the header with one button under it.
            if (!blnFunctionAccess)
            {
                this.HeaderService.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Home navigation goes through the global link object instead of this page's
        /// NavigationService.
        /// </summary>
        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            objGlobalDPLink.NavigateHome();
        }

        /// <summary>
        /// Every handler below follows the same pattern. It builds a fresh instance of the target
        /// page on each click and navigates this page's NavigationService to it, so no instance is
        /// shared between clicks.
        /// </summary>
        private void EventListExport_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the other targets, this page and the logger page are taken from the
            // CallaRel.PlugIns namespace.
            CallaRel.PlugIns.VDTEventListMaker objEntry = new CallaRel.PlugIns.VDTEventListMaker();
            this.NavigationService.Navigate(objEntry);
        }

        private void LogFilers_Click(object sender, RoutedEventArgs e)
        {
            CallaRel.PlugIns.VDTLogger objEntry = new CallaRel.PlugIns.VDTLogger();
            this.NavigationService.Navigate(objEntry);
        }

        /// <summary>
        /// Opens VDTTestBox, the button gated by the DevTools feature.
        /// </summary>
        private void TestBox_Click_1(object sender, RoutedEventArgs e)
        {
            VDTTestBox objEntry = new VDTTestBox();
            this.NavigationService.Navigate(objEntry);
        }

        /// <summary>
        /// Opens VDTResetFunctions, gated by the Reset feature.
        /// </summary>
        private void ResetFunctions_Click(object sender, RoutedEventArgs e)
        {
            VDTResetFunctions objEntry = new VDTResetFunctions();
            this.NavigationService.Navigate(objEntry);
        }

        /// <summary>
        /// Opens VDTTIMFunctionsPage, gated by TransmissionInterfaceManager.
        /// </summary>
        private void TIMFunctions_Click_1(object sender, RoutedEventArgs e)
        {
            VDTTIMFunctionsPage objEntry = new VDTTIMFunctionsPage();
            this.NavigationService.Navigate(objEntry);
        }

        /// <summary>
        /// Opens VDTSPconfigurationPage, gated by StorePointSequence.
        /// </summary>
        private void SPconfiguration_Click(object sender, RoutedEventArgs e)
        {
            VDTSPconfigurationPage objEntry = new VDTSPconfigurationPage();
            this.NavigationService.Navigate(objEntry);
        }

        /// <summary>
        /// Opens VDTEOL, gated by EndOfLine.
        /// </summary>
        private void EOLconfiguration_Click(object sender, RoutedEventArgs e)
        {
            VDTEOL objEntry = new VDTEOL();
            this.NavigationService.Navigate(objEntry);
        }

        private void EventMonitor_Click(object sender, RoutedEventArgs e)
        {
            VDTEventMonitor objEntry = new VDTEventMonitor();
            this.NavigationService.Navigate(objEntry);
        }

        /// <summary>
        /// Opens VDTActuatorTestDIWA, one of the two targets reachable with the ActuatorTest
        /// feature.
        /// </summary>
        private void ActuatorTest_Click(object sender, RoutedEventArgs e)
        {
            VDTActuatorTestDIWA objEntry = new VDTActuatorTestDIWA();
            this.NavigationService.Navigate(objEntry);
        }

        /// <summary>
        /// The handler name refers to the vehicle monitor feature, while the page it opens is
        /// VDTTransmissionMonitor.
        /// </summary>
        private void VehicleMonitor_Click(object sender, RoutedEventArgs e)
        {
            VDTTransmissionMonitor objEntry = new VDTTransmissionMonitor();
            this.NavigationService.Navigate(objEntry);
        }

        /// <summary>
        /// Opens VDTServiceData, gated by the ServiceData feature.
        /// </summary>
        private void ServiceData_Click(object sender, RoutedEventArgs e)
        {
            VDTServiceData objEntry = new VDTServiceData();
            this.NavigationService.Navigate(objEntry);
        }

        /// <summary>
        /// Opens VDTEcuFileDataExport, the only target in the first group besides the plugin
        /// logger.
        /// </summary>
        private void ECUFileListExport_Click(object sender, RoutedEventArgs e)
        {
            VDTEcuFileDataExport objEntry = new VDTEcuFileDataExport();
            this.NavigationService.Navigate(objEntry);
        }

        /// <summary>
        /// Opens VDTFlushConverterDIWAKWP, gated by KWPDIWAFlushCockpit.
        /// </summary>
        private void FlushConverter_Click(object sender, RoutedEventArgs e)
        {
            VDTFlushConverterDIWAKWP objEntry = new VDTFlushConverterDIWAKWP();
            this.NavigationService.Navigate(objEntry);
        }

        /// <summary>
        /// Opens VDTDIWACalculator, gated by DIWACalculation.
        /// </summary>
        private void DiwaCalculator_Click(object sender, RoutedEventArgs e)
        {
            VDTDIWACalculator objEntry = new VDTDIWACalculator();
            this.NavigationService.Navigate(objEntry);
        }

        /// <summary>
        /// Opens VDTGearRangeTest, gated by the GearrangeTest feature.
        /// </summary>
        private void GearRangeSelectorTest_Click(object sender, RoutedEventArgs e)
        {
            VDTGearRangeTest objEntry = new VDTGearRangeTest();
            this.NavigationService.Navigate(objEntry);
        }

        /// <summary>
        /// Opens VDTDigitalIO, gated by DigitalIOMux.
        /// </summary>
        private void DigitalIOTest_Click(object sender, RoutedEventArgs e)
        {
            VDTDigitalIO objEntry = new VDTDigitalIO();
            this.NavigationService.Navigate(objEntry);
        }

        /// <summary>
        /// Opens VDTBrakingTest, gated by BrakingTest.
        /// </summary>
        private void BrakingTest_Click(object sender, RoutedEventArgs e)
        {
            VDTBrakingTest objEntry = new VDTBrakingTest();
            this.NavigationService.Navigate(objEntry);
        }

        /// <summary>
        /// Opens VDTLoadTransmitterTest, gated by LoadTransmitterTest.
        /// </summary>
        private void LoadTransmitterTest_Click(object sender, RoutedEventArgs e)
        {
            VDTLoadTransmitterTest objEntry = new VDTLoadTransmitterTest();
            this.NavigationService.Navigate(objEntry);
        }

        /// <summary>
        /// Opens VDTSensorTest, gated by SensorTest.
        /// </summary>
        private void SensorTest_Click(object sender, RoutedEventArgs e)
        {
            VDTSensorTest objEntry = new VDTSensorTest();
            this.NavigationService.Navigate(objEntry);
        }

        /// <summary>
        /// Opens VDTRelaisTest. Its button shares the ActuatorTest right with the actuator test
        /// page.
        /// </summary>
        private void RelaisTest_Click(object sender, RoutedEventArgs e)
        {
            VDTRelaisTest objEntry = new VDTRelaisTest();
            this.NavigationService.Navigate(objEntry);
        }

        /// <summary>
        /// Opens VDTWarningLampTest, gated by WarningLampTest.
        /// </summary>
        private void WarningLampTest_Click(object sender, RoutedEventArgs e)
        {
            VDTWarningLampTest objEntry = new VDTWarningLampTest();
            this.NavigationService.Navigate(objEntry);
        }

        /// <summary>
        /// Opens VDTECUFileConverter, gated by the ECUFileConverter feature in the second group.
        /// </summary>
        private void ECUFileConverter_Click(object sender, RoutedEventArgs e)
        {
            VDTECUFileConverter objEntry = new VDTECUFileConverter();
            this.NavigationService.Navigate(objEntry);
        }

        /// <summary>
        /// Opens VDTSORTDriver, gated by the SORT feature, which is the last check in the third
        /// group.
        /// </summary>
        private void SORT_Click(object sender, RoutedEventArgs e)
        {
            VDTSORTDriver objEntry = new VDTSORTDriver();
            this.NavigationService.Navigate(objEntry);
        }

        #endregion Event-Handler
    }
}
