using System.Windows;
using SolvoDor.Data;
using SolvoDor.Insp;

namespace WelraRex.SubWindows
{
    /// <summary>
    /// FrmPreInspection.xaml에 대한 상호 작용 논리
    /// The result of an inspection run: the holder with the port states the main window hands on.
    /// </summary>
    public partial class FrmPreInspection : Window
    {
        public FrmPreInspection()
        {
            InitializeComponent();
            this.Owner = Appenv.main;
            // Collapsed rather than Hidden, so the button takes no room in this view.
            jigView.btn_iswt.Visibility = Visibility.Collapsed;
        }

        public void FillInspectionInfo(JigItem jig, string product)
        {
            // A null jig leaves the holder name empty; it is still passed to DisplayJig.
            lbl_holder.Text = jig != null ? jig.name : string.Empty;
            lbl_info.Text = $"S/N {InspecCommon._serial_no}   LOT {InspecCommon._lot_no}   {InspecCommon._msr_datetime:yyyy-MM-dd HH:mm:ss}";
            jigView.DisplayJig(jig, false, false);
            jigView.PRODUCT = product;
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
