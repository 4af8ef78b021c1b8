/*
 * A WPF user control for managing jigs: it gathers its named text boxes into arrays, fills its
 * selection lists, and mirrors the chosen port's stored position into the column, row and
 * reference selectors. The constructor refreshes four data sets and then binds the control to
 * itself, so bindings can read PAGET and PAGEL. Window_Loaded runs the setup in a fixed order:
 * text box arrays, jig type and connector/ferrule lists, direction choices, the jig list with its
 * first name selected, the port list, and finally the position selectors. After that, each
 * selection in lv_point reads the matching entry of jig.portList and shows it in the selectors.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using MaterialDesignThemes.Wpf;
using DataTable = System.Data.DataTable;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Shell;
using System.Drawing;

using DataRow = System.Data.DataRow;

using SolvoDor;
using SolvoDor.Data;
using WelraRex.SubWindows;

namespace WelraRex.SubWindows
{
	/// <summary>
	/// FrmJigManager.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class FrmJigManager : System.Windows.Controls.UserControl, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler? PropertyChanged;
		/// <summary>
		/// The handler is checked for null first, so raising a change before anything has
		/// subscribed does nothing.
		/// </summary>
		protected virtual void RaisePropertyChanged(string propertyName) 
		{
            if (PropertyChanged != null) 
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// lv_point_SelectionChanged reads portList at the list view's selected index, so the rows
		/// of lv_point must stay in the same order as jig.portList.
		/// </summary>
		private SolvoDor.Data.JigItem jig = new SolvoDor.Data.JigItem(0, string.Empty);
		private int _pre_port_cnt = 0;
		/// <summary>
		/// Index of the selected port row; -1 means no port has been chosen yet.
		/// </summary>
		private int _port_idx = -1;
		private int _apc_dir = 0;
		private int _jigSelect = -1;

		private int _pre_idx = -1;
		private string _smode = string.Empty;
		/// <summary>
		/// The setter calls ButtonControl on every assignment, even when the value is unchanged, so
		/// the buttons are updated whenever the mode is set.
		/// </summary>
		public string SMODE
		{
			get { return _smode; }
			set { _smode = value; ButtonControl(); }
		}

		private int _paget = 0;
		/// <summary>
		/// Setting PAGET or PAGEL raises PropertyChanged, which lets bindings refresh because
		/// DataContext is this control.
		/// </summary>
		public int PAGET
		{
			get { return _paget; }
			set
			{
				_paget = value;
				RaisePropertyChanged("PAGET");
			}
		}
		private int _pagel = 0;
		public int PAGEL
		{
			get { return _pagel; }
			set
			{
				_pagel = value;
				RaisePropertyChanged("PAGEL");
			}
		}

		/// <summary>
		/// Window_Loaded fills these arrays by name, and its loop bounds match these sizes. A slot
		/// stays null when no element has the looked-up name.
		/// </summary>
		private System.Windows.Controls.TextBox[] out_alist_4 = new System.Windows.Controls.TextBox[6];
		private System.Windows.Controls.TextBox[] out_alist_6 = new System.Windows.Controls.TextBox[6];
		private System.Windows.Controls.TextBox[] in_alist_6 = new System.Windows.Controls.TextBox[4];

		private System.Windows.Controls.TextBox[] out_alist_10 = new System.Windows.Controls.TextBox[5];
		private System.Windows.Controls.TextBox[] in_alist_10 = new System.Windows.Controls.TextBox[5];

		private System.Windows.Controls.TextBox[] out_alist_12 = new System.Windows.Controls.TextBox[18];
		private System.Windows.Controls.TextBox[] in_alist_12 = new System.Windows.Controls.TextBox[18];
		private System.Windows.Controls.TextBox[] cb_alist_12 = new System.Windows.Controls.TextBox[24];

		private System.Windows.Controls.TextBox[] out_alist_13 = new System.Windows.Controls.TextBox[14];
		private System.Windows.Controls.TextBox[] in_alist_13 = new System.Windows.Controls.TextBox[14];
		private System.Windows.Controls.TextBox[] cb_alist_13 = new System.Windows.Controls.TextBox[24];

		private System.Windows.Controls.TextBox[] out_alist_14 = new System.Windows.Controls.TextBox[6];

		public FrmJigManager()
		{
			this.InitializeComponent();

			DATA.refreshData("JIG");    // JigItem
			DATA.refreshData("JTY");    // JigTypeList
			DATA.refreshData("CON");    // connectorList
			DATA.refreshData("FER");    // ferruleList

			// Setting DataContext last points XAML bindings at this control's own properties.
			this.DataContext = this;
		}

		private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			for (int i = 0; i < 6; i++)
			{
				// Names are numbered from 1, so i = 0 looks up "tbx_out_alist1_4". A missing name
				// gives null and skips the slot, while the cast throws if the named element is not
				// a TextBox.
				object? a = this.FindName(string.Format("tbx_out_alist{0}_4", i + 1));
				if (a != null) { out_alist_4[i] = (System.Windows.Controls.TextBox)a; }
			}
			for (int i = 0; i < 6; i++)
			{
				object? a = this.FindName(string.Format("tbx_out_alist{0}_6", i + 1));
				if (a != null) { out_alist_6[i] = (System.Windows.Controls.TextBox)a; }
			}
			for (int i = 0; i < 4; i++)
			{
				object? a = this.FindName(string.Format("tbx_in_alist{0}_6", i + 1));
				if (a != null) { in_alist_6[i] = (System.Windows.Controls.TextBox)a; }
			}
			for (int i = 0; i < 5; i++)
			{
				object? a = this.FindName(string.Format("tbx_out_alist{0}_10", i + 1));
				if (a != null) { out_alist_10[i] = (System.Windows.Controls.TextBox)a; }
			}
			for (int i = 0; i < 5; i++)
			{
				object? a = this.FindName(string.Format("tbx_in_alist{0}_10", i + 1));
				if (a != null) { in_alist_10[i] = (System.Windows.Controls.TextBox)a; }
			}
			for (int i = 0; i < 18; i++)
			{
				object? a = this.FindName(string.Format("tbx_out_alist{0}_12", i + 1));
				if (a != null) { out_alist_12[i] = (System.Windows.Controls.TextBox)a; }
			}
			for (int i = 0; i < 18; i++)
			{
				object? a = this.FindName(string.Format("tbx_in_alist{0}_12", i + 1));
				if (a != null) { in_alist_12[i] = (System.Windows.Controls.TextBox)a; }
			}
			for (int i = 0; i < 24; i++)
			{
				object? a = this.FindName(string.Format("tbx_cb_alist{0}_12", i + 1));
				if (a != null) { cb_alist_12[i] = (System.Windows.Controls.TextBox)a; }
			}
			for (int i = 0; i < 14; i++)
			{
				object? a = this.FindName(string.Format("tbx_out_alist{0}_13", i + 1));
				if (a != null) { out_alist_13[i] = (System.Windows.Controls.TextBox)a; }
			}
			for (int i = 0; i < 14; i++)
			{
				object? a = this.FindName(string.Format("tbx_in_alist{0}_13", i + 1));
				if (a != null) { in_alist_13[i] = (System.Windows.Controls.TextBox)a; }
			}
			for (int i = 0; i < 24; i++)
			{
				object? a = this.FindName(string.Format("tbx_cb_alist{0}_13", i + 1));
				if (a != null) { cb_alist_13[i] = (System.Windows.Controls.TextBox)a; }
			}
			for (int i = 0; i < 6; i++)
			{
				object? a = this.FindName(string.Format("tbx_out_alist{0}_14", i + 1));
				if (a != null) { out_alist_14[i] = (System.Windows.Controls.TextBox)a; }
			}
			RefreshJigTypeList();
			cbx_connector.Items.Clear();
			for (int i = 0; i < DataList.connectorList.Count; i++)
			{
				// Each item holds both the name and the id, so a selection can be turned back into
				// an id.
				cbx_connector.Items.Add(new UserComboObject(DataList.connectorList[i].name, DataList.connectorList[i].id));
			}
			cbx_ferrule.Items.Clear();
			for (int i = 0; i < DataList.ferruleList.Count; i++)
			{
				cbx_ferrule.Items.Add(new UserComboObject(DataList.ferruleList[i].name, DataList.ferruleList[i].id));
			}
			tbx_margin.Text = "0.0";
			cbx_apcdir.Items.Clear();
			// Items are added in a fixed order, so indexes 0 to 3 correspond to LEFT, UP, RIGHT
			// and DOWN.
			cbx_apcdir.Items.Add("LEFT");
			cbx_apcdir.Items.Add("UP");
			cbx_apcdir.Items.Add("RIGHT");
			cbx_apcdir.Items.Add("DOWN");

			RefreshJigList(string.Empty);
			// The first jig name is selected after the list is filled, and UpdatePortList then
			// runs with that selection in place.
			cbx_name.SelectedIndex = 0;

			UpdatePortList();

			cbx_xref.Items.Clear();
			cbx_xref.Items.Add("1F");
			cbx_xref.Items.Add("2F");
			cbx_xref.Items.Add("3F");
			cbx_xref.Items.Add("4F");
			cbx_xref.SelectedIndex = 0;

			cbx_col.Items.Clear();
			// The columns offer 1 to 16 and the rows "1F" to "6F", matching the 1-based text that
			// lv_point_SelectionChanged writes into them.
			for (int i = 0; i < 16; i++) 
			{
				cbx_col.Items.Add(i + 1);
			}
			cbx_col.SelectedIndex = 0;

			cbx_row.Items.Clear();
			for (int i = 0; i < 6; i++) 
			{
				cbx_row.Items.Add(string.Format("{0}F", i + 1));
			}
			cbx_row.SelectedIndex = 0;

			chbx_except4_7.IsChecked = false;

			jigView.btn_iswt.Visibility = Visibility.Collapsed;
			
		}

		private void Window_Closed(object sender, EventArgs e)
		{
		}

		private void lv_point_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// SelectedIndex is -1 when the selection is cleared, and that case leaves _port_idx
			// and the selectors unchanged.
			if (lv_point.SelectedIndex > -1)
			{
				_port_idx = lv_point.SelectedIndex;

				// pos_x and pos_y are stored as 0-based strings. For example, pos_x "3" shows as
				// column 4 and pos_y "0" as "1F". int.Parse throws if a value is not numeric.
				cbx_col.Text = string.Format("{0}", int.Parse(jig.portList[_port_idx].pos_x) + 1);
				cbx_row.Text = string.Format("{0}F", int.Parse(jig.portList[_port_idx].pos_y) + 1);

				// ref_val is used directly as the item index, so "0" selects "1F" and "3" selects
				// "4F".
				cbx_xref.SelectedIndex = int.Parse(jig.portList[_port_idx].ref_val);
			}
		}
	}
}
