// Replacement for the maker's CalabashDialog library, which is not in the repo: the login window,
// with the members the ad plugin calls.
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using CalabashTools;

namespace CalabashDialog
{
    public partial class DialogLogin : Window
    {
        public delegate void RetureRequestData(DialogLogin dialog, string data);
        public delegate void LoginCancel();
        public delegate void RecordLoginAuto(DialogLogin dialog, bool autoFlag);
        public delegate void RecordLoginPassword(DialogLogin dialog, bool rememberFlag);

        /// <summary>
        /// The password sent on login: typed into the box, or set by the caller from the
        /// remembered one.
        /// </summary>
        public string password = "";

        private string url;
        private string dataFormat;
        private RetureRequestData retureRequestData;
        private LoginCancel loginCancel;
        private RecordLoginAuto recordLoginAuto;
        private RecordLoginPassword recordLoginPassword;

        /// <summary>
        /// Login POSTs string.Format(dataFormat, account, password) to url and hands the raw
        /// reply to retureRequestData.
        /// </summary>
        public DialogLogin(string url, string dataFormat, RetureRequestData retureRequestData, LoginCancel loginCancel,
            RecordLoginAuto recordLoginAuto, RecordLoginPassword recordLoginPassword)
        {
            InitializeComponent();
            this.url = url;
            this.dataFormat = dataFormat;
            this.retureRequestData = retureRequestData;
            this.loginCancel = loginCancel;
            this.recordLoginAuto = recordLoginAuto;
            this.recordLoginPassword = recordLoginPassword;
        }

        public string GetAccount()
        {
            return UserAccount_TextBox.Text.Trim();
        }

        public string GetPassword()
        {
            return password;
        }

        public void SetRememberPassword(bool rememberFlag)
        {
            RememberPassword_CheckBox.IsChecked = rememberFlag;
        }

        /// <summary>
        /// With auto-login on and not logging out, logs in at once with what the boxes hold.
        /// </summary>
        public void SetLoginAuto(bool autoFlag, bool isLogout)
        {
            LoginAuto_CheckBox.IsChecked = autoFlag;
            if (autoFlag && !isLogout)
                login();
        }

        public void RefreshLoginExceptionMessage(DialogLogin dialog, string message)
        {
            dialog.Message_TextBlock.Text = message;
        }

        /// <summary>
        /// Hides the window after a successful login; it may be shown again.
        /// </summary>
        public void ExitSystem()
        {
            Hide();
        }

        private void login()
        {
            Message_TextBlock.Text = "";
            string data = Network.PostWebRequest(url, string.Format(dataFormat, Uri.EscapeDataString(GetAccount()), Uri.EscapeDataString(password)), Encoding.UTF8);
            retureRequestData(this, data);
        }

        private void Login_Button_Click(object sender, RoutedEventArgs e)
        {
            login();
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            loginCancel();
        }

        private void UserPassword_TextBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            password = UserPassword_TextBox.Password;
        }

        private void RememberPassword_CheckBox_Click(object sender, RoutedEventArgs e)
        {
            recordLoginPassword(this, RememberPassword_CheckBox.IsChecked == true);
        }

        private void LoginAuto_CheckBox_Click(object sender, RoutedEventArgs e)
        {
            recordLoginAuto(this, LoginAuto_CheckBox.IsChecked == true);
        }
    }
}
