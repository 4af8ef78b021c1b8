/*
 * A user control that shows one barcode image with its text. It is its own DataContext, so its
 * XAML bindings read TXT_BARCODE and IMG_BARCODE directly. Each setter raises PropertyChanged on
 * every assignment, even when the value is unchanged.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace WelraRex.Controls
{
    /// <summary>
    /// One barcode card: the barcode image and the text it stands for.
    /// </summary>
    public partial class BarcodeControl : UserControl, INotifyPropertyChanged
    {
        private string _txt_barcode = string.Empty;
        private ImageSource _img_barcode = null;

        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged(string? propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public string TXT_BARCODE
        {
            get { return _txt_barcode; }
            set
            {
                _txt_barcode = value;
                // The name passed here must match the property name exactly, or bound elements
                // will not refresh.
                OnPropertyChanged("TXT_BARCODE");
            }
        }

        public ImageSource IMG_BARCODE
        {
            get { return _img_barcode; }
            set
            {
                _img_barcode = value;
                OnPropertyChanged("IMG_BARCODE");
            }
        }

        public BarcodeControl()
        {
            InitializeComponent();
            this.DataContext = this;
        }
    }
}
