/*
 * Lets the user view and edit mirroring, logging, subtitle, remote and startup preferences. Values
 * are read from AirParrotSettings, AirParrotRegistrySettings and the main window's native instance
 * when the window loads, and SavePreferences writes them back when OK or Apply is pressed. Every
 * change handler goes through SetApplyButtonIsEnabled, which ignores changes until loading has
 * finished, so filling the controls does not enable Apply. Machine-wide registry overrides lock
 * some checkboxes, and a tray-mode change sets RestartRequired, which other code in the assembly
 * can read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace AirParrot3
{
    public partial class PreferencesWindow : Window
    {
        /// <summary>
        /// True while LoadPreferences assigns control values in code; change handlers check it so
        /// these assignments are not taken for user edits.
        /// </summary>
        private bool InProcessOfManuallySettingValue = false;
        /// <summary>
        /// Set when a tray-mode change needs the application to restart; nothing in this window
        /// clears it.
        /// </summary>
        internal bool RestartRequired = false;

        /// <summary>
        /// Becomes true only at the end of LoadPreferences, and until then the change handlers do
        /// nothing.
        /// </summary>
        bool PreferencesLoaded = false;

        /// <summary>
        /// Shows the quick-connect code straight away, so MainWindow.MainWindowInstance must
        /// already exist when this window is built.
        /// </summary>
        public PreferencesWindow()
        {
            InitializeComponent();

            RefreshQuickConnectCode();
        }

        /// <summary>
        /// Apply saves without closing the window, and disables the button again until the next
        /// edit.
        /// </summary>
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            SavePreferences();
            SetApplyButtonIsEnabled(false);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ClearRecentsButton_Click(object sender, RoutedEventArgs e)
        {
            // Takes effect immediately through the native instance. The button is shown only when
            // the AllowClearRecents app setting parses as true.
            MainWindow.MainWindowInstance.AirParrotNativeInstance.ClearRecentDestinations();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetApplyButtonIsEnabled(true);
        }

        private void LearnMoreButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://itunes.apple.com/us/app/apple-store/id1078412469?pt=1850281&ct=InAppLearnMore&mt=8");
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            SavePreferences();
            this.Close();
        }

        /// <summary>
        /// SelectionChanged is a routed event, so selections inside child controls also arrive
        /// here. The check runs the refresh only while the remote tab is the current tab, which
        /// picks up a code that may have changed since the window opened.
        /// </summary>
        private void PreferencesTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(PreferencesTabControl.SelectedItem != null && PreferencesTabControl.SelectedItem == RemoteTabItem)
            {
                RefreshQuickConnectCode();
            }
        }

        private void PreferencesWindow_Closed(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Languages must be bound before LoadPreferences runs, so that setting the combo box text
        /// can match an item.
        /// </summary>
        private void PreferencesWindow_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeSubtitleLanguages();
            LoadPreferences();
            ComputerNameText.Text = Environment.MachineName;
            this.UpdateLayout();
        }

        /// <summary>
        /// The interval matters only when reminders are on; otherwise the Apply button is left as
        /// it is.
        /// </summary>
        private void RemindMeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (RemindMeCheckBox.IsChecked == true)
            {
                SetApplyButtonIsEnabled(true);
            }
        }

        private void Settings_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            SetApplyButtonIsEnabled(true);
        }

        private void Settings_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetApplyButtonIsEnabled(true);
        }

        private void Settings_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetApplyButtonIsEnabled(true);
        }

        /// <summary>
        /// Uses the same load guard as SetApplyButtonIsEnabled. The restart message appears only
        /// when the new state differs from the stored registry value, so toggling back to the
        /// stored value shows nothing. The message box is owned by this window only while the
        /// window is visible.
        /// </summary>
        private void SystemTrayModeCheckBox_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (this.IsLoaded == false || PreferencesLoaded == false || InProcessOfManuallySettingValue == true)
            {
                return;
            }

            if (AirParrotRegistrySettings.SystemTrayMode != SystemTrayModeCheckBox.IsChecked.Value)
            {
                RestartRequired = true;

                ZaltefenWPFControls.MessageWindow messageWindow = new ZaltefenWPFControls.MessageWindow("You must restart AirParrot 3 before new settings will take effect.", "Restart AirParrot 3", "OK");
                if (this.IsVisible)
                {
                    messageWindow.Owner = this;
                }
                messageWindow.ShowDialog();

                SetApplyButtonIsEnabled(true);
            }
        }

        /// <summary>
        /// When the machine-wide registry forces an option on, its checkbox is shown checked and
        /// disabled, so the user cannot turn it off here. This is called inside the loading guard,
        /// so these assignments do not enable Apply.
        /// </summary>
        private void CheckPreferenceOverrides()
        {
            if (AirParrotRegistrySettings.LaunchAtLoginSetInLocalMachine && AirParrotRegistrySettings.LaunchAtLogin == true)
            {
                LaunchAtLoginCheckBox.IsChecked = true;
                LaunchAtLoginCheckBox.IsEnabled = false;
            }

            if (AirParrotRegistrySettings.SystemTrayModeSetInLocalMachine && AirParrotRegistrySettings.SystemTrayMode == true)
            {
                SystemTrayModeCheckBox.IsChecked = true;
                SystemTrayModeCheckBox.IsEnabled = false;
            }
        }

        private void InitializeSubtitleLanguages()
        {
            PreferredLanguageComboBox.ItemsSource = AirParrotSettings.PreferredLanguagesDictionary;
        }

        /// <summary>
        /// Runs with InProcessOfManuallySettingValue raised, so the change events fired by each
        /// assignment are ignored. PreferencesLoaded is set only after the guard is lowered.
        /// </summary>
        private void LoadPreferences()
        {
            InProcessOfManuallySettingValue = true;

            MaxFrameRateSlider.Value = AirParrotSettings.MaxFrameRate;
            RemindMeCheckBox.IsChecked = AirParrotSettings.MirroringReminder;
            Force720pCheckBox.IsChecked = AirParrotSettings.Force720p;
            ClassicCaptureCheckBox.IsChecked = AirParrotSettings.UseClassicDesktopCapture;

            AllowAirParrotRemoteDiscoveryCheckBox.IsChecked = MainWindow.MainWindowInstance.AirParrotNativeInstance.IsRemoteEnabled();
            UpdatePairedRemotes();

            // Set combo boxes correctly
            if (AirParrotSettings.MirroringReminder)
            {
                // Reminder lengths 15, 30, 45 and 60 map to indexes 0 to 3. Any other stored
                // length, or reminders being off, shows index 1. For example, a stored 20 shows as
                // 30 and is saved as 30 on the next OK or Apply.
                switch (AirParrotSettings.MirroringReminderLength)
                {
                    case 15:
                        {
                            RemindMeComboBox.SelectedIndex = 0;
                            break;
                        }
                    case 30:
                        {
                            RemindMeComboBox.SelectedIndex = 1;
                            break;
                        }
                    case 45:
                        {
                            RemindMeComboBox.SelectedIndex = 2;
                            break;
                        }
                    case 60:
                        {
                            RemindMeComboBox.SelectedIndex = 3;
                            break;
                        }
                    default:
                        {
                            RemindMeComboBox.SelectedIndex = 1;
                            break;
                        }
                }
            }
            else
            {
                RemindMeComboBox.SelectedIndex = 1;
            }

            // Only WARNING and ERROR have their own entries. Any other level shows index 0, which
            // SavePreferences writes back as INFORMATION.
            switch (AirParrotSettings.LoggingLevel)
            {
                case Zaltefen.LogLevel.WARNING:
                    {
                        AdvancedLoggingComboBox.SelectedIndex = 1;
                        break;
                    }
                case Zaltefen.LogLevel.ERROR:
                    {
                        AdvancedLoggingComboBox.SelectedIndex = 2;
                        break;
                    }
                default:
                    {
                        AdvancedLoggingComboBox.SelectedIndex = 0;
                        break;
                    }
            }
            switch (AirParrotSettings.Subtitles)
            {
                case AirParrotSettings.SubtitleOptions.On:
                    {
                        SubtitlesComboBox.SelectedIndex = 1;
                        break;
                    }
                case AirParrotSettings.SubtitleOptions.DeviceDefault:
                    {
                        SubtitlesComboBox.SelectedIndex = 2;
                        break;
                    }
                default:
                    {
                        SubtitlesComboBox.SelectedIndex = 0;
                        break;
                    }
            }
            // The stored value is a dictionary key, while the combo box shows the dictionary's
            // values, so the key is translated to its display text. An unknown or empty key falls
            // back to the first entry.
            if (!String.IsNullOrEmpty(AirParrotSettings.PreferredLanguage))
            {
                if (AirParrotSettings.PreferredLanguagesDictionary.ContainsKey(AirParrotSettings.PreferredLanguage))
                {
                    PreferredLanguageComboBox.Text = AirParrotSettings.PreferredLanguagesDictionary[AirParrotSettings.PreferredLanguage];
                }
                else
                {
                    PreferredLanguageComboBox.SelectedIndex = 0;
                }
            }
            else
            {
                PreferredLanguageComboBox.SelectedIndex = 0;
            }


            LaunchAtLoginCheckBox.IsChecked = AirParrotRegistrySettings.LaunchAtLogin;
            SystemTrayModeCheckBox.IsChecked = AirParrotRegistrySettings.SystemTrayMode;

            bool allowClearRecents = false;
            // A missing or unparsable AllowClearRecents app setting leaves the button hidden.
            if (!ZaltefenWPFObjects.ZaltefenWPFExtendedFunctionality.TryParseBool(System.Configuration.ConfigurationManager.AppSettings.Get("AllowClearRecents"), out allowClearRecents))
            {
                allowClearRecents = false;
            }

            if (allowClearRecents == true)
            {
                ClearRecentsButton.Visibility = Visibility.Visible;
            }

            // Must run after the plain registry values above, so that the machine-wide overrides
            // take precedence.
            CheckPreferenceOverrides();

            InProcessOfManuallySettingValue = false;

            PreferencesLoaded = true;

            // Runs after the guard is lowered; it changes only the driver button's label and
            // enabled state, not any setting.
            UpdateAudioDriverButton();
        }

        /// <summary>
        /// Opens the output folder first and then the log file inside it. Any failure is swallowed,
        /// and a failure on the folder skips the file.
        /// </summary>
        private void OpenLogFileAndFolder()
        {
            try
            {
                Process.Start(ZaltefenWPFObjects.ZaltefenWindowsEnvironment.GetDefaultOutputFileDirectory(ZaltefenWPFObjects.ZaltefenWindowsRegistry.UseRoamingFolder));
                Process.Start(Path.Combine(ZaltefenWPFObjects.ZaltefenWindowsEnvironment.GetDefaultOutputFileDirectory(ZaltefenWPFObjects.ZaltefenWindowsRegistry.UseRoamingFolder), "AirParrot 3.log"));
            }
            catch(Exception) { }
        }

        private void RefreshQuickConnectCode()
        {
            QuickConnectText.Text = MainWindow.MainWindowInstance.QuickConnectCode;
        }

        /// <summary>
        /// Checks the same conditions in the same order as the click handler, so the label names
        /// the action a click takes. Update comes before install, and install is chosen only when
        /// no virtual audio device id is found. The button stays disabled while a driver change is
        /// under way.
        /// </summary>
        public void UpdateAudioDriverButton()
        {
            if (MainWindow.MainWindowInstance.AudioDriverNeedsUpdated == true)
            {
                InstallUninstallAudioDriverButton.Content = "Update Audio Driver";
            }
            else if (MainWindow.MainWindowInstance.AirParrotNativeInstance.GetZaltefenVADDeviceId() == null)
            {
                InstallUninstallAudioDriverButton.Content = "Install Audio Driver";
            }
            else
            {
                InstallUninstallAudioDriverButton.Content = "Uninstall Audio Driver";
            }

            if (Zaltefen.ZaltefenVADInstallCheck.IsModifyingDriverInstallation == true)
            {
                InstallUninstallAudioDriverButton.IsEnabled = false;
            }
            else
            {
                InstallUninstallAudioDriverButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Writes every control back to settings, saves them with SaveSettings, then notifies the
        /// main window. The reminder length below is read after MirroringReminder has been updated
        /// from the checkbox, so the order of these first lines matters.
        /// </summary>
        private void SavePreferences()
        {
            AirParrotSettings.MaxFrameRate = (int)MaxFrameRateSlider.Value;
            AirParrotSettings.MirroringReminder = RemindMeCheckBox.IsChecked.Value;
            AirParrotSettings.Force720p = Force720pCheckBox.IsChecked.Value;
            AirParrotSettings.UseClassicDesktopCapture = ClassicCaptureCheckBox.IsChecked.Value;

            // An indeterminate (null) checkbox is treated the same as unchecked.
            if (AllowAirParrotRemoteDiscoveryCheckBox.IsChecked == null || AllowAirParrotRemoteDiscoveryCheckBox.IsChecked == false)
            {
                MainWindow.MainWindowInstance.AirParrotNativeInstance.SetRemoteEnabled(false);
            }
            else
            {
                MainWindow.MainWindowInstance.AirParrotNativeInstance.SetRemoteEnabled(true);
            }

            // Reminders that are off still store 30, which matches the index LoadPreferences shows
            // for them.
            if (AirParrotSettings.MirroringReminder)
            {
                switch (RemindMeComboBox.SelectedIndex)
                {
                    case 0:
                        {
                            AirParrotSettings.MirroringReminderLength = 15;
                            break;
                        }
                    case 1:
                        {
                            AirParrotSettings.MirroringReminderLength = 30;
                            break;
                        }
                    case 2:
                        {
                            AirParrotSettings.MirroringReminderLength = 45;
                            break;
                        }
                    case 3:
                        {
                            AirParrotSettings.MirroringReminderLength = 60;
                            break;
                        }
                    default:
                        {
                            AirParrotSettings.MirroringReminderLength = 30;
                            break;
                        }
                }
            }
            else
            {
                AirParrotSettings.MirroringReminderLength = 30;
            }

            switch (AdvancedLoggingComboBox.SelectedIndex)
            {
                case 1:
                    {
                        AirParrotSettings.LoggingLevel = Zaltefen.LogLevel.WARNING;
                        break;
                    }
                case 2:
                    {
                        AirParrotSettings.LoggingLevel = Zaltefen.LogLevel.ERROR;
                        break;
                    }
                default:
                    {
                        AirParrotSettings.LoggingLevel = Zaltefen.LogLevel.INFORMATION;
                        break;
                    }
            }
            switch (SubtitlesComboBox.SelectedIndex)
            {
                case 1:
                    {
                        AirParrotSettings.Subtitles = AirParrotSettings.SubtitleOptions.On;
                        break;
                    }
                case 2:
                    {
                        AirParrotSettings.Subtitles = AirParrotSettings.SubtitleOptions.DeviceDefault;
                        break;
                    }
                default:
                    {
                        AirParrotSettings.Subtitles = AirParrotSettings.SubtitleOptions.Off;
                        break;
                    }
            }

            AirParrotSettings.PreferredLanguage = PreferredLanguageComboBox.SelectedValue.ToString();

            AirParrotRegistrySettings.LaunchAtLogin = LaunchAtLoginCheckBox.IsChecked.Value;

            // A tray setting forced machine-wide is left untouched. Otherwise the value is written
            // and RestartRequired is set, even if the value did not change.
            if (AirParrotRegistrySettings.SystemTrayModeSetInLocalMachine == false)
            {
                AirParrotRegistrySettings.SystemTrayMode = SystemTrayModeCheckBox.IsChecked.Value;
                RestartRequired = true;
            }
            
            AirParrotSettings.SaveSettings();

            // Only an owner whose runtime type is exactly MainWindow is notified; a window opened
            // without an owner saves but notifies nothing.
            if (this.Owner != null && this.Owner.GetType() == typeof(MainWindow))
            {
                ((MainWindow)this.Owner).SettingsDidChange();
            }
        }

        /// <summary>
        /// Ignores calls until the window is loaded and the preferences are filled in, and while
        /// values are being set in code, so only user edits change the Apply button.
        /// </summary>
        private void SetApplyButtonIsEnabled(bool isEnabled)
        {
            if (this.IsLoaded == false || PreferencesLoaded == false || InProcessOfManuallySettingValue == true)
            {
                return;
            }

            if (ApplyButton != null)
            {
                ApplyButton.IsEnabled = isEnabled;
            }
        }

        /// <summary>
        /// Clears the panel and rebuilds it from the native list, so calling it again does not
        /// duplicate entries.
        /// </summary>
        public void UpdatePairedRemotes()
        {
            AirParrotRemoteWrapPanel.Children.Clear();

            List<Zaltefen.APRemoteDevice> remotes = MainWindow.MainWindowInstance.AirParrotNativeInstance.GetPairedRemotes();
            foreach(Zaltefen.APRemoteDevice remote in remotes)
            {
                RemoteViewUserControl remoteViewUserControl = new RemoteViewUserControl(remote);
                AirParrotRemoteWrapPanel.Children.Add(remoteViewUserControl);
            }
        }

        /// <summary>
        /// Each branch hands the work to a prompt in ZaltefenVADInstallCheck. The button label is
        /// not refreshed here; UpdateAudioDriverButton is public for that purpose.
        /// </summary>
        private void InstallUninstallAudioDriverButton_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.MainWindowInstance.AudioDriverNeedsUpdated == true)
            {
                Zaltefen.ZaltefenVADInstallCheck.PromptForAudioDriverUpdate();
            }
            else if (MainWindow.MainWindowInstance.AirParrotNativeInstance.GetZaltefenVADDeviceId() != null)
            {
                Zaltefen.ZaltefenVADInstallCheck.PromptForAudioDriverUnInstall();
            }
            else
            {
                Zaltefen.ZaltefenVADInstallCheck.PromptForAudioDriverInstall();
            }
        }
    }
}
