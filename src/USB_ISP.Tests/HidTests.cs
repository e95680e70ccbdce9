using System;
using System.IO;
using HID;
using Xunit;

namespace USB_ISP.Tests
{
    // Both test classes set HID_ROOT, so they share one collection and never run at once.
    [Collection("HID_ROOT")]
    public class HidTests
    {
        static void AddDevice(string root, string name, string hidId)
        {
            Directory.CreateDirectory(Path.Combine(root, "sys/class/hidraw", name, "device"));
            File.WriteAllText(Path.Combine(root, "sys/class/hidraw", name, "device/uevent"), "DRIVER=hid-generic\nHID_ID=" + hidId + "\n");
            Directory.CreateDirectory(Path.Combine(root, "dev"));
            File.WriteAllBytes(Path.Combine(root, "dev", name), new byte[0]);
        }

        [Fact]
        public void OpenDevice_OpensOnlyTheDeviceWithTheBoardsIds()
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            AddDevice(root, "hidraw0", "0003:0000046D:0000C077");
            Environment.SetEnvironmentVariable("HID_ROOT", root);

            Assert.Equal((IntPtr)(-1), new Hid().OpenDevice(0x0416, 0x3F00));

            AddDevice(root, "hidraw1", "0003:00000416:00003F00");
            Assert.NotEqual((IntPtr)(-1), new Hid().OpenDevice(0x0416, 0x3F00));
        }
    }
}
