using OpenCvSharp;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace WelraRex.Controls
{
    /// <summary>
    /// Shows a height (unwrapped phase) map as a coloured 3D surface. Drag to orbit, wheel to zoom,
    /// ORBIT turns the surface round by itself.
    /// </summary>
    public partial class Surface3dView : UserControl
    {
        /// <summary>
        /// Grid resolution cap: a map is averaged down so its longer side has at most this many
        /// points. This bounds the mesh to about 160 × 160 vertices, whatever the map size.
        /// </summary>
        private const int MAX_GRID = 160;       // surface points along the longer side
        private const double Z_SCALE = 0.5;     // height of the surface relative to its width (2)

        private double _azimuth = -60.0;
        private double _elevation = 35.0;
        private double _distance = 4.5;

        private bool _dragging = false;
        private System.Windows.Point _drag_point;
        private DispatcherTimer timer_orbit;

        public Surface3dView()
        {
            InitializeComponent();

            timer_orbit = new DispatcherTimer();
            timer_orbit.Interval = TimeSpan.FromMilliseconds(50);
            timer_orbit.Tick += Timer_orbit_Tick;

            UpdateCamera();
        }

        /// <summary>
        /// Draws the map as a surface; heights are scaled between the map's minimum and maximum.
        /// </summary>
        public void TestPhaseMap(Mat map, bool _reset_view)
        {
            // The wait message is removed on every call, including when the map is empty.
            tb_wait.Visibility = Visibility.Collapsed;

            if (map == null || map.IsDisposed || map.Empty())
            {
                geo_surface.Geometry = null;
                tb_range.Text = string.Empty;
                return;
            }

            // Integer ceiling of the longer side divided by MAX_GRID. For a 1000 × 800 map: step =
            // (1000 + 159) / 160 = 7, so nx = 142 and ny = 114.
            int step = Math.Max(1, (Math.Max(map.Cols, map.Rows) + MAX_GRID - 1) / MAX_GRID);
            int nx = Math.Max(2, map.Cols / step);
            int ny = Math.Max(2, map.Rows / step);

            float[] values;
            using (Mat f32 = new Mat())
            using (Mat small = new Mat())
            {
                if (map.Channels() > 1)
                {
                    using (Mat gray = new Mat())
                    {
                        // A four-channel map is treated as BGRA. Any other multi-channel map is
                        // converted as BGR.
                        Cv2.CvtColor(map, gray, map.Channels() == 4 ? ColorConversionCodes.BGRA2GRAY : ColorConversionCodes.BGR2GRAY);
                        gray.ConvertTo(f32, MatType.CV_32FC1);
                    }
                }
                else
                {
                    map.ConvertTo(f32, MatType.CV_32FC1);
                }
                // Area interpolation averages each block of source pixels rather than picking
                // single pixels. The map must already be CV_32FC1 so that GetArray can fill a
                // float[].
                Cv2.Resize(f32, small, new OpenCvSharp.Size(nx, ny), 0, 0, InterpolationFlags.Area);
                small.GetArray(out values);
            }

            double vmin = double.MaxValue, vmax = double.MinValue;
            foreach (float v in values)
            {
                if (float.IsNaN(v) || float.IsInfinity(v)) continue;
                if (v < vmin) vmin = v;
                if (v > vmax) vmax = v;
            }
            // Reached only when every sample is NaN or infinite. There is nothing to scale
            // against, so the surface is cleared.
            if (vmin > vmax)
            {
                geo_surface.Geometry = null;
                tb_range.Text = string.Empty;
                return;
            }
            // A flat map has zero range. Using 1.0 avoids dividing by zero and puts every vertex
            // at n = 0, which is z = -0.25.
            double range = vmax - vmin > 0 ? vmax - vmin : 1.0;

            // x across [-1, 1], y keeps the map's aspect, z centred on 0.
            double sx = 2.0 / (nx - 1);
            // Row spacing is scaled by the source pixels per grid step in each direction, so the
            // surface keeps the map's aspect ratio even though x alone is fixed to [-1, 1].
            double sy = sx * ((double)map.Rows / ny) / ((double)map.Cols / nx);
            double y0 = (ny - 1) * sy / 2.0;

            MeshGeometry3D mesh = new MeshGeometry3D();
            Point3DCollection positions = new Point3DCollection(nx * ny);
            PointCollection texture = new PointCollection(nx * ny);
            Int32Collection indices = new Int32Collection((nx - 1) * (ny - 1) * 6);

            for (int y = 0; y < ny; y++)
            {
                for (int x = 0; x < nx; x++)
                {
                    float v = values[y * nx + x];
                    // Non-finite samples are drawn at the lowest height and the lowest colour,
                    // rather than being left out of the mesh.
                    double n = (float.IsNaN(v) || float.IsInfinity(v)) ? 0.0 : (v - vmin) / range;
                    positions.Add(new Point3D(-1.0 + x * sx, y0 - y * sy, (n - 0.5) * Z_SCALE));
                    // The brush runs horizontally, so only the u coordinate (the normalised
                    // height) picks the colour. The v value does not affect the shading.
                    texture.Add(new System.Windows.Point(n, (double)y / (ny - 1)));
                }
            }

            for (int y = 0; y < ny - 1; y++)
            {
                for (int x = 0; x < nx - 1; x++)
                {
                    int i0 = y * nx + x;
                    int i1 = i0 + 1;
                    int i2 = i0 + nx;
                    int i3 = i2 + 1;
                    indices.Add(i0); indices.Add(i2); indices.Add(i1);
                    indices.Add(i1); indices.Add(i2); indices.Add(i3);
                }
            }

            mesh.Positions = positions;
            mesh.TextureCoordinates = texture;
            mesh.TriangleIndices = indices;
            mesh.Freeze();

            LinearGradientBrush brush = new LinearGradientBrush
            {
                StartPoint = new System.Windows.Point(0, 0),
                EndPoint = new System.Windows.Point(1, 0)
            };
            brush.GradientStops.Add(new GradientStop(Colors.DarkBlue, 0.0));
            brush.GradientStops.Add(new GradientStop(Colors.Blue, 0.15));
            brush.GradientStops.Add(new GradientStop(Colors.Cyan, 0.35));
            brush.GradientStops.Add(new GradientStop(Colors.Lime, 0.5));
            brush.GradientStops.Add(new GradientStop(Colors.Yellow, 0.65));
            brush.GradientStops.Add(new GradientStop(Colors.Red, 0.85));
            brush.GradientStops.Add(new GradientStop(Colors.DarkRed, 1.0));
            brush.Freeze();

            DiffuseMaterial material = new DiffuseMaterial(brush);
            geo_surface.Geometry = mesh;
            geo_surface.Material = material;
            // The back faces use the same material so the surface still shows when the camera
            // orbits below it or the triangle winding faces away.
            geo_surface.BackMaterial = material;

            tb_range.Text = string.Format("min {0:F3}  max {1:F3}  P-V {2:F3}", vmin, vmax, vmax - vmin);

            // These values must match the field initialisers so that a reset restores the starting
            // view.
            if (_reset_view)
            {
                _azimuth = -60.0;
                _elevation = 35.0;
                _distance = 4.5;
                UpdateCamera();
            }
        }

        /// <summary>
        /// The view as it stands (without the ORBIT button), as a 24-bit image.
        /// </summary>
        public BitmapSource GetBitmapSource()
        {
            UpdateLayout();
            int w = (int)Math.Round(ActualWidth);
            int h = (int)Math.Round(ActualHeight);
            // The control is not laid out yet, so there is nothing to capture.
            if (w < 1 || h < 1)
            {
                return null;
            }

            Visibility _vis = btn_orbit.Visibility;
            // Hidden, not Collapsed, keeps the button's layout space, so the rendered size stays w
            // × h. UpdateLayout then applies the change before Render.
            btn_orbit.Visibility = Visibility.Hidden;
            UpdateLayout();

            RenderTargetBitmap renderTarget = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Pbgra32);
            renderTarget.Render(this);

            btn_orbit.Visibility = _vis;

            // Converting to Bgr24 drops the alpha channel of the Pbgra32 render.
            FormatConvertedBitmap bitmap = new FormatConvertedBitmap(renderTarget, PixelFormats.Bgr24, null, 0);
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>
        /// Shows a message over the surface (e.g. WAITING while a measurement runs); the next map clears it.
        /// </summary>
        public void WaitMessage(string msg)
        {
            tb_wait.Text = msg;
            tb_wait.Visibility = string.IsNullOrEmpty(msg) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void UpdateCamera()
        {
            double az = _azimuth * Math.PI / 180.0;
            double el = _elevation * Math.PI / 180.0;
            // Spherical coordinates around the origin, with z growing with elevation. The look
            // direction always points back at the centre of the surface.
            Point3D pos = new Point3D(_distance * Math.Cos(el) * Math.Cos(az), _distance * Math.Cos(el) * Math.Sin(az), _distance * Math.Sin(el));
            cam_view.Position = pos;
            cam_view.LookDirection = new Vector3D(-pos.X, -pos.Y, -pos.Z);
        }

        private void btn_orbit_Click(object sender, RoutedEventArgs e)
        {
            if (timer_orbit.IsEnabled)
                timer_orbit.Stop();
            else
                timer_orbit.Start();
        }

        private void Timer_orbit_Tick(object sender, EventArgs e)
        {
            // This is 2° every 50 ms: 40° per second, one turn in 9 s. The modulo keeps the
            // azimuth bounded while orbiting.
            _azimuth = (_azimuth + 2.0) % 360.0;
            UpdateCamera();
        }

        private void grd_view_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragging = true;
            _drag_point = e.GetPosition(grd_view);
            // Capturing the mouse keeps the drag going when the pointer leaves the view, until the
            // button is released.
            grd_view.CaptureMouse();
        }

        private void grd_view_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _dragging = false;
            grd_view.ReleaseMouseCapture();
        }

        private void grd_view_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_dragging) return;

            System.Windows.Point p = e.GetPosition(grd_view);
            _azimuth -= (p.X - _drag_point.X) * 0.5;
            // Elevation is held strictly inside ±90°, so the camera never sits directly above or
            // below the centre.
            _elevation = Math.Max(-89.0, Math.Min(89.0, _elevation + (p.Y - _drag_point.Y) * 0.5));
            _drag_point = p;
            UpdateCamera();
        }

        private void grd_view_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel notch zooms by 10%, and the distance stays within 1.5 to 20.
            _distance = Math.Max(1.5, Math.Min(20.0, _distance * (e.Delta > 0 ? 0.9 : 1.1)));
            UpdateCamera();
        }
    }
}
