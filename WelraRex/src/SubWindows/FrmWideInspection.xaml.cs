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
    /// shows the marked image and the result of each fibre, and saves the result as a 2D result is saved.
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

                // saved as SHOWPF saves a 2D result: auto save on, and a pass, or a fail with fail save on
                if (InspecCommon._auto_save && Appenv.main.PASSES > -1 && (Appenv.main.PASSES == 1 || InspecCommon._fail_save))
                {
                    InspecCommon._inspection_2d3d = 0;
                    Appenv.main.Insert2Database(_port_order);
                }

                // this inspection's own fibre results, fibre i from MULTILIST[spc - 1 - i] as InsertResults maps them
                int _mpo_count = (int)InspecCommon._sel_jig.dbl_spc;
                var fibers = new List<object>();
                for (int i = 0; i < _mpo_count && _mpo_count - 1 - i < imgproc.MULTILIST.Count; i++)
                {
                    MultiResult mr = imgproc.MULTILIST[_mpo_count - 1 - i];
                    // judged by its zones as InsertResults judges it (an X1F fibre too)
                    bool none = mr.status == DefectsJudgment.NONE;
                    bool insp_defects = !none && mr.zoneList.TrueForAll(z => z.passesDefects);
                    bool insp_pits = !none && mr.zoneList.TrueForAll(z => z.passesPits);
                    int defects = insp_defects & insp_pits ? 1 : insp_pits ? 0 : 2;
                    int scratches = !none && mr.zoneList.TrueForAll(z => z.passesScratches) ? 1 : 0;
                    bool _defect = defects == 1 && scratches == 1;
                    bool _scratch = scratches == 0 || defects == 2;
                    Appenv.main.jigView.SetMTPortState(_port_order, i, _defect ? 1 : 0, _scratch, 0);

                    fibers.Add(new
                    {
                        fiber = i + 1,
                        defects = defects == 1 ? "PASS" : "FAIL",
                        scratches = scratches == 1 ? "PASS" : "FAIL",
                        pass = _defect ? "PASS" : "FAIL"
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
