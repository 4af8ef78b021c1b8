/*
 * Holds one port cell's state code, label and slot number, and is its own DataContext so that its
 * XAML binds to them. STATE, LABEL and SLOT raise PropertyChanged so bound elements redraw.
 * TestMPO12 assigns LABEL and STATE on these cells when its state string changes. STATE_2 and
 * STATE_3 are stored without notification.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SolvoDor.Comm;

namespace WelraRex.Controls
{
    /// <summary>
    /// TestMtOne.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class TestMTOne : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        //0 쓰리고, 1 초록불, 2 빨간불, 3 조준, 4 말림방지, -1 Empty
        private int _state;
        /// <summary>
        /// TestMPO12 only assigns 0 to 4 or -1 here: digits above 4, and cells unused by the 8-port
        /// layout, get -1.
        /// </summary>
        public int STATE
        {
            get { return _state; }
            set
            {
                _state = value;

                OnPropertyChanged("STATE");
            }
        }

        private int _state_2;
        public int STATE_2
        {
            get { return _state_2; }
            set
            {
                _state_2 = value;
            }
        }

        private int _state_3;
        public int STATE_3
        {
            get { return _state_3; }
            set
            {
                _state_3 = value;
            }
        }

        private string _label = string.Empty;
        public string LABEL
        {
            get { return _label; }
            set
            {
                _label = value;

                OnPropertyChanged("LABEL");
            }
        }

        /// <summary>
        /// Starts at 1 and notifies on change; nothing in this class reads it.
        /// </summary>
        private int _slot = 1;

        public int SLOT
        {
            get { return _slot; }
            set
            {
                _slot = value;
                OnPropertyChanged("SLOT");
            }
        }

        public TestMTOne()
        {
            InitializeComponent();

            DataContext = this;
        }
    }
}
