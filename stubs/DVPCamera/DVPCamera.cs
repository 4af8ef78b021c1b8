// Stand-in for the Do3Think DVP camera SDK (namespace DVPCameraType; a device SDK, not served by the package registry):
// the calls, enums and structs the program uses, answered by the stand-in cameras of StandInCamera.cs (setting FAIS_CAMERAS).
// Set calls keep their values for the get calls; the frames come from image files, whatever the settings are.
namespace DVPCameraType
{
    public enum dvpStatus
    {
        DVP_STATUS_OK,
        DVP_STATUS_INVALID_HANDLE,
        DVP_STATUS_USB_IN_USE,
        DVP_STATUS_TIME_OUT,
        DVP_STATUS_NO_DEVICE_FOUND,
    }

    public enum dvpOpenMode { OPEN_NORMAL }

    public enum dvpStreamState { STREAM_STOP, STREAM_START }

    public enum dvpAeOperation { DVP_AE_OPERATION_OFF, DVP_AE_OPERATION_AUTO, DVP_AE_OPERATION_ONCE }

    public enum dvpAeMode { DVP_AE_MODE_CENTER, DVP_AE_MODE_NORMAL, DVP_AE_MODE_HARDWARE }

    public enum dvpUserSet { ROI_USER_1 }

    public enum dvpAntiFlick { ANTIFLICK_DISABLE }

    public enum dvpStreamFormat { S_MONO8 }

    public enum dvpImageFormat { FORMAT_MONO }

    public struct dvpCameraInfo
    {
        public string UserID;
    }

    public struct dvpFrame
    {
        public dvpImageFormat format;
        public int iWidth;
        public int iHeight;
    }

    public struct dvpRegion
    {
        public int X;
        public int Y;
        public int W;
        public int H;
    }

    public struct dvpSelection
    {
        public string _string;
    }

    public struct dvpQuickRoi
    {
        public dvpRegion roi;
        public dvpSelection selection;
    }

    public struct dvpSelectionDescr
    {
        public uint uCount;
    }

    public struct dvpAeConfig
    {
        public double fExposureMax;
    }

    public static class DVPCamera
    {
        private static readonly dvpStatus OK = dvpStatus.DVP_STATUS_OK;

        // Runs a call on an open camera; an unknown or closed handle is invalid.
        private static dvpStatus With(uint handle, Action<StandInCamera> call)
        {
            StandInCamera camera = StandInCamera.Opened(handle);
            if (camera == null) return dvpStatus.DVP_STATUS_INVALID_HANDLE;
            lock (camera) call(camera);
            return OK;
        }

        // Reads a value off an open camera; an unknown or closed handle is invalid and leaves the value as it was.
        private static dvpStatus Get<T>(uint handle, ref T value, Func<StandInCamera, T> read)
        {
            StandInCamera camera = StandInCamera.Opened(handle);
            if (camera == null) return dvpStatus.DVP_STATUS_INVALID_HANDLE;
            lock (camera) value = read(camera);
            return OK;
        }

        public static dvpStatus dvpRefresh(ref uint count)
        {
            count = (uint)StandInCamera.All.Count;
            return OK;
        }

        public static dvpStatus dvpEnum(uint index, ref dvpCameraInfo info)
        {
            if (index >= StandInCamera.All.Count) return dvpStatus.DVP_STATUS_NO_DEVICE_FOUND;
            info.UserID = StandInCamera.All[(int)index].UserId;
            return OK;
        }

        public static dvpStatus dvpOpenByUserId(string userId, dvpOpenMode mode, ref uint handle)
        {
            StandInCamera camera = StandInCamera.All.FirstOrDefault(c => c.UserId == userId);
            if (camera == null) return dvpStatus.DVP_STATUS_NO_DEVICE_FOUND;
            lock (camera)
            {
                if (!camera.IsOpen) camera.ListImages();
                camera.IsOpen = true;
            }
            handle = StandInCamera.HandleOf(camera);
            return OK;
        }

        public static dvpStatus dvpClose(uint handle) => With(handle, c => { c.IsStarted = false; c.IsOpen = false; });

        public static dvpStatus dvpIsValid(uint handle, ref bool isValid)
        {
            isValid = StandInCamera.Opened(handle) != null;
            return OK;
        }

        public static dvpStatus dvpStart(uint handle) => With(handle, c => { c.ListImages(); c.IsStarted = true; });

        public static dvpStatus dvpStop(uint handle) => With(handle, c => c.IsStarted = false);

        public static dvpStatus dvpGetStreamState(uint handle, ref dvpStreamState state)
        {
            state = dvpStreamState.STREAM_STOP;
            return Get(handle, ref state, c => c.IsStarted ? dvpStreamState.STREAM_START : dvpStreamState.STREAM_STOP);
        }

        public static dvpStatus dvpGetFrame(uint handle, ref dvpFrame frame, ref nint pBuffer, uint timeout)
        {
            StandInCamera camera = StandInCamera.Opened(handle);
            if (camera == null) return dvpStatus.DVP_STATUS_INVALID_HANDLE;
            return camera.NextFrame(ref frame, ref pBuffer, timeout) ? OK : dvpStatus.DVP_STATUS_TIME_OUT;
        }

        public static dvpStatus dvpTriggerFire(uint handle) => With(handle, c => c.TriggerFired = true);

        public static dvpStatus dvpSetTriggerState(uint handle, bool state) => With(handle, c => c.TriggerState = state);

        public static dvpStatus dvpGetTriggerState(uint handle, ref bool state)
        {
            state = false;
            return Get(handle, ref state, c => c.TriggerState);
        }

        // The stand-in has no soft trigger loop.
        public static dvpStatus dvpGetSoftTriggerLoopState(uint handle, ref bool state)
        {
            state = false;
            return With(handle, c => { });
        }

        // The stand-in has no property dialog: it returns at once, as if closed without a change.
        public static dvpStatus dvpShowPropertyModalDialog(uint handle, IntPtr hParent) => With(handle, c => { });

        public static dvpStatus dvpSetResolutionModeSel(uint handle, uint sel) => With(handle, c => c.ResolutionModeSel = sel);

        public static dvpStatus dvpSetQuickRoiSel(uint handle, uint sel) => With(handle, c => c.QuickRoiSel = sel);

        // One quick ROI: the whole image.
        public static dvpStatus dvpGetQuickRoiSelDescr(uint handle, ref dvpSelectionDescr descr)
        {
            dvpStatus status = With(handle, c => { });
            if (status == OK) descr.uCount = 1;
            return status;
        }

        public static dvpStatus dvpGetQuickRoiSelDetail(uint handle, uint sel, ref dvpQuickRoi quickRoi)
        {
            dvpRegion full = new dvpRegion();
            dvpStatus status = With(handle, c => full = c.FullSize());
            if (status != OK) return status;
            if (sel != 0) return dvpStatus.DVP_STATUS_NO_DEVICE_FOUND;
            quickRoi.roi = full;
            quickRoi.selection._string = "Full";
            return OK;
        }

        public static dvpStatus dvpSetRoi(uint handle, dvpRegion roi) => With(handle, c => c.Roi = roi);

        public static dvpStatus dvpSetAeRoi(uint handle, dvpRegion roi) => With(handle, c => c.AeRoi = roi);

        public static dvpStatus dvpSetAeOperation(uint handle, dvpAeOperation operation) => With(handle, c => c.AeOperation = operation);

        public static dvpStatus dvpGetAeOperation(uint handle, ref dvpAeOperation operation) => Get(handle, ref operation, c => c.AeOperation);

        public static dvpStatus dvpSetAeMode(uint handle, dvpAeMode mode) => With(handle, c => c.AeMode = mode);

        public static dvpStatus dvpSetAeConfig(uint handle, dvpAeConfig config) => With(handle, c => c.AeConfig = config);

        public static dvpStatus dvpGetAeConfig(uint handle, ref dvpAeConfig config) => Get(handle, ref config, c => c.AeConfig);

        public static dvpStatus dvpSetAeTarget(uint handle, int target) => With(handle, c => c.AeTarget = target);

        public static dvpStatus dvpSetExposure(uint handle, double exposure) => With(handle, c => c.Exposure = exposure);

        public static dvpStatus dvpGetExposure(uint handle, ref double exposure) => Get(handle, ref exposure, c => c.Exposure);

        public static dvpStatus dvpSetAnalogGain(uint handle, float gain) => With(handle, c => c.AnalogGain = gain);

        public static dvpStatus dvpSetGammaState(uint handle, bool state) => With(handle, c => c.GammaState = state);

        public static dvpStatus dvpSetGamma(uint handle, int gamma) => With(handle, c => c.Gamma = gamma);

        public static dvpStatus dvpGetGamma(uint handle, ref int gamma) => Get(handle, ref gamma, c => c.Gamma);

        public static dvpStatus dvpSetContrastState(uint handle, bool state) => With(handle, c => c.ContrastState = state);

        public static dvpStatus dvpSetContrast(uint handle, int contrast) => With(handle, c => c.Contrast = contrast);

        public static dvpStatus dvpGetContrast(uint handle, ref int contrast) => Get(handle, ref contrast, c => c.Contrast);

        public static dvpStatus dvpSetNoiseReduct2dState(uint handle, bool state) => With(handle, c => c.NoiseReduct2dState = state);

        public static dvpStatus dvpSetNoiseReduct2d(uint handle, int value) => With(handle, c => c.NoiseReduct2d = value);

        public static dvpStatus dvpSetFlipHorizontalState(uint handle, bool state) => With(handle, c => c.FlipHorizontal = state);

        public static dvpStatus dvpGetFlipHorizontalState(uint handle, ref bool state) => Get(handle, ref state, c => c.FlipHorizontal);

        public static dvpStatus dvpSetFlipVerticalState(uint handle, bool state) => With(handle, c => c.FlipVertical = state);

        public static dvpStatus dvpGetFlipVerticalState(uint handle, ref bool state) => Get(handle, ref state, c => c.FlipVertical);

        public static dvpStatus dvpSetUserSet(uint handle, dvpUserSet userSet) => With(handle, c => c.UserSet = userSet);

        public static dvpStatus dvpSetAntiFlick(uint handle, dvpAntiFlick antiFlick) => With(handle, c => c.AntiFlick = antiFlick);

        public static dvpStatus dvpSetTargetFormat(uint handle, dvpStreamFormat format) => With(handle, c => c.TargetFormat = format);
    }
}
