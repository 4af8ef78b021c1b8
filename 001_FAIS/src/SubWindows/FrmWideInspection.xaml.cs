using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using SolvoDor.Data;
using SolvoDor.Insp;
using SolvoDor.Result;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace WelraRex.SubWindows
{
    /// <summary>
    /// Super-wide MT inspection view: runs the MT 2D inspection of one slot on the image the stage has just taken,
    /// shows the marked image and the result of each fibre, and saves the result when auto save is on.
    /// </summary>
    public partial class FrmWideInspection : System.Windows.Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private volatile bool _running = false;
        private string _slot = string.Empty;

        public bool RUNNING
        {
            get { return _running; }
            set { _running = value; }
        }

        public string SLOT
        {
            get { return _slot; }
            set { _slot = value; RaisePropertyChanged("SLOT"); }
        }

        public FrmWideInspection()
        {
            InitializeComponent();
            this.Owner = Appenv.main;
            this.DataContext = this;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Appenv.main.frmWideInspection = null;
        }

        /// <summary>
        /// Inspects the fibres of the slot _port_order (found in RIBBONLIST), as PortInspectMPO4 does.
        /// </summary>
        public void TestMTInspection(int _port_order)
        {
            RUNNING = true;
            try
            {
                ImageProcess imgproc = Appenv.main.imgproc;
                SLOT = string.Format("SLOT {0}", _port_order + 1);
                lv_fiber.ItemsSource = null;
                tb_msg.Text = string.Empty;

                if (InspecCommon._profile_idx < 0 || InspecCommon._sel_jig == null)
                {
                    tb_msg.Text = "NO PROFILE";
                    return;
                }

                ProfileItem profile = DataList.profileList[InspecCommon._profile_idx];
                if (imgproc.StartMTInspection(profile, _port_order) == InspectionState.PROCESS_ERROR)
                {
                    tb_msg.Text = "ERROR";
                    return;
                }

                imgproc.OVERLAY = true;
                imgproc.CONTRAST = 0;
                Mat result = imgproc.DisplayMTInspection(profile);
                img_result.Source = (result != null && !result.Empty()) ? result.ToWriteableBitmap() : null;

                // the slot's verdict from its fibres: 1 all pass, 0 one fails (or is not found), -1 none found
                int found = 0, failed = 0;
                foreach (MultiResult mr in imgproc.MULTILIST)
                {
                    if (mr.status == DefectsJudgment.X1F)
                        continue;
                    if (mr.status != DefectsJudgment.NONE)
                        found++;
                    if (mr.status == DefectsJudgment.NONE || !mr.zoneList.TrueForAll(z => z.passesDefects && z.passesPits && z.passesScratches))
                        failed++;
                }
                Appenv.main.PASSES = found == 0 ? -1 : (failed == 0 ? 1 : 0);

                if (InspecCommon._auto_save)
                {
                    InspecCommon._inspection_2d3d = 0;
                    Appenv.main.Insert2Database(_port_order);
                }

                int _mpo_count = (int)InspecCommon._sel_jig.dbl_spc;
                int idx_st = _port_order * _mpo_count;
                var fibers = new List<object>();
                for (int i = 0; i < _mpo_count && idx_st + i < imgproc.rviewList.Count; i++)
                {
                    var rv = imgproc.rviewList[idx_st + i];
                    bool _defect = rv.defects == 1 && rv.scratches == 1;
                    bool _scratch = rv.scratches == 0 || rv.defects == 2;
                    Appenv.main.jigView.SetMTPortState(_port_order, i, _defect ? 1 : 0, _scratch, 0);

                    fibers.Add(new
                    {
                        fiber = i + 1,
                        defects = rv.defects == 1 ? "PASS" : rv.defects == -1 ? "-" : "FAIL",
                        scratches = rv.scratches == 1 ? "PASS" : rv.scratches == -1 ? "-" : "FAIL",
                        pass = rv.defects == -1 && rv.scratches == -1 ? "-" : (_defect ? "PASS" : "FAIL")
                    });
                }
                lv_fiber.ItemsSource = fibers;
            }
            finally
            {
                RUNNING = false;
            }
        }
    }
}
