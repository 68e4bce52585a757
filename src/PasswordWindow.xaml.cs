/*
 * Modal prompt asking for a device's password, or its passcode when the device uses a PIN. Enter
 * or OK accepts only a non-blank entry. It then stores the entry and the save checkbox in the
 * internal fields, marks the close as app-initiated and closes. The caller reads Password and
 * SavePassword afterwards; Password stays null if the user cancels or closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zaltefen;
using ZaltefenWPFObjects;

namespace AirParrot3
{
    /// <summary>
    /// Interaction logic for PasswordWindow.xaml
    /// </summary>
    public partial class PasswordWindow : Window
    {
        internal SQMDNSService Device = null;
        internal string Password = null;
        internal bool SavePassword = false;
        /// <summary>
        /// Set just before a successful close, so the Closed handler logs a user-initiated close
        /// only for cancel or the window's close button.
        /// </summary>
        internal bool WasClosedByApp = false;

        public PasswordWindow(SQMDNSService device)
        {
            InitializeComponent();

            Device = device;

            // Subscribed in code, so it runs for every way the window closes.
            Closed += PasswordWindow_Closed;

            string prompt = "password";
            if (Device.HasPin)
                prompt = "passcode";

            if (!String.IsNullOrWhiteSpace(Device.Name))
                PromptText.Text = "Please enter the " + prompt + " for " + ZaltefenConversion.ConvertSpecialChars(Device.Name);
            else
                PromptText.Text = "Please enter the " + prompt;
        }

        #region Window Events
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            CLRLogger.I("PWWND", "[UX] [PWWND] User clicked cancel on password window");
            this.Close();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            CLRLogger.I("PWWND", "[UX] [PWWND] User clicked OK on password window");
            CheckPassword();
        }

        private void PasswordWindow_Closed(object sender, EventArgs e)
        {
            if (!WasClosedByApp)
                CLRLogger.I("PWWND", "[UX] [PWWND] User closed password window");
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                CLRLogger.I("PWWND", "[UX] [PWWND] User hit enter/return key on password window");
                CheckPassword();
            }
        }
        #endregion

        #region Private Methods
        private bool CheckPassword()
        {
            // Blank or whitespace-only input leaves the window open and stores nothing.
            if (String.IsNullOrWhiteSpace(PasswordText.Password))
            {
                CLRLogger.W("PWWND", "[UX] [PWWND] No password provided");
                return false;
            }

            Password = PasswordText.Password;
            // IsChecked is read through Value, so the checkbox is expected to hold true or false,
            // not null.
            SavePassword = SavePasswordCheckbox.IsChecked.Value;
            WasClosedByApp = true;
            this.Close();

            return true;
        }
        #endregion

        #region Public Methods
        // Sets the pin text box to have focus
        public void SetPasswordTextBoxFocus()
        {
            PasswordText.Focus();
        }
        #endregion
    }
}
