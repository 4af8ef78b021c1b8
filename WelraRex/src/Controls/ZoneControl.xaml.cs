/*
 * Holds the fields of one zone as bindable string properties and binds the control to itself, so
 * the XAML fields and these properties stay in step through PropertyChanged. Every string setter
 * turns null into an empty string and trims whitespace before raising the change, so the getters
 * never return null and " 12 " is stored as "12". Keystrokes in the number fields are filtered
 * through Common.AreAllValidNumericChars.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelraRex.Controls
{
    /// <summary>
    /// The editor of one inspection zone of a profile (TB_PROFILE_SUB): name, colour, inner/outer diameter
    /// and the defect and scratch limits. An empty limit means the check is off.
    /// </summary>
    public partial class ZoneControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts true, so a new zone is editable until a caller sets EDITABLE to false; the setter
        /// raises the change so bound fields can follow it.
        /// </summary>
        private bool _editable = true;
        private string _zone_name = string.Empty;
        private string _zone_color = string.Empty;
        private string _inner_diameter = string.Empty;
        private string _outer_diameter = string.Empty;
        private string _def_max_diameter = string.Empty;
        private string _def_min_diameter = string.Empty;
        private string _def_max_number = string.Empty;
        private string _scr_max_number = string.Empty;
        private string _scr_max_width = string.Empty;
        private string _scr_min_width = string.Empty;

        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged(string? propertyName = null)
        {
            // With no subscriber yet, such as before bindings attach, the change is simply not
            // raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool EDITABLE
        {
            get { return _editable; }
            set { _editable = value; OnPropertyChanged("EDITABLE"); }
        }

        public string ZoneName
        {
            get { return _zone_name; }
            // Trimming here means a name typed with leading or trailing spaces is stored and shown
            // without them; the same rule holds for every string property below.
            set { _zone_name = (value ?? string.Empty).Trim(); OnPropertyChanged("ZoneName"); }
        }

        public string ZoneColor
        {
            get { return _zone_color; }
            set { _zone_color = (value ?? string.Empty).Trim(); OnPropertyChanged("ZoneColor"); }
        }

        public string InnerDiameter
        {
            get { return _inner_diameter; }
            set { _inner_diameter = (value ?? string.Empty).Trim(); OnPropertyChanged("InnerDiameter"); }
        }

        public string OuterDiameter
        {
            get { return _outer_diameter; }
            set { _outer_diameter = (value ?? string.Empty).Trim(); OnPropertyChanged("OuterDiameter"); }
        }

        public string DefMaxDiameter
        {
            get { return _def_max_diameter; }
            set { _def_max_diameter = (value ?? string.Empty).Trim(); OnPropertyChanged("DefMaxDiameter"); }
        }

        public string DefMinDiameter
        {
            get { return _def_min_diameter; }
            set { _def_min_diameter = (value ?? string.Empty).Trim(); OnPropertyChanged("DefMinDiameter"); }
        }

        public string DefMaxNumber
        {
            get { return _def_max_number; }
            set { _def_max_number = (value ?? string.Empty).Trim(); OnPropertyChanged("DefMaxNumber"); }
        }

        public string ScrMaxNumber
        {
            get { return _scr_max_number; }
            set { _scr_max_number = (value ?? string.Empty).Trim(); OnPropertyChanged("ScrMaxNumber"); }
        }

        public string ScrMaxWidth
        {
            get { return _scr_max_width; }
            set { _scr_max_width = (value ?? string.Empty).Trim(); OnPropertyChanged("ScrMaxWidth"); }
        }

        public string ScrMinWidth
        {
            get { return _scr_min_width; }
            set { _scr_min_width = (value ?? string.Empty).Trim(); OnPropertyChanged("ScrMinWidth"); }
        }

        public ZoneControl()
        {
            InitializeComponent();
            // Binding to itself lets the XAML bind straight to ZoneName and the other properties
            // by name, and the names passed to OnPropertyChanged must match them exactly or the
            // fields will not refresh.
            this.DataContext = this;
        }

        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true drops the typed text, so a keystroke reaches the box only
            // when all its characters pass the numeric check.
            e.Handled = !Common.AreAllValidNumericChars(e.Text);
        }
    }
}
