using System;
using System.Windows.Controls;
using System.Windows.Media;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.DiagnosticLayer.Measurement;
using ZenririxDiagnosticThemes.Measurement;
using SolenoidState = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState;

namespace CallaRel.Pages
{
    ///<summary>Converts the state of a measurement to the appropriate image</summary>
    public class MeasurementSolenoidImageConverter : System.Windows.Data.IValueConverter
    {
        ///<summary>Converts a solenoid measurement state to the correct image</summary>
        ///<param name="value">Bound data from the source, solenoid state</param>
        ///<param name="targetType">The target type</param>
        ///<param name="parameter">The unused parameter</param>
        ///<param name="culture">The culture to use in the converter</param>
        public object Convert(object value, Type targetType , object parameter, System.Globalization.CultureInfo culture)
        {
            // Ok and NotOk both give "IconCircleEmpty". Only UnknownState and Exception get their
            // own icons, so a new state must be added here to get a distinct image.
            try
            {
                // Unboxing to SignalStates throws if value is null or another type, for example
                // while a binding is still unresolved. Those cases land in the catch block.
                if ((SignalStates)value == SignalStates.Ok)
                {
                    // make sure to create a new instance of the resource, otherwise an issue will occur if the resource is referenced in multiple locations (another pane also being open) or trying to switch i.e language selection where this converter would attempt to reference a ContentControl that is no longer referenced
                    var image = new Image();
                    // The Image has no parent, so FindResource searches only application and theme
                    // resources, not the page's resources. A missing key throws, and the catch
                    // block below handles it.
                    image.Source = (DrawingImage)image.FindResource("IconCircleEmpty");
                    // Only the DrawingImage is handed back. The temporary Image exists only to
                    // reach FindResource and is dropped here.
                    return image.Source;
                }
                else if ((SignalStates)value == SignalStates.NotOk)
                {
                    // make sure to create a new instance of the resource, otherwise an issue will occur if the resource is referenced in multiple locations (another pane also being open) or trying to switch i.e language selection where this converter would attempt to reference a ContentControl that is no longer referenced
                    var image = new Image();
                    image.Source = (DrawingImage)image.FindResource("IconCircleEmpty");
                    return image.Source;

                }
                else if ((SignalStates)value == SignalStates.UnknownState)
                {
                    // make sure to create a new instance of the resource, otherwise an issue will occur if the resource is referenced in multiple locations (another pane also being open) or trying to switch i.e language selection where this converter would attempt to reference a ContentControl that is no longer referenced
                    var image = new Image();
                    // UnknownState is the only state that shows "IconCircleNA".
                    image.Source = (DrawingImage)image.FindResource("IconCircleNA");
                    return image.Source;
                }
                else if ((SignalStates)value == SignalStates.Exception)
                {
                    // make sure to create a new instance of the resource, otherwise an issue will occur if the resource is referenced in multiple locations (another pane also being open) or trying to switch i.e language selection where this converter would attempt to reference a ContentControl that is no longer referenced
                    var image = new Image();
                    // Exception is the only state that shows "IconCircleError".
                    image.Source = (DrawingImage)image.FindResource("IconCircleError");
                    return image.Source;
                }
                else
                {
                    // make sure to create a new instance of the resource, otherwise an issue will occur if the resource is referenced in multiple locations (another pane also being open) or trying to switch i.e language selection where this converter would attempt to reference a ContentControl that is no longer referenced
                    var image = new Image();
                    // Enum values outside the four handled states show the same neutral icon as Ok
                    // and NotOk.
                    image.Source = (DrawingImage)image.FindResource("IconCircleEmpty");
                    return image.Source;
                }
            }
            catch (Exception exc)
            {
                // Logging here keeps a bad value or missing resource from stopping the page. The
                // user sees the neutral icon instead.
                new Logger().Log(exc);
                // make sure to create a new instance of the resource, otherwise an issue will occur if the resource is referenced in multiple locations (another pane also being open) or trying to switch i.e language selection where this converter would attempt to reference a ContentControl that is no longer referenced
                var image = new Image();
                // The fallback repeats the same lookup with nothing around it. If
                // "IconCircleEmpty" itself is missing, the exception escapes to the binding
                // engine.
                image.Source = (DrawingImage)image.FindResource("IconCircleEmpty");
                return image.Source;
            }
        }

        ///<summary>The convert back method (not supported)</summary>
        ///<param name="value">Bound data from the source</param>
        ///<param name="targetType">The value type</param>
        ///<param name="parameter">The unused parameter</param>
        ///<param name="culture">The culture to use in the converter</param>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Bindings using these converters must be one-way, or this throws as soon as the
            // target pushes a value back.
            throw new System.InvalidOperationException("Converter cannot convert back.");
        }
    }

    ///<summary>Converts the state of a measurement to the true or false</summary>
    public class MeasurementSolenoidActivatedConverter : System.Windows.Data.IValueConverter
    {
        ///<summary>Converts a solenoid measurement state to true or false</summary>
        ///<param name="value">Bound data from the source, solenoid state</param>
        ///<param name="targetType">The target type</param>
        ///<param name="parameter">The unused parameter</param>
        ///<param name="culture">The culture to use in the converter</param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // The result is true when a reading exists, including a failed or exception
                // reading. It is false only for UnknownState and unlisted values.
                if ((SignalStates)value == SignalStates.Ok)
                {
                    return true;
                }
                else if ((SignalStates)value == SignalStates.NotOk)
                {
                    // NotOk still counts as activated here, unlike in
                    // MeasurementSolenoidStateConverter, where it maps to Deactivated.
                    return true;
                }
                else if ((SignalStates)value == SignalStates.UnknownState)
                {
                    return false;
                }
                else if ((SignalStates)value == SignalStates.Exception)
                {
                    // An Exception state still yields true, so the element stays enabled while the
                    // error icon shows.
                    return true;
                }
                else
                {
                    // Unlisted enum values are treated like UnknownState.
                    return false;
                }
            }
            catch (Exception exc)
            {
                // A null or non-SignalStates value reaches here through the failed cast and is
                // logged.
                new Logger().Log(exc);
                // make sure to create a new instance of the resource, otherwise an issue will occur if the resource is referenced in multiple locations (another pane also being open) or trying to switch i.e language selection where this converter would attempt to reference a ContentControl that is no longer referenced
                var image = new Image();
                image.Source = (DrawingImage)image.FindResource("IconCircleEmpty");
                return image.Source;
            }
        }

        ///<summary>The convert back method (not supported)</summary>
        ///<param name="value">Bound data from the source</param>
        ///<param name="targetType">The value type</param>
        ///<param name="parameter">The unused parameter</param>
        ///<param name="culture">The culture to use in the converter</param>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.InvalidOperationException("Converter cannot convert back.");
        }
    }


    ///<summary>Converts the state of a measurement to the appropriate solenoid state</summary>
    public class MeasurementSolenoidStateConverter : System.Windows.Data.IValueConverter
    {
        ///<summary>Converts a solenoid measurement state to the correct state</summary>
        ///<param name="value">Bound data from the source, solenoid state</param>
        ///<param name="targetType">The target type</param>
        ///<param name="parameter">The unused parameter</param>
        ///<param name="culture">The culture to use in the converter</param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Only Ok maps to Activated. Every other state, including unlisted values, draws
                // the valve as Deactivated.
                if ((SignalStates)value == SignalStates.Ok)
                {
                    return SolenoidState.Activated;
                }
                else if ((SignalStates)value == SignalStates.NotOk)
                {
                    return SolenoidState.Deactivated;
                }
                else if ((SignalStates)value == SignalStates.UnknownState)
                {
                    return SolenoidState.Deactivated;
                }
                else if ((SignalStates)value == SignalStates.Exception)
                {
                    return SolenoidState.Deactivated;
                }
                else
                {
                    return SolenoidState.Deactivated;
                }
            }
            catch (Exception exc)
            {
                // A null or non-SignalStates value reaches here through the failed cast and is
                // logged.
                new Logger().Log(exc);
                // make sure to create a new instance of the resource, otherwise an issue will occur if the resource is referenced in multiple locations (another pane also being open) or trying to switch i.e language selection where this converter would attempt to reference a ContentControl that is no longer referenced
                var image = new Image();
                image.Source = (DrawingImage)image.FindResource("IconCircleEmpty");
                return image.Source;
            }
        }

        ///<summary>The convert back method (not supported)</summary>
        ///<param name="value">Bound data from the source</param>
        ///<param name="targetType">The value type</param>
        ///<param name="parameter">The unused parameter</param>
        ///<param name="culture">The culture to use in the converter</param>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.InvalidOperationException("Converter cannot convert back.");
        }
    }


}
