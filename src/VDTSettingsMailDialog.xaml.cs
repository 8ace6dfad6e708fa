using System.Windows;
using System.Windows.Controls;

namespace CallaRel.Pages
{
    /// <summary>
    /// Asks for the user's e-mail address before a licence file is imported. The address is only
    /// handed back to the settings page; nothing is sent anywhere.
    /// </summary>
    public partial class VDTSettingsMailDialog : Window
    {
        public VDTSettingsMailDialog()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TextBoxUserMail.Focus();
        }

        private void TextBoxUserMail_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A plain form check: something before and after an '@'.
            string strMail = TextBoxUserMail.Text.Trim();
            int iAt = strMail.IndexOf('@');
            ButtonOK.IsEnabled = iAt > 0 && iAt < strMail.Length - 1;
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            TextBoxUserMail.Text = TextBoxUserMail.Text.Trim();
            DialogResult = true;
        }
    }
}
