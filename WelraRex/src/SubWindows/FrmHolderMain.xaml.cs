using System;
using System.Windows;

namespace WelraRex.SubWindows
{
    /// <summary>
    /// FrmHolderMain.xaml에 대한 상호 작용 논리
    /// The holder window (menu "jig"): hosts FrmJigManager (which closes it).
    /// </summary>
    public partial class FrmHolderMain : Window
    {
        public FrmHolderMain()
        {
            InitializeComponent();
            this.Owner = Appenv.main;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Appenv.main.frmHolderMain = null;
        }

        // reloads the holder list of the hosted manager, keeping the selected holder
        public void RefreshJigList()
        {
            // The index is read before the reload and clamped after it: a shorter list keeps its
            // last holder selected, and an empty list gives -1, which means no selection.
            int idx = jigManager.cbx_name.SelectedIndex;
            jigManager.RefreshJigList(string.Empty);
            jigManager.cbx_name.SelectedIndex = Math.Min(idx, jigManager.cbx_name.Items.Count - 1);
        }
    }
}
