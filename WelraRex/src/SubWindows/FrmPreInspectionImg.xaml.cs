using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using SolvoDor.Data;
using SolvoDor.Insp;

namespace WelraRex.SubWindows
{
    /// <summary>
    /// FrmPreInspectionImg.xaml에 대한 상호 작용 논리
    /// The result of an inspection run as images: the result image of every port of the holder, read from where
    /// ImageProcess.SaveResultImage writes it ({report folder}\{yyyyMMddHHmmss}_{product}_{serial}_{slot:D2}_RESULT.png;
    /// an MT holder's fibres as LayoutReport writes them after ALLM2, {port:D2}_{fibre:D2}_RESULT.png, or after the one-camera
    /// ALLM as SaveResultImage writes them, by the slot dbl_spc * (port - 1) + fibre).
    /// </summary>
    public partial class FrmPreInspectionImg : Window
    {
        public FrmPreInspectionImg()
        {
            InitializeComponent();
            this.Owner = Appenv.main;
        }

        public void FillInspectionInfo(JigItem jig)
        {
            wpnl_images.Children.Clear();
            if (jig == null)
                return;

            lbl_holder.Text = jig.name;
            lbl_info.Text = $"{InspecCommon._product_name}   S/N {InspecCommon._serial_no}   LOT {InspecCommon._lot_no}   {InspecCommon._msr_datetime:yyyy-MM-dd HH:mm:ss}";

            int fibers = InspecCommon._jig_mode == 1 ? (int)jig.dbl_spc : 1;
            // Stops at the shorter of port_cnt and portList, so a larger port_cnt never indexes
            // past the list.
            for (int c = 0; c < jig.port_cnt && c < jig.portList.Count; c++)
            {
                for (int m = 0; m < fibers; m++)
                {
                    // Mode 0 uses the port's own number. Mode 1 numbers slots in a row, e.g.
                    // dbl_spc 4, third port (c 2), second fibre (m 1) gives 4 * 2 + 1 + 1 = 10.
                    int slot = InspecCommon._jig_mode == 0 ? jig.portList[c].port : (int)jig.dbl_spc * c + m + 1;
                    string path = string.Format(@"{0}\{1}_{2}_{3}_{4:D2}_RESULT.png", InspecCommon._report_folder, InspecCommon._msr_datetime.ToString("yyyyMMddHHmmss"),
                            InspecCommon._product_name, InspecCommon._serial_no, slot);
                    // MT: as ImageProcess.LayoutReport saves them, by the port and the fibre (MyFileHelper.tempPath1), or else by the slot
                    string mpath = string.Format(SolvoDor.UI.MyFileHelper.tempPath1(), InspecCommon._report_folder, InspecCommon._msr_datetime.ToString("yyyyMMddHHmmss"),
                            InspecCommon._product_name, InspecCommon._serial_no, jig.portList[c].port, m + 1);
                    // In jig mode 1 the per-port-and-fibre image wins; the slot image is used only
                    // when it exists and that one does not. With neither, the cell names mpath as
                    // the missing file.
                    if (InspecCommon._jig_mode == 1 && (File.Exists(mpath) || !File.Exists(path)))
                        path = mpath;
                    wpnl_images.Children.Add(MakeCell(slot, path));
                }
            }
        }

        private static FrameworkElement MakeCell(int slot, string path)
        {
            StackPanel sp = new StackPanel { Margin = new Thickness(4), Width = 220 };
            sp.Children.Add(new TextBlock { Text = $"PORT {slot}", FontWeight = FontWeights.Bold });
            if (File.Exists(path))
            {
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                // OnLoad reads the whole file at EndInit, so the PNG is not held open and can be
                // replaced later.
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.UriSource = new Uri(path, UriKind.Absolute);
                bi.EndInit();
                sp.Children.Add(new Image { Source = bi, Height = 200, ToolTip = path });
            }
            else
            {
                sp.Children.Add(new TextBlock { Text = "NO IMAGE", Height = 200, ToolTip = path });
            }
            return sp;
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
