/*
 * Turns the numeric codes that the background worker bgw reports through ReportProgress into
 * actions on the main window. The percentage is used as a command code, not a progress amount, and
 * e.UserState carries that code's argument. The codes cover wait and status messages, opening and
 * closing helper dialogs, LED brightness commands sent through stageCon, jig port state updates
 * and the 2D/3D inspection steps. Codes 102, 103 and 104 share _meas_result, so 104 acts on
 * whichever inspection ran last.
 */
using OpenCvSharp.WpfExtensions;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using WelraRex.Controls;
using WelraRex.SubWindows;
using SolvoDor.Data;
using SolvoDor.Insp;

namespace WelraRex;

public partial class MainWindow : Window, INotifyPropertyChanged
{
	/// <summary>
	/// Clears SMODE whether the work finished, was cancelled or failed; the Cancelled flag is read
	/// and then discarded.
	/// </summary>
	private void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
	{
		_ = e.Cancelled;
		SMODE = string.Empty;
	}

	private void bgw_ProgressChanged(object sender, ProgressChangedEventArgs e)
	{
		// Codes with no case here have no effect. Cases that cast e.UserState throw if the worker
		// passes null or a different type, so each sender must use the type this handler expects.
		switch (e.ProgressPercentage)
		{
			case 10:
				CheckUsbDevice();
				break;
			case 20:
				SHOW_WAITMSG = false;
				break;
			case 21:
				WAIT_MSG = "Initializing. Please wait a moment.";
				break;
			case 22:
				WAIT_MSG = "Connect failed. Check the port.";
				break;
			case 23:
				WAIT_MSG = "Activating the camera. Please wait a moment.";
				break;
			case 24:
				// The wait timer is stopped before the error text is shown, and the message embeds
				// _error_code as it stands at this moment.
				timer_wait.Stop();
				WAIT_MSG = string.Format("System has an error. Check the AIS controller. [{0}]", _error_code);
				break;
			case 25:
				WAIT_MSG = "Camera not found. Check camera device.";
				break;
			case 29:
				stageCon.LBL_PORT = "H";
				stageCon.LBL_MPO = string.Empty;
				break;
			// Resets the port labels the same way as code 29, but also hides the wait message.
			case 30:
				SHOW_WAITMSG = false;
				stageCon.LBL_PORT = "H";
				stageCon.LBL_MPO = string.Empty;
				break;
			case 31:
				WAIT_MSG = "Position initialize. Please wait a moment.";
				break;
			case 40:
				sli_led.Value = 130d;
				SHOW_WAITMSG = false;
				break;
			case 41:
				sli_led.Value = 150d;
				WAIT_MSG = "Setting the camera. Please wait a moment.";
				break;
			case 50:
				SHOW_WAITMSG = false;
				break;
			case 51:
				WAIT_MSG = "Making the result file. Please wait a moment.";
				break;
			case 57:
				WAIT_MSG = "Checking the AIS position move. Please wait a moment.";
				break;
			case 59:
			{
				// UserState must be a KeyValuePair whose Key is the port index and whose Value is
				// the status text; the port is then marked with state 4 in the current 2D/3D
				// layer.
				KeyValuePair<int, string> portState = (KeyValuePair<int, string>)e.UserState;
				STATE_MSG = portState.Value;
				if (jigView != null)
				{
					jigView.SetPortState(portState.Key, 4, InspecCommon._inspection_2d3d);
				}
				break;
			}
			case 60:
				// The calibration dialog is created only once and then reused; code 61 closes it
				// and hides the focus guide again.
				if (frmCalibrationDlg == null)
				{
					frmCalibrationDlg = new CalibrationDialogBox();
				}
				frmCalibrationDlg.Show();
				ShowFocusGuide(true);
				break;
			case 61:
				if (frmCalibrationDlg != null)
				{
					frmCalibrationDlg.Close();
				}
				ShowFocusGuide(false);
				break;
			case 62:
				sli_led.Value = (int)e.UserState;
				break;
			case 64:
				if (stageCon.CON_STATE)
				{
					// Only code 64 keeps the value in _brightness, while 65 and 66 use a local.
					// All three send nothing while the stage connection is down, and both the
					// command and the log text carry calcBrightnessPer of the value.
					_brightness = (int)e.UserState;
					stageCon.SendCommand(string.Format("L{0:D}\n", InspecCommon.calcBrightnessPer(_brightness)), string.Format("Led Brightness #M {0:D}.", InspecCommon.calcBrightnessPer(_brightness)), string.Empty, false);
				}
				break;
			case 65:
				if (stageCon.CON_STATE)
				{
					int brightness1 = (int)e.UserState;
					stageCon.SendCommand(string.Format("syst:led:dac 1,{0:D}\n", InspecCommon.calcBrightnessPer(brightness1)), string.Format("Led Brightness #1 {0:D}.", InspecCommon.calcBrightnessPer(brightness1)), string.Empty, false);
				}
				break;
			case 66:
				if (stageCon.CON_STATE)
				{
					int brightness2 = (int)e.UserState;
					stageCon.SendCommand(string.Format("syst:led:dac 2,{0:D}\n", InspecCommon.calcBrightnessPer(brightness2)), string.Format("Led Brightness #2 {0:D}.", InspecCommon.calcBrightnessPer(brightness2)), string.Empty, false);
				}
				break;
			case 70:
				_displayMode = 3;
				// Codes 70 and 71 both reassign RESIZE with the grid's current size after setting
				// _displayMode, so the resize is applied under the new mode.
				RESIZE = new Point(mGrid.ActualWidth, mGrid.ActualHeight);
				break;
			case 71:
				_displayMode = 1;
				RESIZE = new Point(mGrid.ActualWidth, mGrid.ActualHeight);
				break;
			case 80:
				if (frmCorrectionHomeDlg == null)
				{
					frmCorrectionHomeDlg = new CorrectionHomeDialogBox();
				}
				frmCorrectionHomeDlg.Show();
				break;
			case 81:
				if (frmCorrectionHomeDlg != null)
				{
					frmCorrectionHomeDlg.Close();
				}
				break;
			case 90:
				if (frmCorrectionHeightDlg == null)
				{
					frmCorrectionHeightDlg = new CorrectionHeightDialogBox();
				}
				frmCorrectionHeightDlg.Show();
				break;
			case 91:
				if (frmCorrectionHeightDlg != null)
				{
					frmCorrectionHeightDlg.Close();
				}
				break;
			case 98:
				if (stageCon != null)
				{
					stageCon.EDIT_MODE = false;
				}
				break;
			case 99:
				if (frmMakeTemplate == null)
				{
					frmMakeTemplate = new MakeTemplate(mCaptureImage1.Source);
				}
				frmMakeTemplate.Show();
				break;
			case 100:
				// Without image results, a new result window copies each port's state from jigView
				// for ports 0 to port_cnt - 1. In inspection mode 2, layers 0 and 1 are both
				// copied, plus the TT state in jig mode 1. Otherwise only the current layer is
				// copied, with the TT state added only in jig mode 1 when the layer is 0.
				if (!Appenv._show_image_results)
				{
					FrmPreInspection preInspection = new FrmPreInspection();
					preInspection.FillInspectionInfo(SELJIG, jigView.PRODUCT);
					for (int i = 0; i < SELJIG.port_cnt; i++)
					{
						if (InspecCommon._inspection_mode != 2)
						{
							preInspection.jigView.SetPortStateF(i, jigView.GetPortState(i), InspecCommon._inspection_2d3d);
							if (InspecCommon._jig_mode == 1 && InspecCommon._inspection_2d3d == 0)
							{
								preInspection.jigView.SetPortStateTT(i, jigView.GetPortStateTT(i), 0);
							}
						}
						else
						{
							preInspection.jigView.SetPortStateF(i, jigView.GetPortState(i, 0), 0);
							if (InspecCommon._jig_mode == 1)
							{
								preInspection.jigView.SetPortStateTT(i, jigView.GetPortStateTT(i), 0);
							}
							preInspection.jigView.SetPortStateF(i, jigView.GetPortState(i, 1), 1);
						}
					}
					// Result-only switching is turned on when _inspection_2d3d is 1.
					preInspection.jigView.SwitchingResultStateOnly(InspecCommon._inspection_2d3d == 1);
					preInspection.Show();
				}
				else
				{
					FrmPreInspectionImg preInspectionImg = new FrmPreInspectionImg();
					preInspectionImg.FillInspectionInfo(SELJIG);
					preInspectionImg.Show();
				}
				break;
			case 101:
				if (frmControlMat == null)
				{
					frmControlMat = new ControlBaseMat();
				}
				// INSPECTION_RUNNING is set before the base conversion runs and before the window
				// is shown.
				INSPECTION_RUNNING = true;
				frmControlMat.ConvertBase();
				frmControlMat.Show();
				break;
			case 102:
				// Code 102 runs the 2D pass (second argument true) on the selected profile, and
				// code 103 runs the 3D pass (false). The result stays in _meas_result for code
				// 104.
				_meas_result = imgproc.StartInspection(DataList.profileList[InspecCommon._profile_idx], true);
				switch (_meas_result)
				{
					case InspectionState.NotFound:
					case InspectionState.Failed2D:
					case InspectionState.Error:
						DetailControl("NOTFOUND", 0, 0);
						break;
					case InspectionState.Found2D:
						DetailControl("SHOWPF", 0, 0);
						imgproc.OVERLAY = true;
						// On a 2D hit, the overlay is turned on and both contrast and
						// _scratches_origin are reset to 0 before the display image is built into
						// globalData._mMat.
						imgproc.CONTRAST = 0;
						InspecCommon._scratches_origin = 0;
						globalData._mMat = imgproc.DisplayInspection(DataList.profileList[InspecCommon._profile_idx]);
						// Defect info is checked only in test mode 1, and only once MEAS_END has
						// already been set.
						if (TEST_MODE == 1 && MEAS_END)
						{
							CheckDefectsInfo();
						}
						break;
				}
				break;
			case 103:
				_meas_result = imgproc.StartInspection(DataList.profileList[InspecCommon._profile_idx], false);
				switch (_meas_result)
				{
					case InspectionState.NotFound:
					case InspectionState.Failed3D:
					case InspectionState.Error:
						DetailControl("NNOTFOUND", 0, 0);
						break;
					case InspectionState.Found3D:
						DetailControl("NSHOWPF", 0, 0);
						imgproc.OVERLAY = true;
						imgproc.CONTRAST = 0;
						break;
				}
				break;
			case 104:
				// Acts on the result left by the last 102 or 103. A 3D failure or not-found ends
				// the measurement. An error also ends it and reports code 105 with "ERROR", which
				// shows that text in the unwrapped chart. Failed2D and Found2D do nothing here.
				switch (_meas_result)
				{
					case InspectionState.NotFound:
					case InspectionState.Failed3D:
						MEAS_END = true;
						break;
					case InspectionState.Found3D:
						DetailControl("NSHOWIF", 0, 0);
						break;
					case InspectionState.Error:
						MEAS_END = true;
						bgw.ReportProgress(105, "ERROR");
						break;
				}
				break;
			case 105:
				frmUnwrapped.chart3dView.WaitMessage((string)e.UserState);
				break;
			case 106:
				if (frmInterferometer == null) { frmInterferometer = new FrmInterferometer(); }
				imgproc.refreshFringeSize();
				frmInterferometer.PAGE = InspecCommon._jig_mode;
				frmInterferometer.Show();
				frmInterferometer.RunChart();
				break;
			case 107:
				// Jig mode 0 runs the phase map test. In other modes, the frame list from
				// UserState goes to the interferometer calibration window if it exists, or
				// otherwise to a wide chart window that is created on first use.
				if (InspecCommon._jig_mode == 0)
				{
					frmUnwrapped.TestPhaseMap();
				}
				else if (frmIntfCalibration != null)
				{
					frmIntfCalibration.setIntfData((List<OpenCvSharp.Mat>)e.UserState, stageCon.PORT_ORDER);
				}
				else
				{
					if (frmWideChart == null) { frmWideChart = new FrmWideChart(); }
					frmWideChart.Show();
					frmWideChart.TestMTInterferometer((List<OpenCvSharp.Mat>)e.UserState, stageCon.PORT_ORDER);
				}
				break;
			case 108:
				if (frmWideChart != null)
				{
					frmWideChart.chart3dView.WaitMessage((string)e.UserState);
				}
				break;
			case 109:
				if (frmWideInspection == null) { frmWideInspection = new FrmWideInspection(); }
				frmWideInspection.Show();
				frmWideInspection.TestMTInspection(stageCon.PORT_ORDER);
				break;
			case 110:
				mviewListResetPort((int)e.UserState);
				break;
			case 120:
				if (jigView != null)
				{
					// Code 120 marks the port with state -1 and code 121 with state 4, both in the
					// current 2D/3D layer; neither does anything before jigView exists.
					jigView.SetPortState((int)e.UserState, -1, InspecCommon._inspection_2d3d);
				}
				break;
			case 121:
				if (jigView != null)
				{
					jigView.SetPortState((int)e.UserState, 4, InspecCommon._inspection_2d3d);
				}
				break;
			case 131:
				// The jig is redrawn only when an entry past index 0 is selected in the combo box
				// and SELJIG is set.
				if (cbx_jig.SelectedIndex > 0 && SELJIG != null)
				{
					jigView.DisplayJig(SELJIG, false, true);
				}
				break;
			case 151:
				mviewListReset(jigView.INSPECTION_VIEW);
				break;
			case 152:
			{
				int view = (int)e.UserState;
				// The list refresh is skipped when the reported view is not the one jigView
				// currently shows.
				if (jigView.INSPECTION_VIEW == view)
				{
					mviewListReset(view);
				}
				break;
			}
			case 201:
				// The indicator animates from the stage's previous position to its current one.
				jigView.IndicatorAnimation(new Point(stageCon._pre_position_x, stageCon._pre_position_y), new Point(stageCon.NOW_POSITION_X, stageCon.NOW_POSITION_Y));
				break;
			case 301:
				// UserState must be a boxed int here, as it must be for codes 62, 64 to 66, 110,
				// 120, 121 and 152.
				PLC_STATE = (int)e.UserState;
				break;
			case 401:
				SetMeasureMode(true);
				break;
			case 501:
				InitLiquidParameter(true);
				break;
		}
	}
}
