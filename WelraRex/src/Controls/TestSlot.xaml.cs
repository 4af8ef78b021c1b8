using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;


namespace WelraRex.Controls
{
    /// <summary>
    /// TestSlot.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class TestSlot : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// PropertyChanged fires on every set, even when the value is unchanged.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // STATE values that callers name: StageControl.SetMasterState sets 1 when the axis stopped at a limit;
        // clicking such a slot (MainView.sta_common_MouseUp) clears it and drives the axis off the limit.
        public static class TestSlotStatus
        {
            public const int DONE = 1;
        }

        private int _state;
        public int STATE
        {
            get { return _state; }
            set
            {
                // Any integer is accepted. Only the values in TestSlotStatus have a meaning named
                // here.
                _state = value;

                OnPropertyChanged("STATE");
            }
        }

        private string _label = string.Empty;
        public string LABEL       //Slot No
        {
            get { return _label; }
            set
            {
                _label = value;

                OnPropertyChanged("LABEL");
            }
        }

        private int _slot = 1;
        public int SLOT       //Tco 56, Slot 8
        {
            get { return _slot; }
            set
            {
                _slot = value;
                OnPropertyChanged("SLOT");
            }
        }

        public TestSlot()
        {
            InitializeComponent();

            // The control binds its own XAML to these properties, so a DataContext set by a parent
            // is replaced.
            DataContext = this;
        }
    }
}
