/*
 * A fixed-capacity circular FIFO queue that is also a wait handle, so a consumer can block on the
 * queue object until enough items arrive. Add writes at the head index and Get reads at the tail
 * index, both wrapping at the capacity, while a separate count tells empty from full. All of this
 * state is guarded by one lock. Each Add signals the handle once the count reaches the trigger
 * threshold. Adding past capacity or reading from an empty queue throws.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace SyreLix
{
    /// <summary>
    /// In AutoReset mode, each Set releases one waiting thread, and the handle then returns to
    /// unsignaled.
    /// </summary>
    [ComVisible(false)]
    public class DataQueue<T> : EventWaitHandle
    {
        private const int DEFAULT_BUFFER_SIZE = 1024;

        private readonly T[] mQueue;
        private readonly int mMaxSize;

        /// <summary>
        /// mHead is the next slot to write and mTail the next slot to read; they are equal both
        /// when empty and when full, so mSize decides which.
        /// </summary>
        private int mHead;
        private int mTail;
        private int mSize;
        /// <summary>
        /// This starts at 0, so until it is set, every Add signals, because the count is at least 1
        /// after the increment.
        /// </summary>
        private int mTriggerThreshold;

        private readonly object mQueueLock;

        public DataQueue() : this(DEFAULT_BUFFER_SIZE)
        {
        }

        public DataQueue(int maxSize) : base(false, EventResetMode.AutoReset)
        {
            mMaxSize = maxSize;

            mQueue = new T[maxSize];

            mHead = 0;
            mTail = 0;
            mSize = 0;

            // The lock object is the queue instance itself.
            mQueueLock = this;
        }

        public int TriggerThreshold
        {
            get { return mTriggerThreshold; }
            set { mTriggerThreshold = value; }
        }

        public bool IsEmpty
        {
            get { return (mSize == 0); }
        }

        public bool IsFull
        {
            get { return (mSize == mMaxSize); }
        }

        public int Length
        {
            get { return mSize; }
        }

        public int MaximumLength
        {
            get { return mMaxSize; }
        }

        public void Add(T c)
        {
            lock (mQueueLock)
            {
                if (IsFull)
                    throw new Exception("DataQueue Overflow.");

                mSize++;

                mQueue[mHead++] = c;
                // With capacity 4, writing at slot 3 leaves mHead at 4, which wraps to 0.
                if (mHead >= mMaxSize)
                    mHead %= mMaxSize;

                if (mSize >= mTriggerThreshold)
                    this.Set();
            }
        }

        public void Add(T[] data)
        {
            // The whole batch is checked before any item is added, under the lock that each Add
            // takes again, so no other thread adds in between.
            lock (mQueueLock)
            {
                if (mSize + data.Length > mMaxSize)
                    throw new Exception("DataQueue Overflow.");

                foreach (var i in data)
                {
                    Add(i);
                }
            }
        }

        public T Get()
        {
            T c;

            lock (mQueueLock)
            {
                if (IsEmpty)
                    throw new Exception("DataQueue Underflow");

                mSize--;

                c = mQueue[mTail++];
                if (mTail >= mMaxSize)
                    mTail %= mMaxSize;
            }
            return c;
        }

        /// <summary>
        /// On entry, size is the number wanted; on return, it is the number actually removed. The
        /// returned array keeps the requested length, so slots past the new size hold default
        /// values.
        /// </summary>
        public T[] Get(ref int size)
        {
            var buffer = new T[size];

            int i = 0;
            while (mSize > 0 && i < size)
            {
                buffer[i++] = Get();
            }
            size = i;
            return buffer;
        }

        /// <summary>
        /// This fills buffer from start onward and sets itemsToRead to the count actually removed,
        /// which is 0 when the request is zero or negative.
        /// </summary>
        public void Get(T[] buffer, int start, ref int itemsToRead)
        {
            int i = start;
            if (itemsToRead > 0)
            {
                while (mSize > 0 && i < start + itemsToRead)
                {
                    buffer[i++] = Get();
                }
            }
            itemsToRead = i - start;
        }

        /// <summary>
        /// This copies up to size items from the tail onward without removing them, wrapping the
        /// index past the end of the array, and sets size to the number copied.
        /// </summary>
        public T[] Peek(ref int size)
        {
            T[] buffer = new T[size];

            int i = 0;
            int index = 0;

            lock (mQueueLock)
            {
                while (mSize > i && i < size)
                {
                    index = mTail + i;
                    if (index >= mMaxSize)
                        index %= mMaxSize;

                    buffer[i++] = mQueue[index];
                }
            }
            size = i;
            return buffer;
        }

        /// <summary>
        /// Only the indices and count are reset; old elements stay in the array until overwritten,
        /// and the handle's signal state is left as it is.
        /// </summary>
        public void Clear()
        {
            lock (mQueueLock)
            {
                mHead = 0;
                mTail = 0;
                mSize = 0;
            }
        }
    }
}
