/*
 * Bindable record for one inspected item in a WPF view. Every property pairs a private field with
 * a public property whose setter stores the value and then raises PropertyChanged with that
 * property's name. Setters do not compare old and new values, so assigning the same value still
 * notifies listeners. The fields cover port numbers, images, defect and scratch counts,
 * measurement readings kept as preformatted strings, pass/fail counters and two lists of
 * interferometer items.
 */
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.ObjectModel;
using SolvoDor.Intf;
using SolvoDor.Data;

namespace SolvoDor.Insp
{
    public class InspectItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised on whichever thread runs the setter; subscribers receive the exact property name
        /// passed by the setter.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// By the INotifyPropertyChanged convention, a null or empty name means all properties
        /// changed. The setters here always pass nameof, so each reports only one property.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            // The null-conditional call makes notification a no-op when nobody is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private int _port = 0;
        public int port
        {
            get => _port;
            set
            {
                // The field is written before the event fires, so a handler that reads port
                // already sees the new value; every setter below keeps this order.
                _port = value;
                OnPropertyChanged(nameof(port));
            }
        }

        private int _dport = 0;
        public int dport
        {
            get => _dport;
            set
            {
                _dport = value;
                OnPropertyChanged(nameof(dport));
            }
        }

        private int _index = 0;
        public int index
        {
            get => _index;
            set
            {
                _index = value;
                OnPropertyChanged(nameof(index));
            }
        }

        /// <summary>
        /// Image properties start null, so a binding target sees null until an image is assigned.
        /// </summary>
        private ImageSource? _image_n = null;
        public ImageSource? image_n
        {
            get => _image_n;
            set
            {
                _image_n = value;
                OnPropertyChanged(nameof(image_n));
            }
        }

        private ImageSource? _image_i = null;
        public ImageSource? image_i
        {
            get => _image_i;
            set
            {
                _image_i = value;
                OnPropertyChanged(nameof(image_i));
            }
        }

        /// <summary>
        /// Counts are stored as given; negative values are not rejected.
        /// </summary>
        private int _defects = 0;
        public int defects
        {
            get => _defects;
            set
            {
                _defects = value;
                OnPropertyChanged(nameof(defects));
            }
        }
        private int _scratches = 0;
        public int scratches
        {
            get => _scratches;
            set
            {
                _scratches = value;
                OnPropertyChanged(nameof(scratches));
            }
        }
        private bool _normal = false;
        public bool normal
        {
            get => _normal;
            set
            {
                _normal = value;
                OnPropertyChanged(nameof(normal));
            }
        }
        /// <summary>
        /// MT Type
        /// </summary>
        private bool _mt = false;
        public bool mt
        {
            get => _mt;
            set
            {
                _mt = value;
                OnPropertyChanged(nameof(mt));
            }
        }

        /// <summary>
        /// MT/UPC/APC
        /// </summary>
        private bool _apc_type = false;
        public bool apc_type
        {
            get => _apc_type;
            set
            {
                _apc_type = value;
                OnPropertyChanged(nameof(apc_type));
            }
        }

        private int _roc_res = 0;
        public int roc_res
        {
            get => _roc_res;
            set
            {
                _roc_res = value;
                OnPropertyChanged(nameof(roc_res));
            }
        }

        private int _apex_res = 0;
        public int apex_res
        {
            get => _apex_res;
            set
            {
                _apex_res = value;
                OnPropertyChanged(nameof(apex_res));
            }
        }
        private int _height_res = 0;
        public int height_res
        {
            get => _height_res;
            set
            {
                _height_res = value;
                OnPropertyChanged(nameof(height_res));
            }
        }

        /// <summary>
        /// Measurement values are kept as strings, so any number formatting happens before
        /// assignment; these setters do no parsing or validation.
        /// </summary>
        private string? _roc = null;
        public string? roc
        {
            get => _roc;
            set
            {
                _roc = value;
                OnPropertyChanged(nameof(roc));
            }
        }
        private string? _apex = null;
        public string? apex
        {
            get => _apex;
            set
            {
                _apex = value;
                OnPropertyChanged(nameof(apex));
            }
        }
        private string? _height = null;
        public string? height
        {
            get => _height;
            set
            {
                _height = value;
                OnPropertyChanged(nameof(height));
            }
        }
        private string? _angle = null;
        public string? angle
        {
            get => _angle;
            set
            {
                _angle = value;
                OnPropertyChanged(nameof(angle));
            }
        }
        private string? _key_error = null;
        public string? key_error
        {
            get => _key_error;
            set
            {
                _key_error = value;
                OnPropertyChanged(nameof(key_error));
            }
        }

        private ImageSource? _unwrap = null;
        public ImageSource? unwrap
        {
            get => _unwrap;
            set
            {
                _unwrap = value;
                OnPropertyChanged(nameof(unwrap));
            }
        }

        /// <summary>
        /// Plain counters; ipass++ goes through the setter and raises one notification per
        /// increment.
        /// </summary>
        private int _ipass = 0;
        public int ipass
        {
            get => _ipass;
            set
            {
                _ipass = value;
                OnPropertyChanged(nameof(ipass));
            }
        }
        private int _ifail = 0;
        public int ifail
        {
            get => _ifail;
            set
            {
                _ifail = value;
                OnPropertyChanged(nameof(ifail));
            }
        }
        /// <summary>
        /// Point3D is a reference type, so changing its X, Y or Z in place raises no notification
        /// here; only assigning a new object does.
        /// </summary>
        private Point3D? _intfcali = null;
        public Point3D? intfcali
        {
            get => _intfcali;
            set
            {
                _intfcali = value;
                OnPropertyChanged(nameof(intfcali));
            }
        }
        private bool _chg_mode = false;
        public bool chg_mode
        {
            get => _chg_mode;
            set
            {
                _chg_mode = value;
                OnPropertyChanged(nameof(chg_mode));
            }
        }
        private MTFerruleResult? _mt_result = null;
        public MTFerruleResult? mt_result
        {
            get => _mt_result;
            set
            {
                _mt_result = value;
                OnPropertyChanged(nameof(mt_result));
            }
        }

        /// <summary>
        /// Replacing the collection raises intfList1, while adding or removing items inside it is
        /// reported only by ObservableCollection's own CollectionChanged. It starts null, so
        /// readers must check before enumerating.
        /// </summary>
        private ObservableCollection<IntfItem>? _intfList1 = null;
        public ObservableCollection<IntfItem>? intfList1
        {
            get => _intfList1;
            set
            {
                _intfList1 = value;
                OnPropertyChanged(nameof(intfList1));
            }
        }
        /// <summary>
        /// Works like intfList1 but is independent of it; both can be null at the same time.
        /// </summary>
        private ObservableCollection<IntfItem>? _intfList2 = null;
        public ObservableCollection<IntfItem>? intfList2
        {
            get => _intfList2;
            set
            {
                _intfList2 = value;
                OnPropertyChanged(nameof(intfList2));
            }
        }
    }
}
