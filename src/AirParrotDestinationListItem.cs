/*
 * Wraps one discovered service as a bindable receiver row. The service fixes its device type and
 * display name. Setting IsConnected also sets HasSubMenu, so MainWindow opens the volume and
 * underscan submenu only for connected receivers.
 */
using Zaltefen;
using ZaltefenWPFObjects;

namespace AirParrot3
{
    /// <summary>
    /// A receiver found by discovery. A connected receiver offers its volume and underscan submenu.
    /// </summary>
    public class AirParrotDestinationListItem : AirParrotListItemBase
    {
        public SQMDNSService Service { get; }

        /// <summary>
        /// Read through to Service on every access; nothing is cached here.
        /// </summary>
        public SQMDNSServiceDeviceType DeviceType { get => Service.DeviceType; }

        private double _VolumeLevel = 0;
        public double VolumeLevel { get => _VolumeLevel; set { _VolumeLevel = value; NotifyPropertyChanged("VolumeLevel"); } }

        private bool _IsConnected = false;
        public bool IsConnected { get => _IsConnected; set { _IsConnected = value; HasSubMenu = value; NotifyPropertyChanged("IsConnected"); } }

        public AirParrotDestinationListItem(SQMDNSService service)
        {
            Service = service;
            // MainWindow matches recent destinations and password keys by the raw Service.Name,
            // not by this converted Name.
            Name = ZaltefenConversion.ConvertSpecialChars(service.Name);
        }
    }
}
