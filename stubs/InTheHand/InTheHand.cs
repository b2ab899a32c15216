// Stand-in for 32feet.NET (InTheHand): the Bluetooth device picker and device info that Form1 uses.
// This machine has no Bluetooth radio, so the picker finds no device and answers Cancel, as on a
// PC without a radio. Called members only.
using System.Windows.Forms;
using InTheHand.Net;
using InTheHand.Net.Sockets;

namespace InTheHand.Net
{
    public class BluetoothAddress
    {
        readonly ulong address;
        public BluetoothAddress(ulong address) { this.address = address; }
        public override string ToString() { return address.ToString("X12"); }
    }
}

namespace InTheHand.Net.Sockets
{
    public class BluetoothDeviceInfo
    {
        public BluetoothDeviceInfo(BluetoothAddress address, string name) { DeviceAddress = address; DeviceName = name; }
        public BluetoothAddress DeviceAddress { get; private set; }
        public string DeviceName { get; private set; }
    }
}

namespace InTheHand.Windows.Forms
{
    public class SelectBluetoothDeviceDialog : CommonDialog
    {
        public bool AddNewDeviceWizard { get; set; }
        public bool ShowRemembered { get; set; }
        public bool ShowUnknown { get; set; }
        public bool ShowAuthenticated { get; set; }
        public BluetoothDeviceInfo SelectedDevice { get; private set; }

        public override void Reset() { SelectedDevice = null; }

        // No radio: no device can be listed or picked.
        protected override bool RunDialog(System.IntPtr hwndOwner)
        {
            SelectedDevice = null;
            return false;
        }
    }
}
