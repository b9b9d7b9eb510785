using op.UI.Windows;
using System.Windows;

namespace op.OPMessageBox
{
    /// <summary>
    /// The message window: a title, the message, an optional second line, OK and (optionally) Cancel.
    /// DialogResult is true for OK; Cancel, Esc and closing leave it false.
    /// </summary>
    public partial class OPMsgWindow : OPWindowBase
    {
        public OPMsgWindow(string msg, string subMsg, string title, bool showCancel, string okText, string cancelText)
        {
            InitializeComponent();
            // The owner is the main window once it is shown (the splash before that closes with the start).
            var main = Application.Current.MainWindow;
            if (main != null && main.IsVisible)
                Owner = main;
            else
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Title = title;
            titleText.Text = title;
            msgText.Text = msg;
            subMsgText.Text = subMsg;
            subMsgText.Visibility = string.IsNullOrEmpty(subMsg) ? Visibility.Collapsed : Visibility.Visible;
            okButton.Content = okText;
            cancelButton.Content = cancelText;
            cancelButton.Visibility = showCancel ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
