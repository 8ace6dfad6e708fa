using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;
using System;
using CallaRel;
using VDT.BasicApplicationLayer.Threading;

namespace CallaRel.VDTMessageBox
{
    /// <summary>
    /// Interaktionslogik für VDTMessageBox.xaml
    /// </summary>
    public partial class VDTMessageBox : Window
    {
        /// <summary>
        /// ThreadStatic gives each calling thread its own slot. Every Show call overwrites it with
        /// the window it creates, so it only ever holds the most recent box shown on that thread.
        /// </summary>
        [ThreadStatic]
        private static VDTMessageBox ___MessageBox;

        /// <summary>
        /// The button fields are not referenced in this file, which is why the unused-field warning
        /// is suppressed.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button xYes;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button xNo;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button xCancel;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button xOK;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button xClose;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button xOverwrite;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button xAppend;


        /// <summary>
        /// Initializes a new instance of the <see cref="VDTMessageBox"/> class.
        /// </summary>
        public VDTMessageBox()
        {
            InitializeComponent();
            // The observer is created and given this window, but this class keeps no reference to
            // it.
            var windowObserver = new WindowObserver();
            windowObserver.AddWindow(this);
        }

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        /// <value>The result.</value>
        public VDTMessageBoxResult Result { get; set; }

        /// <summary>
        /// Shows the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        public static VDTMessageBoxResult Show(string message)
        {
            // Every shorter overload ends in the five-argument Show. Missing title or details
            // become empty strings, missing buttons become OK, and a missing image becomes
            // Default.
            return VDTMessageBox.Show(string.Empty, message, string.Empty, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Default);
        }

        /// <summary>
        /// Shows the specified message.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        public static VDTMessageBoxResult Show(string title, string message)
        {
            return VDTMessageBox.Show(title, message, string.Empty, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Default);
        }
        /// <summary>
        /// Shows the specified message.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="details"></param>
        /// <returns></returns>
        public static VDTMessageBoxResult Show(string title, string message, string details)
        {
            return VDTMessageBox.Show(title, message, details, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Default);
        }
        /// <summary>
        /// Shows the specified message.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="buttonOption">The buttonOption.</param>
        /// <returns></returns>
        public static VDTMessageBoxResult Show(string title, string message, VDTMessageBoxButtons buttonOption)
        {
            return VDTMessageBox.Show(title, message, string.Empty, buttonOption, VDTMessageBoxImage.Default);
        }
        /// <summary>
        /// Shows the specified message.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="details"></param>
        /// <param name="buttonOption">The buttonOption.</param>
        /// <returns></returns>
        public static VDTMessageBoxResult Show(string title, string message, string details, VDTMessageBoxButtons buttonOption)
        {
            return VDTMessageBox.Show(title, message, details, buttonOption, VDTMessageBoxImage.Default);
        }
        /// <summary>
        /// Shows the specified message.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="image">The image.</param>
        /// <returns></returns>
        public static VDTMessageBoxResult Show(string title, string message, VDTMessageBoxImage image)
        {
            return VDTMessageBox.Show(title, message, string.Empty, VDTMessageBoxButtons.OK, image);
        }
        /// <summary>
        /// Shows the specified message.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="details"></param>
        /// <param name="image">The image.</param>
        /// <returns></returns>
        public static VDTMessageBoxResult Show(string title, string message, string details, VDTMessageBoxImage image)
        {
            return VDTMessageBox.Show(title, message, details, VDTMessageBoxButtons.OK, image);
        }
        /// <summary>
        /// Shows the specified message.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="buttonOption">The button option.</param>
        /// <param name="image">The image.</param>
        /// <returns></returns>
        public static VDTMessageBoxResult Show(string title, string message, VDTMessageBoxButtons buttonOption, VDTMessageBoxImage image)
        {
            return VDTMessageBox.Show(title, message, string.Empty, buttonOption, image);
        }
        /// <summary>
        /// Shows the specified message.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="details"></param>
        /// <param name="buttonOption">The button option.</param>
        /// <param name="image">The image.</param>
        /// <returns></returns>
        public static VDTMessageBoxResult Show(string title, string message, string details, VDTMessageBoxButtons buttonOption, VDTMessageBoxImage image)
        {
            // A new window is built on every call and is never reused. A box that has been closed
            // cannot be shown again, so reuse would not work.
            VDTMessageBox objBox = ___MessageBox = new VDTMessageBox();

            // The view model gets the window itself as well as the texts. It is set as DataContext
            // before ShowDialog so the bindings resolve when the window is first laid out.
            MessageBoxViewModel vm = new MessageBoxViewModel(___MessageBox, title, message, details, buttonOption, image);
            ___MessageBox.DataContext = vm;
            // This call blocks until the window closes. If nothing sets Result before then, Result
            // keeps the default value of VDTMessageBoxResult.
            ___MessageBox.ShowDialog();
            // Result is read from the window created above; a box shown meanwhile on this thread
            // has replaced the thread-static field.
            return objBox.Result;
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Window.SourceInitialized"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The native window handle first exists at SourceInitialized, so the icon is removed
            // here rather than in the constructor.
            IconHelper.RemoveIcon(this);
        }
    }
}
