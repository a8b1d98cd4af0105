/*
 * Immutable event data for a status or error message: its source, text, numeric error code and
 * priority. It is exposed to COM through an auto-dual class interface.
 */
using System;
using System.Runtime.InteropServices;

namespace SyreLix
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ErrorMessageEventArgs : EventArgs
    {
        /// <summary>
        /// DeviceManager.PostStatusUpdate always passes itself as the source and 0 as the error
        /// code.
        /// </summary>
        public ErrorMessageEventArgs(Object source, string message, int error, Priority priority) 
        {
            this.mSource = source;
            this.mMessage = message;
            this.mError = error;
            this.mPriority = priority;
        }

        readonly object mSource;
        public Object Source
        {
            get { return mSource; }
        }

        readonly string mMessage;
        public string Message
        {
            get { return mMessage; }
        }

        readonly int mError;
        public int Error
        {
            get { return mError; }
        }

        readonly Priority mPriority;
        public Priority Priority
        {
            get { return mPriority; }
        }
    }
}
