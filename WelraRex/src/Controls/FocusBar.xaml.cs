/*
 * Draws a three-part bar whose red, orange and green columns share the control's width in
 * proportion to IND_RED, IND_ORANGE and IND_GREEN, and exposes INDICATE for binding. The control
 * is its own DataContext, so bindings in its XAML read these properties directly.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace WelraRex.Controls
{
    /// <summary>
    /// FocusBar.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class FocusBar : UserControl, INotifyPropertyChanged
    {

        int _indicate = 0;

        int _ind_red = 0;
        int _ind_orange = 0;
        int _ind_green = 0;


        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Only INDICATE calls this, so bindings to the IND_ values are not refreshed through
        /// PropertyChanged.
        /// </summary>
        protected virtual void OnPropertyChanged(string? propertyName = null)
        {
            if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            
        }



        public int INDICATE
        {
            get
            {
                return _indicate;
            }
            set
            {
                _indicate = value;
                OnPropertyChanged("INDICATE");
            }
        }

        public int IND_RED
        {
            get
            {
                return _ind_red;
            }
            set
            {
                _ind_red = value;
                // Star widths are relative. With 10, 30 and 60, red takes 10 of 100 parts, a tenth
                // of the bar. A negative value makes the GridLength constructor throw.
                cdef_red.Width = new GridLength(_ind_red, GridUnitType.Star);
            }
        }

        public int IND_ORANGE
        {
            get
            {
                return _ind_orange;
            }
            set
            {
                _ind_orange = value;
                cdef_orange.Width = new GridLength(_ind_orange, GridUnitType.Star);
            }
        }

        public int IND_GREEN
        {
            get
            {
                return _ind_green;
            }
            set
            {
                _ind_green = value;
                cdef_green.Width = new GridLength(_ind_green, GridUnitType.Star);
            }
        }


        public FocusBar()
        {
            InitializeComponent();
            DataContext = this;

            // These setters must come after InitializeComponent, which assigns the cdef_ column
            // fields they write to.
            IND_RED = 10;
            IND_ORANGE = 30;
            IND_GREEN = 60;

        }
    }
}
