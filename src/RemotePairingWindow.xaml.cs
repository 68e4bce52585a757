/*
 * Collects a four-part pairing code for a remote device, with one text box per part, and moves
 * focus between the boxes as the user types or deletes. The Continue button is enabled only once
 * all four boxes hold text. Clicking it joins the parts and asks the main window to verify them
 * for this device id. Deny reports a refusal for that id. A verified code or a denial closes the
 * window.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using ZaltefenWPFControls;

namespace AirParrot3
{
    /// <summary>
    /// Interaction logic for RemotePairingWindow.xaml
    /// </summary>
    public partial class RemotePairingWindow : Window
    {
        /// <summary>
        /// Joined pairing code, built when Continue is clicked and set to null on Deny.
        /// </summary>
        string Code;
        /// <summary>
        /// Identifier passed to both the verify call and the deny call, so each refers to the
        /// device that asked to pair.
        /// </summary>
        int DeviceId;
        public RemotePairingWindow(string device, int deviceId)
        {
            InitializeComponent();
            DeviceId = deviceId;
            DeviceNameText.Text = device;
            // The first box gets focus once the window has loaded.
            this.Loaded += RemotePairingWindow_Loaded;
            // Keeps the pairing prompt above other windows so it is not hidden behind them.
            this.Topmost = true;
        }
        /// <summary>
        /// Set while a handler writes a box's text itself. Every TextChanged and PreviewTextInput
        /// handler returns early while it is true, so that write does not trigger a second focus
        /// move.
        /// </summary>
        private bool InProcessOfManuallySettingValue;

        private void Code1_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (InProcessOfManuallySettingValue)
                return;
            // Any text in the first box moves focus on to the second.
            if (!string.IsNullOrEmpty(Code1.Text) && Code1.Text.Length > 0)
                Code2.Focus();
            CheckEnableContinueButton();
        }
        private void Code1_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (InProcessOfManuallySettingValue)
                return;
            // When the first box is already full and another character is typed, that character
            // goes into the second box, with the caret placed after it.
            if (!string.IsNullOrEmpty(Code1.Text) && Code1.Text.Length == Code2.MaxLength)
            {
                // Without the flag, setting Code2.Text would run Code2_TextChanged and push focus
                // on to Code3.
                InProcessOfManuallySettingValue = true;
                Code2.Focus();
                Code2.Text = e.Text;
                Code2.CaretIndex = Code2.Text.Length;
                InProcessOfManuallySettingValue = false;
            }
            CheckEnableContinueButton();
        }

        private void Code2_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (InProcessOfManuallySettingValue)
                return;
            if (!string.IsNullOrEmpty(Code2.Text) && Code2.Text.Length > 0)
                Code3.Focus();
            // Clearing a box, for example with backspace, sends focus back to the previous box.
            if (string.IsNullOrEmpty(Code2.Text))
                Code1.Focus();
            CheckEnableContinueButton();
        }
        private void Code2_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (InProcessOfManuallySettingValue)
                return;
            if (!string.IsNullOrEmpty(Code2.Text) && Code2.Text.Length == Code2.MaxLength)
            {
                InProcessOfManuallySettingValue = true;
                Code3.Focus();
                Code3.Text = e.Text;
                Code3.CaretIndex = Code3.Text.Length;
                InProcessOfManuallySettingValue = false;
            }
            CheckEnableContinueButton();
        }

        private void Code3_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (InProcessOfManuallySettingValue)
                return;
            if (!string.IsNullOrEmpty(Code3.Text) && Code3.Text.Length > 0)
                Code4.Focus();
            if (string.IsNullOrEmpty(Code3.Text))
                Code2.Focus();
            CheckEnableContinueButton();
        }
        private void Code3_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (InProcessOfManuallySettingValue)
                return;
            if (!string.IsNullOrEmpty(Code3.Text) && Code3.Text.Length == Code3.MaxLength)
            {
                InProcessOfManuallySettingValue = true;
                Code4.Focus();
                Code4.Text = e.Text;
                Code4.CaretIndex = Code4.Text.Length;
                InProcessOfManuallySettingValue = false;
            }
            CheckEnableContinueButton();
        }

        private void Code4_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (InProcessOfManuallySettingValue)
                return;
            // The last box has no next box, so only the move back on clearing applies.
            if (string.IsNullOrEmpty(Code4.Text))
                Code3.Focus();
            CheckEnableContinueButton();
        }

        private void ContinueButton_Click(object sender, RoutedEventArgs e)
        {
            // Checks the same condition that sets the button's enabled state, and tells the user
            // what is missing if the click gets through anyway.
            if (string.IsNullOrEmpty(Code1.Text) || string.IsNullOrEmpty(Code2.Text) || string.IsNullOrEmpty(Code3.Text) || string.IsNullOrEmpty(Code4.Text))
            {
                MessageWindow win = new MessageWindow("Please enter all 4 digits in the pairing code.");
                win.Owner = this;
                win.ShowDialog();
                return;
            }
            // Boxes holding 1, 2, 3 and 4 give the code "1234".
            Code = Code1.Text + Code2.Text + Code3.Text + Code4.Text;
            //Call code AP remote checker
            if (MainWindow.MainWindowInstance.VerifyRemoteDevicePairing(DeviceNameText.Text, Code, DeviceId))
            {
                // The window closes only when the main window reports the code as verified.
                // Otherwise it stays open so the user can try again.
                this.Close();
            }
            else
            {
                MessageWindow win = new MessageWindow("Invalid code.  Please try again.");
                win.Owner = this;
                win.ShowDialog();
            }
        }

        private void DenyButton_Click(object sender, RoutedEventArgs e)
        {
            Code = null;
            // Reports the refusal for this device id before the window closes.
            MainWindow.MainWindowInstance.DenyRemotePairing(DeviceId);
            this.Close();
        }

        private void RemotePairingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Code1.Focus();
        }

        private void CheckEnableContinueButton()
        {
            // Runs after each handled text change, so the button is enabled only when none of the
            // four boxes is empty.
            if (string.IsNullOrEmpty(Code1.Text) || string.IsNullOrEmpty(Code2.Text) || string.IsNullOrEmpty(Code3.Text) || string.IsNullOrEmpty(Code4.Text))
            {
                ContinueButton.IsEnabled = false;
                return;
            }
            ContinueButton.IsEnabled = true;
        }
    }

}
