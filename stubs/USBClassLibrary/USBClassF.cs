// Stand-in for USBClassLibrary (a Windows SetupAPI USB enumeration DLL; not served by the package registry): lists the
// stand-in cameras of the DVP camera stand-in (setting FAIS_CAMERAS, see stubs/DVPCamera/StandInCamera.cs) as the Cypress
// USB devices the program looks for, one device path each. No camera set: no device.
using DVPCameraType;

namespace USBClassLibrary
{
    public class USBClassF
    {
        public const uint CypressVendorId = 0x04B4;

        public class DeviceProperties
        {
            public string DevicePath;
        }

        // Fills the list with the devices of this vendor and product id; true when there is one.
        public static bool GetUSBDevice(uint vid, uint pid, ref List<DeviceProperties> listOfDeviceProperties)
        {
            listOfDeviceProperties ??= new List<DeviceProperties>();
            listOfDeviceProperties.Clear();
            // Only the Cypress id lists devices here; the real library enumerates any vendor's.
            if (vid == CypressVendorId)
            {
                foreach (StandInCamera camera in StandInCamera.All)
                {
                    if (camera.ProductId == pid)
                        listOfDeviceProperties.Add(new DeviceProperties { DevicePath = $@"\\?\usb#vid_{vid:x4}&pid_{pid:x4}#{camera.UserId}" });
                }
            }
            return listOfDeviceProperties.Count > 0;
        }
    }
}
