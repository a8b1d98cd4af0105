/*
 * Carries Form1's acceleration/deceleration, steps-to-move and speed inputs as read-only values to
 * OnSpeedProfileChange handlers, on every change to any of the three.
 */
using System;

namespace MD3Demo
{
    public delegate void SpeedProfileChangeEventHandler(SpeedProfileChangeEventArgs args);

    /// <summary>
    /// The values that a speed profile is drawn from.
    /// </summary>
    public class SpeedProfileChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Steps may be negative, up to the full int range; speed is unsigned, and Form1 always
        /// passes at least 1.
        /// </summary>
        public SpeedProfileChangeEventArgs(int accelerationDeceleration, int stepsToMove, uint speed)
        {
            this.mAccelerationDeceleration = accelerationDeceleration;
            this.mStepsToMove = stepsToMove;
            this.mSpeed = speed;
        }

        readonly int mAccelerationDeceleration;
        public int AccelerationDeceleration
        {
            get { return mAccelerationDeceleration; }
        }

        readonly int mStepsToMove;
        public int StepsToMove
        {
            get { return mStepsToMove; }
        }

        readonly uint mSpeed;
        public uint Speed
        {
            get { return mSpeed; }
        }
    }
}
