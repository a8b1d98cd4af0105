/*
 * Finds devices on serial ports by probing each port with device types loaded by reflection from
 * USD*.dll files beside the executable. The found devices are kept in a list guarded by a lock,
 * and events are raised as devices connect or go away. Initialize registers a WMI watcher for USB
 * controller device events and then runs a full scan through ScanForDevices and PerformScan, which
 * calls ScanForDeviceOnConnection once per port. Hardware events are queued on the WMI thread and
 * drained by one task at a time, which compares serial port lists and calls PostSerialDeviceAdded
 * or PostSerialDeviceRemoved. One cancellation token source is shared by full scans and
 * single-port probes, and each new scan or probe cancels and replaces the one before.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using SyreLix.Properties;
using System.Globalization;

namespace SyreLix
{
    public class DeviceManager
    {
        /// <summary>
        /// When this string is present in the filter array, every loaded device type is probed.
        /// </summary>
        private const string ALL = "All";

        public delegate void DeviceConnectionEventHandler(DeviceConnectionEventArgs args);

        /// <summary>
        /// Raised once for each device added or removed, with the count of listed devices that
        /// share its connection.
        /// </summary>
        public event DeviceConnectionEventHandler OnConnectionChanged;
        /// <summary>
        /// Carries every status and error message, including those forwarded from a device type's
        /// OnError during a probe.
        /// </summary>
        public event ErrorMessageEventHandler OnStatusUpdate;
        /// <summary>
        /// Raised for each serial port name that appears or disappears, before any probe of that
        /// port.
        /// </summary>
        public event PortChangedEventHandler OnPortChanged;
        /// <summary>
        /// OnScanStarted is raised before the device list is emptied, and OnScanComplete is raised
        /// when PerformScan ends, on the scan task when the scan is async.
        /// </summary>
        public event EventHandler OnScanStarted;
        public event EventHandler OnScanComplete;

        /// <summary>
        /// Sorted port names as last read. GetPortNames sets this, and each serial hardware event
        /// compares the new names against it and then replaces it.
        /// </summary>
        private IOrderedEnumerable<string> mPorts;
        /// <summary>
        /// Watches WMI for USB controller device events. Initialize replaces it each time it runs,
        /// and Shutdown stops it.
        /// </summary>
        private ManagementEventWatcher mEventWatcher;
        /// <summary>
        /// Guards mDevices for adds, removes and clears, and for the copy made in
        /// GetDeviceListOfType.
        /// </summary>
        private readonly object mDeviceListLock = new object();
        private readonly object mHardwareEventQueueLock = new object();
        /// <summary>
        /// Holds one instance of each device type found by LoadSupportedDeviceTypes.
        /// USDInternalCreateInstance is called on these instances to probe a port.
        /// </summary>
        private readonly List<IDevice> mDeviceTypes;
        /// <summary>
        /// Stored so that probes started later by hardware events use the same filters as the last
        /// scan.
        /// </summary>
        private string[] mDeviceTypeFilters;
        /// <summary>
        /// Connected devices, including the children of parent devices that manage them.
        /// </summary>
        private readonly List<IDevice> mDevices;
        /// <summary>
        /// Supplies the token for the current scan or probe. It is cancelled and replaced whenever
        /// a new scan or probe starts.
        /// </summary>
        private CancellationTokenSource mCancellationTokenSource;
        private bool mIsScanning;
        /// <summary>
        /// When set, a probe uses the ScanSettings of the entry whose ToString matches the device
        /// type's ToString.
        /// </summary>
        private List<IDevice> mDeviceList;
        /// <summary>
        /// This queue is written by the WMI callback thread and drained by the processing task, both
        /// under mHardwareEventQueueLock.
        /// </summary>
        private readonly Queue<EventArrivedEventArgs> mHardwareEventQueue = new Queue<EventArrivedEventArgs>();
        /// <summary>
        /// Non-null while a ProcessHardwareEvents task is pending or running. It is set and cleared
        /// only under the queue lock.
        /// </summary>
        private Task mHardwareEventTask;

        /// <summary>
        /// Both lists start empty. Device types are loaded on first use, by Initialize, a probe or
        /// GetDeviceTypes.
        /// </summary>
        public DeviceManager()
        {
            mDevices = new List<IDevice>();
            mDeviceTypes = new List<IDevice>();
        }
        /// <summary>
        /// The null third argument selects the overload that takes a device list. Each type then
        /// uses its own ScanSettings, and the baud rate options are left as they are.
        /// </summary>
        public void Initialize(bool isAsync = false)
        {
            Initialize(null, null, null, isAsync);
        }

        /// <summary>
        /// Types are loaded first so the baud option can be set on each one:
        /// scanDefaultBaudRateOnly true sets ScanBaudRateOptions false. The loaded types are then
        /// passed as the device list, so each probe finds its own type's settings.
        /// </summary>
        public void Initialize(string[] portsToScan, string[] deviceTypeFilters, bool scanDefaultBaudRateOnly, bool isAsync = false)
        {
            if (mDeviceTypes == null || mDeviceTypes.Count == 0)
                LoadSupportedDeviceTypes();
            mDeviceTypes.ForEach(x => x.ScanSettings.ScanBaudRateOptions = !scanDefaultBaudRateOnly);
            Initialize(portsToScan, deviceTypeFilters, mDeviceTypes, isAsync);
        }
        /// <summary>
        /// Initializes the DeviceManager with the supplied list of Devices and deviceTypeFilterStrings.
        /// The DeviceManager is populated with an array of available IDevices. If we currently have devices in our device list those are
        /// cleaared
        /// An event handler is attached for plug and play events.
        /// </summary>
        /// <param name="portsToScan">Supply a list of port names you only want scanned</param>
        /// <param name="deviceTypeFilters">Product names or class names of the device types to scan for; null scans all types</param>
        /// <param name="deviceList">The list of devices that need to be scanned for</param>
        /// <param name="isAsync">Whether or not to scan the devices asynchronously from the main thread or not. Defaults to false (on the main thread).</param>
        public void Initialize(string[] portsToScan, string[] deviceTypeFilters, List<IDevice> deviceList, bool isAsync = false)
        {
            // Stored so that probes started later by hardware events use the same filters and
            // settings list.
            DeviceTypeFilters = deviceTypeFilters;
            DeviceList = deviceList;
            try
            {
                // A watcher from an earlier Initialize stops delivering before it is replaced.
                mEventWatcher?.Stop();
                mEventWatcher?.Dispose();
                var scope = new ManagementScope("root\\CIMV2") { Options = { EnablePrivileges = true } };
                // The calling thread's culture is invariant only while the query is built.
                CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                // Polls every half second for creation, deletion or modification of
                // Win32_USBControllerDevice instances. The interval is formatted invariantly so
                // that the query reads 0.5 and not 0,5.
                var query =
                        new WqlEventQuery(
                            "select * from __InstanceOperationEvent within " +
                            Convert.ToString(.5, CultureInfo.InvariantCulture) +
                            " where TargetInstance ISA 'Win32_USBControllerdevice'");
                Thread.CurrentThread.CurrentCulture = culture;
                mEventWatcher = new ManagementEventWatcher(scope, query);
                // The handler only queues each event on the WMI thread; the work is done by the
                // processing task.
                mEventWatcher.EventArrived += mEventWatcher_EventArrived;
                mEventWatcher.Start();
            }
            catch (Exception e)
            {
                // A failure is shown in a message box, and Initialize still goes on to load types
                // and scan.
                MessageBox.Show(@"Caught exception in Initialize() Registering for plug and play events: " +
                "Exception Message = " + e.Message + Resources.DeviceManager_Initialize_ + e.InnerException,
                Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // This load is needed when this overload is called directly, because only the other
            // Initialize overload loads types beforehand.
            try
            {
                // Load the supported device types
                if (mDeviceTypes == null || mDeviceTypes.Count == 0)
                    LoadSupportedDeviceTypes();
            }
            catch (Exception e)
            {
                MessageBox.Show(@"Caught exception in Initialize() Loading supported device types: " +
                "Exception Message = " + e.Message + Resources.DeviceManager_Initialize_ + e.InnerException,
                Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            try
            {
                // The same filters and list are passed again, and ScanForDevices stores them once
                // more.
                ScanForDevices(portsToScan, deviceTypeFilters, DeviceList, isAsync);
            }
            catch (Exception e)
            {
                MessageBox.Show(@"Caught exception in Initialize() Scanning for devices: " +
                    "Exception Message = " + e.Message + Resources.DeviceManager_Initialize_ + e.InnerException,
                    Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Cancels whatever holds the current token. PerformScan stops after the port in progress,
        /// and ScanForDeviceOnConnection stops after the type in progress. An exception from Cancel
        /// is swallowed.
        /// </summary>
        public void CancelScan()
        {
            try
            {
                mCancellationTokenSource?.Cancel();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Null means every type is probed. See ScanForDeviceOnConnection for how filters are
        /// matched.
        /// </summary>
        public string[] DeviceTypeFilters
        {
            get { return mDeviceTypeFilters; }
            set
            {
                if (mDeviceTypeFilters != value)
                {
                    mDeviceTypeFilters = value;
                }
            }
        }

        /// <summary>
        /// Null makes each probe use the device type's own ScanSettings.
        /// </summary>
        public List<IDevice> DeviceList
        {
            get { return mDeviceList; }
            set
            {
                if (mDeviceList != value)
                {
                    mDeviceList = value;
                }
            }
        }

        /// <summary>
        /// This runs on a WMI thread. At most one processing task is started while
        /// mHardwareEventTask is non-null, and later events wait for the queue's lock and join it.
        /// </summary>
        private void mEventWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            lock (mHardwareEventQueueLock)
            {
                mHardwareEventQueue.Enqueue(e);
                if (mHardwareEventTask == null)
                    mHardwareEventTask = Task.Factory.StartNew(ProcessHardwareEvents);
            }
        }

        /// <summary>
        /// The loop drains the whole queue, including events that arrive while it runs. The task
        /// field is cleared under the queue's lock, so an event that arrives later starts a new task.
        /// </summary>
        private void ProcessHardwareEvents()
        {
            if (IsProcessingHardwareEvent == false)
            {
                IsProcessingHardwareEvent = true;
                // The queue lock is held for the whole drain, including any probe run by
                // PostSerialDeviceAdded. A WMI callback therefore blocks in EventArrived until the
                // drain ends.
                lock (mHardwareEventQueueLock)
                {
                    while (mHardwareEventQueue.Count > 0)
                    {
                        EventArrivedEventArgs eventArgs = mHardwareEventQueue.Dequeue();
                        // TargetInstance is the Win32_USBControllerDevice instance. Its Dependent
                        // property is the device's reference path, and the code below searches
                        // that path for hardware ID strings.
                        var eventDetail = (ManagementBaseObject)eventArgs.NewEvent.Properties["TargetInstance"].Value;
                        if (eventDetail != null)
                        {
                            // Creation events read as "connected". Deletion and modification
                            // events read as "disconnected".
                            string eventType = GetConnectionEvent(eventArgs.NewEvent.ClassPath.ToString());
                            string hwPort = eventDetail.Properties["Dependent"].Value.ToString();
                            PostStatusUpdate("Received hardware event " + hwPort + ", " + eventType, Priority.System);

                            // Only the two hardware ID strings checked here lead to any action.
                            // Any other device is reported only in the status message above.
                            if (hwPort.Contains(@"USBComm\\VID_09C9&PID_0044"))
                            {
                                PostStatusUpdate("USB4 device not supported at this time in US Digital Device Explorer: " + eventType + ".", Priority.System);
                            }
                            else if (hwPort.Contains(@"FTDIBUS\\VID_0403+PID_6001"))
                            {
                                // Port lists are read again from the system rather than from the
                                // event, so one event can report several ports added and removed.
                                IOrderedEnumerable<string> newports =
                                    SerialPort.GetPortNames().OrderBy(name => name);
                                // These queries are lazy. Both run in the foreach loops below,
                                // after mPorts has been reassigned, and each keeps the port lists
                                // it was built from.
                                IEnumerable<string> addedDevices = newports.Except(mPorts);
                                IEnumerable<string> removedDevices = mPorts.Except(newports);
                                mPorts = newports;
                                // Removals run first, so devices on vanished ports are closed
                                // before any new port is probed.
                                foreach (var removedDevice in removedDevices)
                                    PostSerialDeviceRemoved(removedDevice);
                                foreach (string addedDevice in addedDevices)
                                    PostSerialDeviceAdded(addedDevice);
                            }
                        }
                        // Both WMI objects are disposed whether or not the event led to any
                        // action.
                        eventArgs.NewEvent.Dispose();
                        eventDetail?.Dispose();
                    }
                    mHardwareEventTask = null;
                }
                IsProcessingHardwareEvent = false;
            }
        }

        /// <summary>
        /// Set only by ProcessHardwareEvents, around its drain.
        /// </summary>
        private bool IsProcessingHardwareEvent { get; set; } = false;

        /// <summary>
        /// The manager is the source, and the error code is always 0.
        /// </summary>
        public void PostStatusUpdate(string status, Priority priority)
        {
            OnStatusUpdate?.Invoke(new ErrorMessageEventArgs(this, status, 0, priority));
        }

        /// <summary>
        /// Raises OnPortChanged first. Then, unless a scan is running, it probes the new port with
        /// the stored filters and list and registers any device found, as PerformScan does. An
        /// empty connection name is ignored.
        /// </summary>
        private void PostSerialDeviceAdded(string connection)
        {
            if (OnPortChanged != null && connection.Length > 0)
                OnPortChanged(new PortChangedEventArgs(connection, true));
            if (OnConnectionChanged != null && connection.Length > 0)
            {
                // A new port is not probed during a full scan. The full scan only covers the ports
                // it listed when it started.
                if (IsScanning)
                    return;
                try
                {
                    // The old source is replaced so that this probe has its own token, which
                    // CancelScan can cancel.
                    mCancellationTokenSource?.Cancel();
                    mCancellationTokenSource?.Dispose();
                }
                catch (Exception)
                {
                    // ignored
                }
                mCancellationTokenSource = new CancellationTokenSource();
                IsScanning = true;
                // This probe runs synchronously on the hardware event task, inside the queue lock.
                var device = ScanForDeviceOnConnection(connection, DeviceTypeFilters, DeviceList,
                    mCancellationTokenSource.Token);
                IsScanning = false;
                if (device != null)
                    lock (mDeviceListLock)
                    {
                        mDevices.Add(device);
                        device.OnClosed += device_OnClosed;
                        // The port's latency timer is adjusted in the registry each time a device
                        // is found on it.
                        SetLatencyTimer(device.Connection);
                        OnConnectionChanged(
                            new DeviceConnectionEventArgs(device, device.Connection, true,
                                GetNumberDevicesOnBus(device.Connection)));
                        // Children are added here without the serial number check that PerformScan
                        // makes. Their events carry the parent's connection as DeviceInfo.
                        if (device.GetType().GetInterface("IParentDevice") != null && ((IParentDevice)device).ManagesChildren)
                        {
                            foreach (IDevice childDevice in ((IParentDevice)device).Devices)
                            {
                                mDevices.Add(childDevice);
                                childDevice.OnClosed += device_OnClosed;
                                OnConnectionChanged(new DeviceConnectionEventArgs(childDevice, device.Connection,
                                    true, GetNumberDevicesOnBus(childDevice.Connection)));
                            }
                        }
                    }
            }
        }

        /// <summary>
        /// Attached to every registered device. A device that closes is dropped through
        /// RemoveDevice.
        /// </summary>
        private void device_OnClosed(object sender, EventArgs e)
        {
            var device = sender as IDevice;
            PostStatusUpdate("Received device close event from device on " + device + ".", Priority.User);
            RemoveDevice(device);
        }

        /// <summary>
        /// The handler is detached first. A device that is not open leads to removal of every
        /// device on its connection, with an OnPortChanged removal event. An open device is taken
        /// out alone, with one disconnect event.
        /// </summary>
        public void RemoveDevice(IDevice device)
        {
            device.OnClosed -= device_OnClosed;
            if (!device.IsOpen)
                PostSerialDeviceRemoved(device.Connection);
            else
            {
                lock (mDeviceListLock)
                {
                    mDevices.Remove(device);
                    OnConnectionChanged?.Invoke(new DeviceConnectionEventArgs(device, device.Connection, false,
                        GetNumberDevicesOnBus(device.Connection)));
                }
            }
        }

        /// <summary>
        /// Raises OnPortChanged, then walks Devices backwards, closing each device on the
        /// connection and raising a disconnect for each. Afterwards it removes them all under the
        /// lock. The Count check in the loop guards the index in case the list shrinks meanwhile.
        /// </summary>
        private void PostSerialDeviceRemoved(string connection)
        {
            if (OnPortChanged != null && connection.Length > 0)
                OnPortChanged(new PortChangedEventArgs(connection, false));
            if (OnConnectionChanged != null && connection.Length > 0)
            {
                List<IDevice> devicesToRemove = new List<IDevice>();
                int numDevices = 1;
                for (int i = Devices.Count - 1; i >= 0; i--)
                {
                    if (Devices.Count > i && Devices[i].Connection == connection)
                    {
                        IDevice device = Devices[i];
                        devicesToRemove.Add(device);
                        // The handler is detached before Close so that the close does not come
                        // back through RemoveDevice.
                        device.OnClosed -= device_OnClosed;
                        device.Close();
                        // This counts the devices on the same connection that are not yet removed.
                        // With three devices on COM3, the closes report 2, 1 and 0. The list is
                        // not trimmed until after the loop, so the devices to remove are left out.
                        numDevices = mDevices.Where(d => d.Connection == device.Connection && !devicesToRemove.Contains(d)).Count();
                        OnConnectionChanged(new DeviceConnectionEventArgs(device, connection, false, numDevices));
                    }
                }
                lock (mDeviceListLock)
                {
                    foreach (var device in devicesToRemove)
                    {
                        mDevices.Remove(device);
                    }
                    devicesToRemove.Clear();
                }
            }
        }

        /// <summary>
        /// Only creation events count as connected. Any other class path, including a modification
        /// event, reads as disconnected.
        /// </summary>
        private string GetConnectionEvent(string sEvent)
        {
            string eventType = "disconnected";
            if (sEvent.Contains("__InstanceCreationEvent"))
                eventType = "connected";
            return eventType;
        }

        /// <summary>
        /// Loads all library files in the executable folder starting with USD#.dll (ie. USD1.dll,USD2.dll,...etc..) to load supported devices
        /// for each entry in the array a reflecting instance is used to extract the classes inherited by IDevice and add them to the supportedDeviceTypes
        /// </summary>
        public void LoadSupportedDeviceTypes()
        {
            // Only the startup folder is searched. The type list is cleared even when no file
            // matches, so the next caller that finds it empty loads it again.
            string[] files = Directory.GetFiles(Application.StartupPath, "USD*.dll");
            mDeviceTypes.Clear();
            foreach (string file in files)
            {
                try
                {
                    Assembly asm = null;
                    try
                    {
                        asm = Assembly.LoadFrom(file);
                    }
                    catch (Exception e)
                    {
                        PostStatusUpdate("Caught exception loading " + file + ": " + e.Message, Priority.System);
                    }
                    // Loop through the assembly looking for compliant classes
                    if (asm != null)
                    {
                        // GetTypes can throw when a type fails to load. The outer handler catches
                        // that, and the rest of that file is skipped.
                        foreach (Type type in asm.GetTypes())
                        {
                            try
                            {
                                // Don't allow the device manager to deal with abstract classes or the interface itself
                                if (type != null)
                                {
                                    // A type qualifies when it implements IDevice, is a class and
                                    // derives directly from Object or from a type named EDevice.
                                    // It must also be non-abstract with no SEIBus in its name. One
                                    // instance is created through its parameterless constructor.
                                    if (type.BaseType != null
                                        && type.GetInterface("IDevice") != null
                                        && type.IsClass
                                        && (type.BaseType.Name == "Object" || type.BaseType.Name == "EDevice"))
                                    {
                                        if (!type.IsAbstract && !type.Name.Contains("SEIBus"))
                                        {
                                            // A constructor failure is caught per type, so one bad
                                            // type does not stop the others in the same file.
                                            var device = (IDevice)Activator.CreateInstance(type);
                                            mDeviceTypes.Add(device);
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                PostStatusUpdate(@"Caught exception loading supported device types from " + file + @": " +
                                                 e.Message, Priority.System);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Only the outer message is posted, not a type-load failure's loader exceptions.
                    PostStatusUpdate(@"Caught exception loading supported device types from " + file + @": " + e.Message, Priority.System);
                }
            }
        }

        /// <summary>
        /// A readonly collection of devices that are connected
        /// </summary>
        public ReadOnlyCollection<IDevice> Devices
        {
            // A read-only wrapper over the live list, not a copy, so it changes as devices are
            // added or removed.
            get { return mDevices.AsReadOnly(); }
        }

        /// <summary>
        /// Rescans all ports for all types, keeping the current settings list.
        /// </summary>
        public int ScanForDevices(bool isAsync = false)
        {
            return ScanForDevices(null, null, DeviceList, isAsync);
        }

        /// <summary>
        /// scanDefaultBaudRateOnly true sets ScanBaudRateOptions false on every loaded type before
        /// the rescan. If no types are loaded yet, the list is empty and nothing is set.
        /// </summary>
        public int ScanForDevices(string[] portsToScan, string[] deviceTypeFilterStrings,
            bool scanDefaultBaudRateOnly, bool isAsync = false)
        {
            mDeviceTypes?.ForEach(x => x.ScanSettings.ScanBaudRateOptions = !scanDefaultBaudRateOnly);
            return ScanForDevices(portsToScan, deviceTypeFilterStrings, mDeviceList, isAsync);
        }

        /// <summary>
        /// Scans for devices of type IDevice and forms class instances. The connection is made opened and stored in the class instance and added to the list of devices
        /// </summary>
        /// <returns>The number of devices found</returns>
        public int ScanForDevices(string[] portsToScan, string[] deviceTypeFilterStrings, List<IDevice> deviceList, bool isAsync = false)
        {
            DeviceTypeFilters = deviceTypeFilterStrings;
            DeviceList = deviceList;

            OnScanStarted?.Invoke(this, new EventArgs());

            // Every known device is closed and dropped, so each scan starts from an empty list.
            Close();
            lock (mDeviceListLock)
            {
                mDevices.Clear();
            }

            try
            {
                // Cancels any scan or probe that still holds the old token. An async scan on that
                // token stops after its current port.
                mCancellationTokenSource?.Cancel();
                mCancellationTokenSource?.Dispose();
            }
            catch (Exception)
            {
                // ignored
            }
            mCancellationTokenSource = new CancellationTokenSource();
            // Each scan keeps its own token, so a later scan's new token does not revive it. The
            // scan counts as running until PerformScan ends, between ports too.
            CancellationToken token = mCancellationTokenSource.Token;
            IsScanning = true;

            // With isAsync the scan runs on a task and the count below is read just after the task
            // starts. The count then reflects only the devices that task has added by that moment.
            if (isAsync)
                Task.Factory.StartNew(() => PerformScan(portsToScan, deviceTypeFilterStrings, deviceList, token));
            else
                PerformScan(portsToScan, deviceTypeFilterStrings, deviceList, token);
            return mDevices.Count;
        }

        /// <summary>
        /// Probes each port in name order. Each port is first opened and closed. If that throws,
        /// for example because the port is in use, the port is skipped with a status message.
        /// </summary>
        private void PerformScan(string[] portsToScan, string[] deviceTypeFilterStrings, List<IDevice> deviceList, CancellationToken token)
        {
            // Explicit ports are used as given. Otherwise the system list is read, which also
            // refreshes mPorts.
            IOrderedEnumerable<string> ports = portsToScan != null ? portsToScan.OrderBy(name => name) : GetPortNames().OrderBy(name => name);
            // A null filter shows as {} in the status message.
            var deviceTypeFiltersString = deviceTypeFilterStrings == null ? string.Empty : string.Join(",", deviceTypeFilterStrings);
            PostStatusUpdate(@"Scanning for connected devices using device filter = {" + deviceTypeFiltersString + @"}", Priority.System);

            foreach (string port in ports)
            {
                if (string.IsNullOrWhiteSpace(port) == false)
                {
                    try
                    {
                        using (var serialport = new SerialPort(port))
                        {
                            serialport.Open();
                            serialport.Close();
                        }
                        PostStatusUpdate("Scanning for devices on " + port + "...", Priority.System);
                        

                        var device = ScanForDeviceOnConnection(port, deviceTypeFilterStrings, deviceList, token);
                        if (device != null)
                        {
                            lock (mDeviceListLock)
                            {
                                mDevices.Add(device);
                                device.OnClosed += device_OnClosed;
                                SetLatencyTimer(device.Connection);
                                if (OnConnectionChanged != null)
                                    OnConnectionChanged(new DeviceConnectionEventArgs(device, device.Connection, true,
                                        GetNumberDevicesOnBus(device.Connection)));
                                if (device.GetType().GetInterface("IParentDevice") != null && ((IParentDevice)device).ManagesChildren)
                                {
                                    foreach (IDevice dev in ((IParentDevice)device).Devices)
                                    {
                                        // A child whose serial number is already in the list is
                                        // not added again.
                                        if (!mDevices.Exists(x => x.SerialNumber == dev.SerialNumber))
                                        {
                                            mDevices.Add(dev);
                                            dev.OnClosed += device_OnClosed;
                                            if (OnConnectionChanged != null)
                                                OnConnectionChanged(new DeviceConnectionEventArgs(dev,
                                                    dev.Connection, true, GetNumberDevicesOnBus(dev.Connection)));
                                        }
                                    }
                                }
                            }
                        }

                        // Cancellation ends the loop only between ports. The probe in progress
                        // receives the token through its scan settings.
                        if (token.IsCancellationRequested)
                            break;
                    }
                    catch (Exception e)
                    {
                        // If an exception occurs, we want to continue to the next port so do not break.
                        PostStatusUpdate("ScanForDevices Exception: Skip this port (" + port + ") :" + e.Message,
                            Priority.System);
                    }
                }
            }

            // IsScanning is cleared and OnScanComplete fires for cancelled scans as well.
            PostStatusUpdate("Scan " + (token.IsCancellationRequested ? "canceled" : "complete") + ".", Priority.System);
            IsScanning = false;
            OnScanComplete?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Searches every subkey of the registry path set below for one whose 0000 instance has a
        /// PortName equal to the port. There it sets LatencyTimer to 1 if the value reads
        /// otherwise, then reads it back. If the value still differs, two status messages report
        /// it. Any exception becomes one status message.
        /// </summary>
        private void SetLatencyTimer(string comPort)
        {
            try
            {
                var key = new ModifyRegistry();
                var subkey = new ModifyRegistry();
                key.SubKey = @"SYSTEM\CurrentControlSet\Enum\FTDIBUS";
                string[] subHwIdFolderKeys = key.SubKeyNames();
                if (subHwIdFolderKeys != null)
                    foreach (var keyName in subHwIdFolderKeys)
                    {
                        subkey.SubKey = key.SubKey + @"\" + keyName + @"\0000\Device Parameters";
                        if (subkey.Read(@"PortName") == comPort)
                        {
                            string val = subkey.Read(@"LatencyTimer");
                            if (val != "1")
                            {
                                subkey.Write(@"LatencyTimer", 1);
                                val = subkey.Read(@"LatencyTimer");
                                if (val != "1")
                                {
                                    PostStatusUpdate(
                                        "Failed to set LatencyTimer value for " + comPort +
                                        " to 1. Must run as Administrator to change this setting.",
                                        Priority.System);
                                    PostStatusUpdate(
                                        "LatencyTimer is currently set to " + val + ".",
                                        Priority.System);
                                }
                            }
                        }
                    }
            }
            catch (Exception e)
            {
                PostStatusUpdate(
                    "Failed to set LatencyTimer value to 1 on " + comPort + ". "
                    + e.Message, Priority.System);
            }
        }

        /// <summary>
        /// Set if scan is in progress to true. Cleared when scan is complete
        /// </summary>
        public bool IsScanning
        {
            get { return mIsScanning; }
            set
            {
                if (mIsScanning != value)
                {
                    mIsScanning = value;
                }
            }
        }

        /// <summary>
        /// The device types are tried in load order, and the first one that creates an instance
        /// wins. Filters match "All", the Product name or the class name. Its callers set IsScanning
        /// around it, and PostSerialDeviceAdded reads it to skip probes.
        /// </summary>
        private IDevice ScanForDeviceOnConnection(string connection, string[] deviceTypeFilterStrings,
            List<IDevice> deviceList, CancellationToken ct)
        {
            if (mDeviceTypes == null || mDeviceTypes.Count == 0)
                LoadSupportedDeviceTypes();

            IDevice device = null;
            foreach (IDevice devType in mDeviceTypes)
            {
                if ((deviceTypeFilterStrings == null ||
                     deviceTypeFilterStrings.Contains(ALL) ||
                     deviceTypeFilterStrings.Contains(devType.Product) ||
                     deviceTypeFilterStrings.Contains(devType.GetType().Name)))
                {
                    try
                    {
                        ScanSettings settings = null;
                        if (deviceList != null)
                        {
                            // Entries are matched to the device type by ToString, not by
                            // reference.
                            settings = deviceList.FirstOrDefault(x => x.ToString() == devType.ToString())?.ScanSettings;
                        }
                        else
                            settings = devType.ScanSettings;

                        PostStatusUpdate("Scanning device type " + devType.Product + " on " + connection,
                            Priority.System);
                        // The token is handed to the device type through its settings.
                        settings.CancellationToken = ct;
                        // The error handler is attached only around the probe, and detached in the
                        // catch below if the probe throws.
                        devType.OnError += DevType_OnError;
                        // A null result means this type was not found on the port, and the next
                        // type is tried.
                        device = devType.USDInternalCreateInstance(connection, settings);
                        devType.OnError -= DevType_OnError;
                        if (ct.IsCancellationRequested)
                            break;

                        if (device != null)
                        {
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        devType.OnError -= DevType_OnError;
                        if (ct.IsCancellationRequested)
                            break;

                        PostStatusUpdate("Exception connecting to device on " + connection + ":\n" + e.Message,
                            Priority.System);
                        // A type instance left open by a failed probe is closed before the next
                        // type is tried.
                        if (devType.IsOpen)
                        {
                            devType.Close();
                        }
                    }
                }
            }
            return device;
        }

        /// <summary>
        /// Forwards a device type's error during a probe as a status update. A null message becomes
        /// an empty string.
        /// </summary>
        private void DevType_OnError(ErrorMessageEventArgs args)
        {
            PostStatusUpdate(args.Message ?? "", args.Priority);
        }

        /// <summary>
        /// Returns the device at zero-based position instanceIndex among those whose type is
        /// deviceType or derives from it, in list order, or null. With three matching devices,
        /// index 2 gives the third and index 3 gives null.
        /// </summary>
        public IDevice GetDeviceOfType(int instanceIndex, Type deviceType)
        {
            IDevice device = null;

            // A copy taken under the list's lock, so a scan that adds devices meanwhile does not
            // break the loop.
            foreach (IDevice d in GetDeviceListOfType<IDevice>(deviceType))
            {
                if (d.GetType() == deviceType || d.GetType().IsSubclassOf(deviceType))
                {
                    if (instanceIndex == 0)
                    {
                        device = d;
                        break;
                    }
                    instanceIndex--;
                }
            }

            return device;
        }

        /// <summary>
        /// T is not used. The filter is deviceType and its subclasses, applied to a copy taken
        /// under the lock.
        /// </summary>
        public List<IDevice> GetDeviceListOfType<T>(Type deviceType)
        {
            List<IDevice> deviceList = new List<IDevice>();
            lock (mDeviceListLock)
            {
                deviceList.AddRange(mDevices.Where(device => device.GetType() == deviceType || device.GetType().IsSubclassOf(deviceType)));
            }
            return deviceList;
        }

        /// <summary>
        /// Shuts down the object and frees all resources
        /// </summary>
        public void Shutdown()
        {
            try
            {
                if (mEventWatcher != null)
                    mEventWatcher.Stop();

                foreach(var device in mDeviceTypes)
                {
                    try
                    {
                        if (device.IsOpen)
                            device.Close();
                    }
                    catch (Exception e)
                    {
                        PostStatusUpdate(@"Caught exception in Shutdown() :" + e.Message, Priority.System);
                    }
                }

                Close();

                mDeviceTypes.Clear();

                lock (mDeviceListLock)
                {
                    mDevices.Clear();
                }
                    }
            catch (Exception e)
            {
                PostStatusUpdate(@"Caught exception in Shutdown() :" + e.Message, Priority.System);
            }
        }

        /// <summary>
        /// Closes the disposes of the object
        /// </summary>
        public void Close()
        {
            // A copy is iterated because device_OnClosed, if raised during a close, removes the
            // device from mDevices on this same thread. The lock is reentrant, which allows that.
            lock (mDeviceListLock)
            {
                foreach(var device in new List<IDevice>(mDevices))
                {
                    device.Close();
                }
            }
        }

        /// <summary>
        /// Returns the serial port COM names
        /// </summary>
        /// <returns></returns>
        public string[] GetPortNames()
        {
            // Also refreshes mPorts, the baseline for later hardware event comparisons.
            mPorts = SerialPort.GetPortNames().OrderBy(name => name);
            return mPorts.ToArray();
        }

        /// <summary>
        /// Returns the supported device types
        /// </summary>
        /// <returns></returns>
        public IDevice[] GetDeviceTypes()
        {
            if (mDeviceTypes == null || mDeviceTypes.Count == 0)
                LoadSupportedDeviceTypes();
            return mDeviceTypes.ToArray();
        }

        /// <summary>
        /// Returns the current number of discovered devices
        /// </summary>
        public Int32 Count
        {
            // Includes children of parent devices.
            get { return mDevices.Count; }
        }

        /// <summary>
        /// Returns the current number of devices on the bus specified by the device connection supplied
        /// </summary>
        /// <param name="connection">Returns the number of devices on the bus (including the connection supplied)</param>
        public Int32 GetNumberDevicesOnBus(string connection)
        {
            // Counts every listed device with exactly the same connection string, children
            // included. The result fills NumberOfDevicesOnBus in connection events.
            return mDevices.Where(d => d.Connection == connection).Count();
        }

        /// <summary>
        /// Immutable event data for a device joining or leaving, exposed to COM through an
        /// auto-dual class interface.
        /// </summary>
        [ClassInterface(ClassInterfaceType.AutoDual)]
        public class DeviceConnectionEventArgs : EventArgs
        {
            /// <summary>
            /// Without a count, a connect reports 1 device on the bus and a disconnect reports 0.
            /// </summary>
            public DeviceConnectionEventArgs(IDevice device, string deviceInfo, bool connected)
            {
                this.mDevice = device;
                this.mDeviceInfo = deviceInfo;
                this.mConnected = connected;
                this.mNumberOfDevicesOnBus = mConnected ? 1 : 0;
            }
            public DeviceConnectionEventArgs(IDevice device, string deviceInfo, bool connected, int numDevices)
            {
                this.mDevice = device;
                this.mDeviceInfo = deviceInfo;
                this.mConnected = connected;
                mNumberOfDevicesOnBus = numDevices;
            }

            /// <summary>
            /// Holds the connection string passed as deviceInfo. For children found through a
            /// hardware event, this is the parent's connection.
            /// </summary>
            private readonly string mDeviceInfo;
            public string DeviceInfo
            {
                get { return mDeviceInfo; }
            }

            private readonly IDevice mDevice;
            public IDevice Device
            {
                get { return mDevice; }
            }

            private readonly bool mConnected;
            public bool IsConnected
            {
                get { return mConnected; }
            }

            private readonly Int32 mNumberOfDevicesOnBus;
            public Int32 NumberOfDevicesOnBus
            {
                get { return mNumberOfDevicesOnBus; }
            }
        }
    }
}
