/*
 * Window that lists per-fiber results for one inspection item in a data grid. The grid is bound to
 * detailList, so SetDetails only clears and refills that collection and the grid follows. Fiber
 * heights are checked against limits from DATA.getInterProfileMinMax.
 */
using SolvoDor.Data;
using SolvoDor.Insp;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace WelraRex
{
    /// <summary>
    /// FrmIntfDetails.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class FrmIntfDetails : Window
    {
        public ObservableCollection<DetailItem> detailList;

        public FrmIntfDetails()
        {
            InitializeComponent();
            Owner = Appenv.main;

            // --------------------------------------------------
            detailList = new ObservableCollection<FrmIntfDetails.DetailItem>();

            dg_intf.ItemsSource = detailList;
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            Appenv.main.frmIntfDetails = null;
        }

        public void SetDetails(InspectItem item)
        {
            // Item1 and Item2 of the returned pair serve as the lower and upper fiber-height
            // limits.
            var inter = DATA.getInterProfileMinMax(item.intfList1.ToList(), 5);

            SolvoDor.Intf.MTFerruleResult ferrule = item.mt_result;

            double _min = inter.Item1, _max = inter.Item2;

            detailList.Clear();

            // Any exception silently ends the filling, and the rows added so far stay in place.
            try
            {
                int cnt = ferrule.FiberHeights.Count;

                for (int i = 0; i < cnt; i++)
                {
                    // Rows run in reverse index order: with 12 fibers, row 1 (i=0) shows index 11
                    // and row 12 shows index 0.
                    int j = (cnt - 1) - i;

                    DetailItem fd = new DetailItem();
                    fd.seq = i + 1;

                    // A zero height is treated as no reading, so every column shows --- and fh_res
                    // is -1. Otherwise fh_res is 0 outside the limits and 1 inside them.
                    if (ferrule.FiberHeights[j] != 0)
                    {
                        fd.fh = string.Format("{0:F1}", ferrule.FiberHeights[j]);
                        fd.fh_res = ferrule.FiberHeights[j] < _min || ferrule.FiberHeights[j] > _max ? 0 : 1;
                        // The other lists are read at the same index, so they must be at least as
                        // long as FiberHeights.
                        fd.ha = string.Format("{0:F1}", ferrule.AdjacentHeights[j]);
                        fd.cd = string.Format("{0:F1}", ferrule.CoreDips[j]);
                        fd.fr = string.Format("{0:F3}", ferrule.FiberRadii[j]);
                    }
                    else
                    {
                        fd.fh = "---";
                        fd.fh_res = -1;
                        fd.ha = "---";
                        fd.cd = "---";
                        fd.fr = "---";
                    }
                    

                    detailList.Add(fd);
                }
            }
            catch
            { }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public class DetailItem
        {
            public int seq { get; set; }
            public string fh { get; set; }
            public string ha { get; set; }
            public string cd { get; set; }
            public string fr { get; set; }
            public int fh_res { get; set; }

        }
    }
}
