// Stand-in cameras for the DVP camera SDK and USBClassLibrary stand-ins (no camera hardware here): the cameras named in the
// environment variable FAIS_CAMERAS, each serving the image files of its own folder as mono 8-bit frames.
//
//   FAIS_CAMERAS=IFAIS01=C:\faces\cam1;IFAIS02=C:\faces\cam2
//
// Entries are "user id=folder", separated by ';'. The images (png, bmp, jpg, jpeg, tif, tiff) are served in name order, one
// per frame, round and round; one image gives a still picture. No variable or no entry: there is no camera.
using System.IO;
using System.Runtime.InteropServices;

namespace DVPCameraType
{
    internal sealed class StandInCamera
    {
        internal const string Setting = "FAIS_CAMERAS";
        internal const int FramePeriodMs = 50;
        private static readonly string[] ImageExtensions = { ".png", ".bmp", ".jpg", ".jpeg", ".tif", ".tiff" };
        private static List<StandInCamera> cameras;

        internal readonly string UserId;
        internal readonly string Folder;
        internal bool IsOpen;
        internal bool IsStarted;
        internal bool TriggerFired;

        // Values the program sets and reads back.
        internal uint QuickRoiSel, ResolutionModeSel;
        internal dvpRegion Roi, AeRoi;
        internal dvpAeOperation AeOperation = dvpAeOperation.DVP_AE_OPERATION_OFF;
        internal dvpAeMode AeMode;
        internal dvpAeConfig AeConfig;
        internal int AeTarget, Gamma, Contrast, NoiseReduct2d;
        internal double Exposure;
        internal float AnalogGain;
        internal bool GammaState, ContrastState, NoiseReduct2dState, FlipHorizontal, FlipVertical, TriggerState;
        internal dvpUserSet UserSet;
        internal dvpAntiFlick AntiFlick;
        internal dvpStreamFormat TargetFormat;

        private string[] files = Array.Empty<string>();
        private int next;
        private readonly Dictionary<string, OpenCvSharp.Mat> decoded = new Dictionary<string, OpenCvSharp.Mat>();
        private IntPtr buffer = IntPtr.Zero;
        private int bufferSize;
        private DateTime lastFrame = DateTime.MinValue;

        private StandInCamera(string userId, string folder)
        {
            UserId = userId;
            Folder = folder;
        }

        // The cameras of the setting, read once per run.
        internal static List<StandInCamera> All
        {
            get
            {
                if (cameras == null)
                {
                    List<StandInCamera> list = new List<StandInCamera>();
                    foreach (string entry in (Environment.GetEnvironmentVariable(Setting) ?? string.Empty).Split(';'))
                    {
                        int eq = entry.IndexOf('=');
                        string id = (eq < 0 ? entry : entry.Substring(0, eq)).Trim();
                        if (id.Length > 0) list.Add(new StandInCamera(id, eq < 0 ? string.Empty : entry.Substring(eq + 1).Trim()));
                    }
                    cameras = list;
                }
                return cameras;
            }
        }

        // Handles are 1-based positions in the list; 0 is no camera.
        internal static uint HandleOf(StandInCamera camera) => (uint)All.IndexOf(camera) + 1;

        internal static StandInCamera Opened(uint handle)
        {
            List<StandInCamera> all = All;
            if (handle == 0 || handle > all.Count) return null;
            StandInCamera camera = all[(int)handle - 1];
            return camera.IsOpen ? camera : null;
        }

        // Looks up the folder's images again, so that images added while the program runs are served from the next start.
        internal void ListImages()
        {
            lock (this)
            {
                files = Directory.Exists(Folder)
                    ? Directory.GetFiles(Folder).Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f, StringComparer.Ordinal).ToArray()
                    : Array.Empty<string>();
                next = 0;
            }
        }

        // The size of the first image, as the camera's one quick ROI (0 x 0 without images).
        internal dvpRegion FullSize()
        {
            lock (this)
            {
                if (files.Length == 0) ListImages();
                OpenCvSharp.Mat image = files.Length > 0 ? Image(files[0]) : null;
                return image == null ? new dvpRegion() : new dvpRegion { W = image.Cols & ~3, H = image.Rows };
            }
        }

        // The camera's USB product id (vendor Cypress 0x04B4), by the size of its images as the program's resolution lists
        // pair them: 4096 wide D003, 2592 wide D000, smaller E13A.
        internal uint ProductId
        {
            get
            {
                int width = FullSize().W;
                return width >= 4096 ? 0xD003u : width >= 2592 ? 0xD000u : 0xE13Au;
            }
        }

        // Waits for the next frame time and copies the next image into the frame buffer; false (after a frame time) when there
        // is none to serve: the stream is stopped, the folder holds no image, or a trigger is awaited.
        internal bool NextFrame(ref dvpFrame frame, ref IntPtr pBuffer, uint timeout)
        {
            int wait = FramePeriodMs - (int)(DateTime.Now - lastFrame).TotalMilliseconds;
            if (wait > 0) Thread.Sleep(Math.Min(wait, (int)timeout));

            bool served;
            lock (this)
            {
                served = Serve(ref frame, ref pBuffer);
            }
            if (!served) Thread.Sleep(Math.Min(FramePeriodMs, (int)timeout));
            return served;
        }

        private bool Serve(ref dvpFrame frame, ref IntPtr pBuffer)
        {
            if (!IsStarted || files.Length == 0 || (TriggerState && !TriggerFired)) return false;

            OpenCvSharp.Mat image = Image(files[next]);
            next = (next + 1) % files.Length;
            if (image == null) return false;

            // 8-bit rows packed width by width: the width is cut to a multiple of 4, as the program wraps the buffer in a
            // GDI+ bitmap whose stride is the width.
            int width = image.Cols & ~3, height = image.Rows;
            if (bufferSize < width * height)
            {
                if (buffer != IntPtr.Zero) Marshal.FreeHGlobal(buffer);
                bufferSize = width * height;
                buffer = Marshal.AllocHGlobal(bufferSize);
            }
            using (OpenCvSharp.Mat packed = OpenCvSharp.Mat.FromPixelData(height, width, OpenCvSharp.MatType.CV_8UC1, buffer))
            using (OpenCvSharp.Mat cut = new OpenCvSharp.Mat(image, new OpenCvSharp.Rect(0, 0, width, height)))
                cut.CopyTo(packed);

            frame.format = dvpImageFormat.FORMAT_MONO;
            frame.iWidth = width;
            frame.iHeight = height;
            pBuffer = buffer;
            TriggerFired = false;
            lastFrame = DateTime.Now;
            return true;
        }

        // Decoded as 8-bit gray; kept for the next rounds while the folder holds few images.
        private OpenCvSharp.Mat Image(string file)
        {
            if (decoded.TryGetValue(file, out OpenCvSharp.Mat image)) return image;
            image = OpenCvSharp.Cv2.ImRead(file, OpenCvSharp.ImreadModes.Grayscale);
            if (image.Empty())
            {
                image.Dispose();
                return null;
            }
            if (decoded.Count >= 16)
            {
                foreach (OpenCvSharp.Mat old in decoded.Values) old.Dispose();
                decoded.Clear();
            }
            decoded[file] = image;
            return image;
        }
    }
}
