using System.Collections.Generic;
using System.Windows.Controls;
using SolvoDor.Insp;

namespace WelraRex.Controls
{
    /// <summary>
    /// DefectsListControl.xaml: the defects and scratches found by the last inspection (dlcon_1 of the main window).
    /// </summary>
    public partial class DefectsListControl : UserControl
    {
        public DefectsListControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// true: lists imgproc.POSLIST (type 0 defect by diameter, 1 scratch by width, in um); false: empties the list.
        /// </summary>
        public void SetDefectsList(bool _show)
        {
            if (_show)
            {
                // The list shows a copy of POSLIST taken at this call; later changes to POSLIST
                // appear only on the next call.
                lv_defects.ItemsSource = new List<PositionItem>(Appenv.main.imgproc.POSLIST);
            }
            else
            {
                lv_defects.ItemsSource = null;
            }
        }
    }
}
