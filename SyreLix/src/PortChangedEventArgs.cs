/*
 * An immutable event argument naming a port with an IsConnected flag, together with its handler
 * delegate; AutoDual exposes the class through a dual COM interface.
 */
using System;
using System.Runtime.InteropServices;

namespace SyreLix
{
    public delegate void PortChangedEventHandler(PortChangedEventArgs args);

    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class PortChangedEventArgs : EventArgs
    {
        public PortChangedEventArgs(string portName, bool connected)
        {
            this.mPortName = portName;
            this.mConnected = connected;
        }

        private readonly string mPortName;
        public string PortName
        {
            get { return mPortName; }
        }

        private readonly bool mConnected;
        public bool IsConnected
        {
            get { return mConnected; }
        }
    }
}
