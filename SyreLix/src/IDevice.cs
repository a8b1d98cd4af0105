using System;

namespace SyreLix
{
    /// <summary>
    /// A device type that DeviceManager can load from a USD*.dll file and probe on a connection.
    /// </summary>
    public interface IDevice
    {
        ScanSettings ScanSettings { get; }
        string Product { get; }
        string Connection { get; }
        string SerialNumber { get; }
        bool IsOpen { get; }

        void Close();

        event EventHandler OnClosed;
        event ErrorMessageEventHandler OnError;

        /// <summary>
        /// Looks for a device of this type on the connection; returns the open device, or null.
        /// </summary>
        IDevice USDInternalCreateInstance(string connection, ScanSettings settings);
    }

    /// <summary>
    /// A device that holds the devices found behind it on the same bus.
    /// </summary>
    public interface IParentDevice
    {
        bool ManagesChildren { get; }
        System.Collections.Generic.List<IDevice> Devices { get; }
    }
}
