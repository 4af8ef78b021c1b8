/*
 * Shows one port with a child element named tmpo and reports clicks and tooltip openings to
 * listeners. Most properties raise PropertyChanged for XAML bindings. The TT_STATE setters also
 * forward their strings into tmpo, so assigning TT_STATE changes that element's display. Both
 * mouse handlers raise OnStateChangeHandler with INDEX as the port number and a code chosen by
 * _mode, which is fixed at construction. ShowToolTip turns the tooltip on grd_port on or off and
 * resets its texts when hiding it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolvoDor.Comm;

namespace WelraRex.Controls
{
    /// <summary>
    /// TestMtCore.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class TestMTCore : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raised by grd_port_MouseUp and grd_port_ToolTipOpening; SlmEventArgs.No carries INDEX
        /// and State carries the event code.
        /// </summary>
        public event EventHandler<SlmEventArgs>? OnStateChangeHandler;

        protected virtual void OnStateChange(SlmEventArgs e)
        {
            OnStateChangeHandler?.Invoke(this, e);
        }

        private int _state = 2;
        public int STATE
        {
            get { return _state; }
            set
            {
                _state = value;

                OnPropertyChanged("STATE");
            }
        }

        /// <summary>
        /// STATE_2, STATE_3 and INDEX are stored without notification, so bindings to them keep
        /// their first value.
        /// </summary>
        private int _state_2 = 2;
        public int STATE_2
        {
            get { return _state_2; }
            set
            {
                _state_2 = value;
            }
        }

        private int _state_3 = 2;
        public int STATE_3
        {
            get { return _state_3; }
            set
            {
                _state_3 = value;
            }
        }

        private int _index;
        public int INDEX
        {
            get { return _index; }
            set
            {
                _index = value;
            }
        }

        private string _port = string.Empty;
        public string PORT
        {
            get { return _port; }
            set
            {
                _port = value;

                OnPropertyChanged("PORT");
            }
        }

        private int _count;
        public int COUNT
        {
            get { return _count; }
            set
            {
                _count = value;

                OnPropertyChanged("COUNT");
            }
        }

        private double _angle;
        public double ANGLE
        {
            get { return _angle; }
            set
            {
                _angle = value;

                OnPropertyChanged("ANGLE");
            }
        }

        private string _tt_port = string.Empty;
        public string TT_PORT
        {
            get { return _tt_port; }
            set
            {
                _tt_port = value;

                OnPropertyChanged("TT_PORT");
            }
        }

        private string _tt_msg = string.Empty;
        public string TT_MSG
        {
            get { return _tt_msg; }
            set
            {
                _tt_msg = value;

                OnPropertyChanged("TT_MSG");
            }
        }

        /// <summary>
        /// Each TT_STATE setter passes its value straight to tmpo, so that element follows these
        /// properties. TT_STATE also raises PropertyChanged; TT_STATE_2 and TT_STATE_3 do not.
        /// </summary>
        private string _tt_state;
        public string TT_STATE
        {
            get { return _tt_state; }
            set
            {
                _tt_state = value;

                tmpo.STATE = _tt_state;

                OnPropertyChanged("TT_STATE");
            }
        }

        private string _tt_state_2;
        public string TT_STATE_2
        {
            get { return _tt_state_2; }
            set
            {
                _tt_state_2 = value;

                tmpo.STATE_2 = _tt_state_2;
            }
        }

        private string _tt_state_3;
        public string TT_STATE_3
        {
            get { return _tt_state_3; }
            set
            {
                _tt_state_3 = value;

                tmpo.STATE_3 = _tt_state_3;
            }
        }

        private int _mode;

        public TestMTCore()
        {
            InitializeComponent();

            _mode = 0;   //반사경: 0, MPO: 1

            DataContext = this;
        }

        public TestMTCore(int _mode)
        {
            InitializeComponent();

            // The handlers test only for 0, so any other value behaves like the MPO mode.
            this._mode = _mode;

            DataContext = this;
        }

        public void ShowToolTip(bool _show)
        {
            // Showing sets only the port line, so PORT "7" gives "Port: 7"; TT_MSG and TT_STATE
            // keep their last values. Hiding clears both texts and sets TT_STATE to twelve '5'
            // characters, which also go to tmpo.
            if (_show)
            {
                TT_PORT = $"Port: {_port}";
            }
            else
            {
                TT_PORT = string.Empty;
                TT_MSG = string.Empty;
                TT_STATE = "555555555555";
            }
            ToolTipService.SetIsEnabled(grd_port, _show);
        }

        private void grd_port_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SlmEventArgs ev = new SlmEventArgs();
            ev.No = INDEX;
            // A click reports 1 in mode 0 and 21 in any other mode.
            ev.State = (_mode == 0 ? 1 : 21);

            OnStateChange(ev);
        }

        private void grd_port_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            SlmEventArgs ev = new SlmEventArgs();
            ev.No = INDEX;
            // WPF raises ToolTipOpening before the tooltip appears, so listeners run before it is
            // shown. The code is 2 in mode 0 and 22 otherwise, which keeps it apart from the click
            // codes 1 and 21.
            ev.State = (_mode == 0 ? 2 : 22);

            OnStateChange(ev);
        }
    }
}
