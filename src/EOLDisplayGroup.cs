/*
 * Two bindable view-model classes that raise PropertyChanged so a UI can follow their state.
 * EOLDisplayGroup holds a group's key, display name, tooltip and read-only and configured flags.
 * Its SetNewGroupState has the shape of a PropertyChangedEventHandler, so it can be subscribed to
 * an EOLgroup's PropertyChanged event to copy that group's IsConfigurated. BooleanValue wraps a
 * bool and marks itself Changed on every assignment to Value, even when the value is the same.
 */
using System;
using System.ComponentModel;

using VDT.BasicApplicationLayer.IO.Logging;
using VDT.DiagnosticLayer.EOL.Observable;
using VDT.BasicApplicationLayer.Defines;

namespace CallaRel.Pages
{
    /// <summary>
    /// Class represents EOLDisplayGroup
    /// </summary>
    public class EOLDisplayGroup : INotifyPropertyChanged
    {
        #region Private fields

        string strKey;
        string strDisplayName;
        string strToolTip;
        bool bIsConfigurated;
        bool bIsReadOnly;
        #endregion

        #region Cylce Managment

        /// <summary>
        /// Constructor
        /// </summary>
        public EOLDisplayGroup()
        {
            // Key and DisplayName start as Constants.strNotAvailable, while ToolTip starts empty
            // and both flags start false.
            strKey = Constants.strNotAvailable;
            strDisplayName = Constants.strNotAvailable;
            strToolTip = string.Empty;
            bIsConfigurated = false;
            bIsReadOnly = false;
        }         
        #endregion

        #region public properties

        public string ToolTip
        {
            get { return strToolTip; }                         
            // ToolTip and Key raise no notification, so a bound view does not see changes made
            // after binding.
            set
            {
                strToolTip = value;               
            }
        }

        public string Key 
        {
            get { return strKey; }
            set
            {
                strKey = value;
            }
        }

        public string DisplayName 
        {
            get { return strDisplayName; }
            set
            {
                strDisplayName = value;
                // DisplayName and IsReadOnly notify on every assignment, including one that
                // repeats the current value.
                NotifyPropertyChanged("DisplayName");
            }
        }

        public bool IsReadOnly
        {
            get { return bIsReadOnly; }
            set
            {
                bIsReadOnly = value;
                NotifyPropertyChanged("IsReadOnly");
            }
        }

        public bool IsConfigurated 
        {
            get { return bIsConfigurated; }
            set
            {
                // The equality check means only a real change notifies: setting true twice in a
                // row raises one event.
                if (bIsConfigurated != value)
                {
                    bIsConfigurated = value;
                    NotifyPropertyChanged("IsConfigurated");
                }
            }
        }

       
        /// <summary>
        /// Takes over the configuration state of the sending group
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SetNewGroupState(object sender, PropertyChangedEventArgs e)
        {
            try {
                // If sender is not an EOLgroup, the cast gives null and reading IsConfigurated
                // throws, which lands in the catch below.
                EOLgroup senderGroup = sender as EOLgroup;
                IsConfigurated = senderGroup.IsConfigurated;     
            }
            catch (Exception ex)
            {
                Logger Log = new Logger();
                Log.Log(ex);
                // Any failure leaves the group shown as not configured, which raises a change
                // event if it was configured before.
                IsConfigurated = false;
            }
        }

        /// <summary>
        /// Event notify property changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// method notify property changed
        /// </summary>
        /// <param name="propertyName"></param>
        private void NotifyPropertyChanged(String propertyName)
        {
            // The check skips raising the event when no handler is attached, since invoking a null
            // delegate would throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }

    /// <summary>
    /// Class represents a boolean value with change tracking
    /// </summary>
    public class BooleanValue : INotifyPropertyChanged
    {
        #region Private fields

        bool value;
        bool changed;

        #endregion

        #region Cylce Managment

        /// <summary>
        /// Constructor
        /// </summary>
        public BooleanValue()
        {

        }

        public BooleanValue(bool value)
        {
            // The value is stored in the field directly, so Changed stays false and no event is
            // raised at construction.
            this.value = value;
        }
        #endregion

        #region public properties

        public bool Value
        {
            get { return value; }
            set
            {
                this.value = value;
                NotifyPropertyChanged("Value");
                // Changed is set after the Value event fires, so Value listeners still see the old
                // Changed. For example, new BooleanValue(false) followed by Value = false fires
                // Value and then sets Changed to true.
                this.Changed = true;
            }
        }

        public bool Changed
        {
            get { return changed; }
            set
            {
                // Nothing here resets Changed, so a caller must set it back to false after
                // handling a change.
                changed = value;
                NotifyPropertyChanged("Changed");
            }
        }

        /// <summary>
        /// Event notify property changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// method notify property changed
        /// </summary>
        /// <param name="propertyName"></param>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
