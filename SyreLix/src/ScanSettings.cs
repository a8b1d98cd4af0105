using System.Threading;

namespace SyreLix
{
    /// <summary>
    /// What a device scan covers: the address range, how many devices to keep, whether every baud
    /// rate is tried, and the token that cancels it.
    /// </summary>
    public class ScanSettings
    {
        public int AddressStart { get; set; } = 1;
        public int AddressEnd { get; set; } = 247;
        public bool ScanAddressRange { get; set; }
        public int LimitDeviceCount { get; set; }
        public bool ScanBaudRateOptions { get; set; }
        public CancellationToken CancellationToken { get; set; }
    }
}
