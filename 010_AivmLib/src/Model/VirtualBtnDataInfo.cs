using System.Collections.Generic;
using System.ComponentModel;

namespace AivmLib.Model
{
    /// <summary>
    /// One saved layout of virtual controls, kept for a game package and a guest resolution. IsSelected marks the
    /// package's layout in use.
    /// </summary>
    public class VirtualBtnDataInfo : INotifyPropertyChanged
    {
        private string m_Name;

        public string Name
        {
            get => m_Name;
            set
            {
                m_Name = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        public string PackName { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool IsSelected { get; set; }
        public List<KeyboardMap> KeyboardData { get; set; } = new List<KeyboardMap>();

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
