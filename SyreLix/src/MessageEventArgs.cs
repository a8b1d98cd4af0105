/*
 * An immutable event argument that carries one string, with its handler delegate; AutoDual also
 * exposes the class to COM clients.
 */
using System;
using System.Runtime.InteropServices;

namespace SyreLix
{
    public delegate void MessageEventHandler(MessageEventArgs args);

    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string data)
        {
            this.mData = data;
        }

        readonly string mData;
        public string Data
        {
            get { return mData; }
        }
    }
}
