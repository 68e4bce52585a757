/*
 * A bindable list item for one mirroring source: a display, an extended desktop, an application
 * window, audio only or a media file. Each setter raises change notifications for its own property
 * and for the computed properties built from it (DisplayName, FullName, IconSource). The computed
 * properties switch on SourceType, so the same item renders differently as its type, selection or
 * connection state changes. The APApplication constructor copies an application's name, window,
 * process, children and icon into the backing fields. A static SelectedSource holds the one item
 * that other windows act on.
 */
using Zaltefen;
using ZaltefenWPFObjects;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AirParrot3
{
    /// <summary>
    /// Name and HasSubMenu come from AirParrotListItemBase, along with NotifyPropertyChanged.
    /// </summary>
    public class AirParrotSourceListItem : AirParrotListItemBase
    {
        /// <summary>
        /// Shared across all instances. MirroringReminderWindow clears IsConnected on this item
        /// when it stops mirroring.
        /// </summary>
        public static AirParrotSourceListItem SelectedSource;

        /// <summary>
        /// Exposes the item itself as a property.
        /// </summary>
        public AirParrotSourceListItem Self { get { return this; } }

        #region Source Object References
        // These should only have one of the inner values set, depending on the source type
        APApplication _APApplicationObject = null;
        public APApplication APApplicationObject { get => _APApplicationObject; set { _APApplicationObject = value; NotifyPropertyChanged("APApplicationObject"); } }

        APDisplay _APDisplayObject = null;
        public APDisplay APDisplayObject { get => _APDisplayObject; set { _APDisplayObject = value; NotifyPropertyChanged("APDisplayObject"); } }
        #endregion


        #region Children Related Properties
        // Array to store application source / windows children objects
        private List<APApplication> _ApplicationChildren = null;
        public List<APApplication> ApplicationChildren { get => _ApplicationChildren; set { _ApplicationChildren = value; NotifyPropertyChanged("ApplicationChildren"); } }
        #endregion


        #region Application Related Properties
        private nint _ApplicationHwnd = 0;
        public nint ApplicationHwnd { get => _ApplicationHwnd; set { _ApplicationHwnd = value; NotifyPropertyChanged("ApplicationHwnd"); } }

        /// <summary>
        /// Holds -1 until a process id is assigned.
        /// </summary>
        private int _ApplicationProcessId = -1;
        public int ApplicationProcessId { get => _ApplicationProcessId; set { _ApplicationProcessId = value; NotifyPropertyChanged("ApplicationProcessId"); } }

        private bool _ApplicationShowWindowName = false;
        public bool ApplicationShowWindowName { get => _ApplicationShowWindowName; set { _ApplicationShowWindowName = value; NotifyPropertyChanged("ApplicationShowWindowName"); NotifyPropertyChanged("FullName");  } }

        private string _ApplicationWindowName = "";
        public string ApplicationWindowName { get => _ApplicationWindowName; set { _ApplicationWindowName = value; NotifyPropertyChanged("ApplicationWindowName"); NotifyPropertyChanged("FullName"); NotifyPropertyChanged("DisplayName"); } }

        private System.Drawing.Icon _ApplicationIcon = null;
        public System.Drawing.Icon ApplicationIcon { get => _ApplicationIcon; set { _ApplicationIcon = value; NotifyPropertyChanged("ApplicationIcon"); NotifyPropertyChanged("IconSource"); } }
        #endregion


        #region Display Related Properties
        /// <summary>
        /// Zero-based; FullName adds 1 for display, so index 0 is shown as "Display 1".
        /// </summary>
        private int _DisplayIndex = 0;
        public int DisplayIndex { get => _DisplayIndex; set { _DisplayIndex = value; NotifyPropertyChanged("DisplayIndex"); } }

        public string DisplayName
        {
            get
            {
                // A null Name yields null for every source type, including ExtendedDesktop.
                if (Name == null) return null;

                if (SourceType == SourceTypes.App)
                {
                    string toReturn = Name;
                    if (!string.IsNullOrEmpty(ApplicationWindowName))
                        toReturn += " - " + ApplicationWindowName;
                    return toReturn;
                }
                else if (SourceType == SourceTypes.ExtendedDesktop)
                    return "Extending Desktop";
                else
                    return Name;
            }
        }

        private double _DisplayResWidth = 0;
        public double DisplayResWidth { get => _DisplayResWidth; set { _DisplayResWidth = value; NotifyPropertyChanged("DisplayResWidth"); } }

        private double _DisplayResHeight = 0;
        public double DisplayResHeight { get => _DisplayResHeight; set { _DisplayResHeight = value; NotifyPropertyChanged("DisplayResHeight"); } }
        #endregion
        

        public string FullName
        {
            get
            {
                switch(SourceType)
                {
                    case SourceTypes.Display:
                        // Example: index 0 at 1920 by 1080 gives "Display 1 (1920 x 1080)".
                        return "Display " + (DisplayIndex + 1).ToString() + " (" + DisplayResWidth.ToString() + " x " + DisplayResHeight.ToString() + ")";
                    case SourceTypes.ExtendedDesktop:
                        return "Extend Desktop (" + DisplayResWidth.ToString() + " x " + DisplayResHeight.ToString() + ")";
                    case SourceTypes.App:
                        string toReturn;
                        // When ApplicationShowWindowName is true, the window title replaces the
                        // application name entirely rather than being appended.
                        if (ApplicationShowWindowName)
                            toReturn = ApplicationWindowName;
                        else
                            toReturn = Name;
                        return toReturn;
                    default:
                        // Reached for Unknown, AudioOnly and Media.
                        return Name;
                }
            }
        }


        #region Icon Related
        public bool HasIcon
        {
            get
            {
                // Evaluating IconSource builds a new image each time, so this check has the same
                // cost as reading the icon.
                if (IconSource != null)
                    return true;
                return false;
            }
        }

        // Returns a bitmap source based off a embedded resource
        public ImageSource IconSource
        {
            // Each get creates a fresh BitmapFrame from a pack URI into this assembly's resources.
            // The "on" image is chosen only when the item is both selected and connected.
            // IsSelected, IsConnected and SourceType notify IconSource so bound images refresh.
            get
            {
                switch (SourceType)
                {
                    case SourceTypes.Display:
                        if (IsSelected && IsConnected)
                            return BitmapFrame.Create(new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/Images/Main Window/Sources/display-on.png"));
                        else
                            return BitmapFrame.Create(new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/Images/Main Window/Sources/display-off.png"));

                    case SourceTypes.ExtendedDesktop:
                        if (IsSelected && IsConnected)
                            return BitmapFrame.Create(new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/Images/Main Window/Sources/extension-on.png"));
                        else
                            return BitmapFrame.Create(new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/Images/Main Window/Sources/extension-off.png"));

                    case SourceTypes.App:
                        // An application's own icon takes priority over the stock images. If
                        // converting its handle throws, control falls through to the app-on or
                        // app-off picture.
                        if (_ApplicationIcon != null)
                        {
                            try
                            {
                                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(_ApplicationIcon.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                            }
                            catch
                            {
                                // Failed to create an icon from the handle
                            }
                        }

                        if(IsSelected && IsConnected)
                            return BitmapFrame.Create(new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/Images/Main Window/Sources/app-on.png"));
                        else
                            return BitmapFrame.Create(new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/Images/Main Window/Sources/app-off.png"));

                    case SourceTypes.AudioOnly:
                        if (IsSelected && IsConnected)
                            return BitmapFrame.Create(new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/Images/Main Window/Sources/audio-on.png"));
                        else
                            return BitmapFrame.Create(new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/Images/Main Window/Sources/audio-off.png"));

                    case SourceTypes.Media:
                        if (IsSelected && IsConnected)
                            return BitmapFrame.Create(new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/Images/Main Window/Sources/stream-media-on.png"));
                        else
                            return BitmapFrame.Create(new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/Images/Main Window/Sources/stream-media-off.png"));

                    // Unknown, the enum's default and thus the initial SourceType, has no icon, so
                    // HasIcon is false.
                    default:
                        return null;
                }
            }
        }
        #endregion


        #region Selected & Connected State Related
        private bool _IsConnected = false;
        public bool IsConnected { get => _IsConnected; set { _IsConnected = value; NotifyPropertyChanged("IsConnected"); NotifyPropertyChanged("IconSource"); } }

        private bool _IsSelected = false;
        public bool IsSelected { get => _IsSelected; set { _IsSelected = value; NotifyPropertyChanged("IsSelected"); NotifyPropertyChanged("IconSource"); } }
        #endregion


        #region Media
        private string _MediaFileName;
        public string MediaFileName { get => _MediaFileName; set { _MediaFileName = value; NotifyPropertyChanged("MediaFileName"); } }

        private string _MediaFilePath;
        public string MediaFilePath { get => _MediaFilePath; set { _MediaFilePath = value; NotifyPropertyChanged("MediaFilePath"); } }
        #endregion


        #region Source Type
        /// <summary>
        /// Unknown is first, so a freshly built item reports Unknown until SourceType is set.
        /// </summary>
        public enum SourceTypes
        {
            Unknown,
            Display,
            ExtendedDesktop,
            App,
            AudioOnly,
            Media
        }

        private SourceTypes _SourceType;
        public SourceTypes SourceType { get => _SourceType; set { _SourceType = value; NotifyPropertyChanged("SourceType"); NotifyPropertyChanged("IconSource"); } }
        #endregion


        #region Constructor / Destructor
        /// <summary>
        /// Leaves SourceType as Unknown and all source references null. Callers fill in properties
        /// afterwards.
        /// </summary>
        public AirParrotSourceListItem() {  }

        public AirParrotSourceListItem(APApplication app)
        {
            // Writing the backing fields directly skips the per-property change notifications.
            // Only Name and HasSubMenu go through their property setters.
            _APApplicationObject = app;
            _SourceType = SourceTypes.App;
            Name = app.Name;
            _ApplicationWindowName = app.WindowName;

            _ApplicationProcessId = app.ProcessID;

            _ApplicationChildren = app.Children;
            // A submenu is flagged only when the application has at least one child.
            if (_ApplicationChildren != null && _ApplicationChildren.Count > 0)
                HasSubMenu = true;

            _ApplicationHwnd = app.HwndPointer;

            _ApplicationIcon = null;
            // A zero icon pointer means no icon, and IconSource then uses the stock app image.
            // Clone makes a duplicate image, so the stored icon does not depend on the handle
            // taken from app.
            if (app.IconPointer.ToInt64() != 0)
                _ApplicationIcon = (Icon)Icon.FromHandle(app.IconPointer).Clone();
        }
        #endregion
    }
}
