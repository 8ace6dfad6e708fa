using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CallaRel.Startup
{
    /// <summary>
    /// Base of the splash screen: a small borderless window in the middle of the screen that shows
    /// the derived window's AppName, Version, Message and License properties.
    /// </summary>
    public class DyncamicSplashScreen : Window
    {
        /// <summary>
        /// Raised when the shown message changes; the derived splash screen declares its own.
        /// </summary>
        public event EventHandler MessageChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="DyncamicSplashScreen"/> class.
        /// </summary>
        public DyncamicSplashScreen()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ShowInTaskbar = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            MinWidth = 360;

            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(20);
            panel.Children.Add(CreateLine("AppName", 20.0));
            panel.Children.Add(CreateLine("Version", 12.0));
            panel.Children.Add(CreateLine("Message", 12.0));
            panel.Children.Add(CreateLine("License", 10.0));
            Content = panel;
        }

        /// <summary>
        /// Creates a text line bound to a property of this window (the properties are declared by
        /// the derived class, so the binding goes by name).
        /// </summary>
        private TextBlock CreateLine(string propertyName, double fontSize)
        {
            TextBlock line = new TextBlock();
            line.FontSize = fontSize;
            line.Margin = new Thickness(0, 4, 0, 4);
            line.TextWrapping = TextWrapping.Wrap;
            line.SetBinding(TextBlock.TextProperty, new Binding(propertyName) { Source = this });
            return line;
        }
    }
}
