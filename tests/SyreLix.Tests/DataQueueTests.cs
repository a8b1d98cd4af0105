/*
 * Exercises DataQueue, a fixed-capacity queue, across several cases. It checks that order is kept
 * across the end of its storage and that overflow and underflow are refused as a whole. It also
 * covers partial reads, peeking, threshold signalling and two threads racing on the queue. The
 * race helper takes the queue's own lock to line both threads up, so it relies on DataQueue
 * locking on itself.
 */
using System;
using System.Threading;
using Xunit;

namespace SyreLix.Tests
{
    public class DataQueueTests
    {
        [Fact]
        public void KeepsOrderAcrossTheWrap()
        {
            var queue = new DataQueue<int>(4);
            queue.Add(new[] { 1, 2, 3 });
            Assert.Equal(1, queue.Get());
            Assert.Equal(2, queue.Get());
            queue.Add(new[] { 4, 5, 6 });

            // The capacity is 4. After 1 and 2 are taken only 3 is held, so adding 4, 5 and 6
            // fills all four slots and must wrap around the storage. Get then returns them oldest
            // first and leaves the queue empty.
            int size = 4;
            Assert.Equal(new[] { 3, 4, 5, 6 }, queue.Get(ref size));
            Assert.Equal(4, size);
            Assert.True(queue.IsEmpty);
        }

        [Fact]
        public void RefusesOverflowAndUnderflow()
        {
            var queue = new DataQueue<byte>(2);
            Assert.Throws<Exception>(() => queue.Get());
            queue.Add(1);

            // Two items do not fit beside the one already held in a capacity of 2, so the whole
            // add is refused and Length stays 1.
            Assert.Throws<Exception>(() => queue.Add(new byte[] { 2, 3 }));
            Assert.Equal(1, queue.Length);
            queue.Add(2);
            Assert.True(queue.IsFull);
            Assert.Throws<Exception>(() => queue.Add(3));
        }

        /// <summary>
        /// Starts two threads that make the call and holds the queue's lock until both wait for it,
        /// then lets them run one after the other; returns how many calls threw.
        /// </summary>
        private static int FailuresOfTwoCallsAtOnce(DataQueue<int> queue, Action call)
        {
            int failures = 0;
            var threads = new Thread[2];
            // While this lock is held, both threads block inside their call and their ThreadState
            // gains WaitSleepJoin. Polling for that flag makes sure neither call has run before
            // the lock is released.
            lock (queue)
            {
                for (int i = 0; i < threads.Length; i++)
                {
                    threads[i] = new Thread(() =>
                    {
                        try { call(); }
                        catch (Exception) { Interlocked.Increment(ref failures); }
                    });
                    threads[i].Start();
                }
                foreach (Thread thread in threads)
                    while ((thread.ThreadState & ThreadState.WaitSleepJoin) == 0)
                        Thread.Sleep(1);
            }
            foreach (Thread thread in threads)
                thread.Join();
            return failures;
        }

        [Fact]
        public void TwoThreadsCannotBothTakeTheLastSlotOrItem()
        {
            var queue = new DataQueue<int>(2);
            queue.Add(1);
            // With one slot left, exactly one of the two adds succeeds and the other throws.
            Assert.Equal(1, FailuresOfTwoCallsAtOnce(queue, () => queue.Add(2)));
            Assert.Equal(2, queue.Length);

            queue.Get();
            Assert.Equal(1, FailuresOfTwoCallsAtOnce(queue, () => queue.Get()));
            Assert.True(queue.IsEmpty);
        }

        [Fact]
        public void GetReadsNoMoreThanItHolds()
        {
            var queue = new DataQueue<char>(8);
            queue.Add("abc".ToCharArray());
            var buffer = new char[6];
            int count = 5;

            // Five items are asked for at offset 1 but only three are held. So count drops to 3
            // and only buffer[1] to buffer[3] are written.
            queue.Get(buffer, 1, ref count);

            Assert.Equal(3, count);
            Assert.Equal("\0abc\0\0", new string(buffer));
        }

        [Fact]
        public void PeekLeavesTheDataInPlace()
        {
            var queue = new DataQueue<int>(3);
            queue.Add(new[] { 7, 8, 9 });
            queue.Get();
            queue.Add(10);

            int size = 5;
            // The array has the requested length of 5, with the three held items first and default
            // zeros after. size reports the 3 items actually copied.
            Assert.Equal(new[] { 8, 9, 10, 0, 0 }, queue.Peek(ref size));
            Assert.Equal(3, size);
            Assert.Equal(3, queue.Length);
            Assert.Equal(8, queue.Get());
        }

        [Fact]
        public void SignalsWhenTheThresholdIsReached()
        {
            var queue = new DataQueue<int>(8) { TriggerThreshold = 3 };
            queue.Add(new[] { 1, 2 });
            Assert.False(queue.WaitOne(0));

            var reader = new Thread(() => queue.Add(3));
            reader.Start();
            // The third item reaches TriggerThreshold 3 and sets the signal. The zero wait after
            // it fails, so a successful wait resets the signal.
            Assert.True(queue.WaitOne(5000));
            Assert.False(queue.WaitOne(0));
        }
    }
}
