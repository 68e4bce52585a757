/*
 * Shows one paired remote device with its name and, when both the date and the time are known,
 * when it last connected. Its button unpairs the device by its remote id and removes this control
 * from its parent panel.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace AirParrot3
{
    /// <summary>
    /// Interaction logic for RemoteViewUserControl.xaml
    /// </summary>
    public partial class RemoteViewUserControl : UserControl
    {
        public Zaltefen.APRemoteDevice device;
        public RemoteViewUserControl()
        {
            InitializeComponent();
        }

        public RemoteViewUserControl(Zaltefen.APRemoteDevice device)
        {
            InitializeComponent();
            this.device = device;
            RemoteName.Content = device.Name;

            // Both parts must be present. Otherwise the label is left blank rather than showing a
            // partial phrase.
            if (!string.IsNullOrEmpty(device.ConnectedDate) && !string.IsNullOrEmpty(device.ConnectedTime))
            {
                LastConnected.Content = "Last Connected " + device.ConnectedDate + " at " + device.ConnectedTime;
            }
            else
            {
                LastConnected.Content = "";
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Unpairing goes through the native instance first. The cast on the next line expects
            // the control's direct parent to be a Panel.
            MainWindow.MainWindowInstance.AirParrotNativeInstance.UnPairRemote(device.remoteId);
            ((Panel)this.Parent).Children.Remove(this);
        }
    }
}
