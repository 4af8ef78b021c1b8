/*
 * A plain holder whose constructor copies its four arguments into public fields of the same names;
 * the fields stay writable after construction.
 */
namespace SolvoDor.Collections
{
    /// <summary>
    /// 찾을 USB 장치 (MainWindow.usbFilter): 종류와 VID/PID
    /// </summary>
    public class UsbDeviceItem
    {
        public Senum.DNAME dname;
        public Senum.DTYPE dtype;
        public int vid;
        public int pid;

        public UsbDeviceItem(Senum.DNAME dname, Senum.DTYPE dtype, int vid, int pid)
        {
            this.dname = dname;
            this.dtype = dtype;
            this.vid = vid;
            this.pid = pid;
        }
    }
}
