using System.ComponentModel;

namespace AirParrot3
{
    /// <summary>
    /// A row of the main menu or of a submenu, bound to the UI; setters raise change notifications.
    /// </summary>
    public class AirParrotListItemBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _Name;
        public string Name { get => _Name; set { _Name = value; NotifyPropertyChanged("Name"); } }

        private bool _HasSubMenu = false;
        public bool HasSubMenu { get => _HasSubMenu; set { _HasSubMenu = value; NotifyPropertyChanged("HasSubMenu"); } }

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
