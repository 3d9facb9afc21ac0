using System;
using System.Timers;

namespace ZENLELIO.MTB.Simulation
{
    /// <summary>
    /// A class that simulates the behaviour of a value in a simulation that needs
    /// a lot of time to change value, like e.g. laser power state or CAN id.
    /// It builds a linear raster for these values.
    /// </summary>
    public class MTBSimSlowHardwareProperty
    {
        #region private members

        private double m_DelayForFullRange;
        private System.Timers.Timer m_ChangeTimer;
        private double m_DistancePerInterval;
        private Object m_PropertyLock;

        private double m_CurrentValue;
        private double m_StartValue;
        private double m_EndValue;

        private double m_MinValue;
        private double m_MaxValue;

        #endregion

        #region constructors

        /// <summary>
        /// The timer is created stopped; it is started only by the Value setter when a timed move
        /// is possible.
        /// </summary>
        public MTBSimSlowHardwareProperty()
        {
            m_ChangeTimer = new System.Timers.Timer(100); // ten times per second
            m_ChangeTimer.Elapsed += new System.Timers.ElapsedEventHandler(ChangeTimer_Elapsed);
            m_ChangeTimer.AutoReset = true;
            m_PropertyLock = new Object();

            m_MinValue = m_MaxValue = 0.0;
            m_DelayForFullRange = 0.0;
            m_DistancePerInterval = 0.0;
            m_EndValue = m_CurrentValue = m_StartValue = 0.0;
        }

        #endregion

        #region events

        public event EventHandler TargetValueReached;	

        #endregion

        #region private methods

        /// <summary>
        /// Runs on a timer thread. Each tick moves by one fixed step toward m_EndValue.
        /// </summary>
        void ChangeTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            bool targetWasReached = false;

            lock (m_PropertyLock)
            {
                // calculate new value
                if (m_StartValue < m_EndValue)
                {
                    m_CurrentValue += m_DistancePerInterval;
                    if (m_CurrentValue >= m_EndValue)
                    {
                        targetWasReached = true;
                    }
                }
                else
                {
                    m_CurrentValue -= m_DistancePerInterval;
                    if (m_CurrentValue <= m_EndValue)
                    {
                        targetWasReached = true;
                    }
                }

                // if we are now on the right value stop timer
                if (targetWasReached)
                {
                    m_ChangeTimer.Stop();
                    // Snapping to m_EndValue removes any overshoot from the last step, so IsBusy
                    // becomes false exactly.
                    m_StartValue = m_CurrentValue = m_EndValue;
                }
            }

            // call event if target was reached
            if (targetWasReached && (TargetValueReached != null))
            {
                // Raised outside the lock, so handlers do not run while the lock is held.
                TargetValueReached(this, null);
            }
        }

        /// <summary>
        /// Example: a 2 s delay, a 100 ms interval and a range of 10..40 give 100 / 2000 * 30 = 1.5
        /// per tick, i.e. 20 ticks.
        /// </summary>
        private void CalculateDistancePerInterval()
        {
            // when initializing some parameters are null - nothing to calculate then
            if ((m_DelayForFullRange <= double.Epsilon) ||
                (m_MaxValue - m_MinValue <= double.Epsilon))
            {
                // A zero step makes the Value setter apply changes instantly.
                m_DistancePerInterval = 0.0;
                return;
            }

            // the interval for the timer depends on the wall time we want to simulate
            if (m_ChangeTimer.Interval > m_DelayForFullRange * 1000.0)
            {
                // Shrinks the interval to the whole delay, but never below 20 ms. A delay of 0.01
                // s gives 20 ms and a step of twice the range, so the move ends in one tick. This
                // method never raises the interval again.
                m_ChangeTimer.Interval = m_DelayForFullRange < 0.02 ? 20 : m_DelayForFullRange * 1000.0;
            }

            m_DistancePerInterval = m_ChangeTimer.Interval / (m_DelayForFullRange * 1000.0) * (m_MaxValue - m_MinValue);
        }

        #endregion

        #region public methods

        /// <summary>
        /// Returns min value of array
        /// </summary>
        public double MinValue
        {
            get { return m_MinValue;  }
        }

        /// <summary>
        /// Returns max value of array
        /// </summary>
        public double MaxValue
        {
            get { return m_MaxValue; }
        }

        /// <summary>
        /// Returns value we are going to reach
        /// </summary>
        public double TargetValue
        {
            get { return m_EndValue;  }
        }

        /// <summary>
        /// use like this: Delay = 2.0 for a scope that tunes in 2 seconds over the range of MinValue/MaxValue
        /// ATTENTION: A value of 0 will result in a immediate change
        /// </summary>
        public double DelayForFullRange
        {
            set
            {
                // Before Initialize the range is zero, so the step stays 0 until Initialize
                // recalculates it.
                m_DelayForFullRange = value;
                CalculateDistancePerInterval();
            }
        }

        /// <summary>
        /// The value that will be used for the timer intervall. If the interval is to big for the tuning time
        /// it will be set to the value of DelayForFullRange in ms. The timer intervall can't be set to a value
        /// smaller than 20ms.
        /// </summary>
        public double ValueChangeInterval
        {
            set
            {
                // The recalculation may lower this again if it exceeds the delay.
                m_ChangeTimer.Interval = value < 20 ? 20 : value;
                CalculateDistancePerInterval();
            }
        }

        /// <summary>
        /// Check if value is close to target value. Try with small differences because simulation is not accurate.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                lock (m_PropertyLock)
                {
                    // double.Epsilon is the smallest positive double, so only exact equality
                    // counts as idle.
                    return (Math.Abs(m_EndValue - m_CurrentValue) > double.Epsilon);
                }
            }
        }

        /// <summary>
        /// Get and set target value
        /// </summary>
        public double Value
        {
            get
            {
                return m_CurrentValue;
            }

            set
            {
                // Checked against the limits from Initialize. Before that both are 0, so only 0 is
                // accepted.
                if (value < m_MinValue || value > m_MaxValue)
                {
                    throw new ArgumentOutOfRangeException("Value out of range.");
                }

                // given a positive value and a transition time, we make a timed change, otherwise change it immediately
                if (m_DistancePerInterval > double.Epsilon)
                {
                    lock (m_PropertyLock)
                    {
                        // for a new set we first stop the timer then make the transition to modelock
                        if (IsBusy)
                        {
                            m_ChangeTimer.Stop();  // in all cases we stop the timer, because we set the new target value
                            m_StartValue = m_CurrentValue;
                        }
                        m_EndValue = value;
                    }

                    m_ChangeTimer.Start();
                }
                else
                {
                    // new set - value will be made instantly (within timer intervall time)
                    lock (m_PropertyLock)
                    {
                        // The event fires synchronously on the caller's thread.
                        m_CurrentValue = m_StartValue = m_EndValue = value;
                    }

                    // call event if target was reached
                    if (TargetValueReached != null)
                    {
                        TargetValueReached(this, null);
                    }
                }
            }
        }

        /// <summary>
        /// initialize properties and start with the values
        /// </summary>
        public void Initialize(double value, double min, double max)
        {
            // Requires min < max and min <= value <= max.
            if (min >= max || min > value || max < value)
            {
                throw new ArgumentOutOfRangeException("Initialize with consistent values.");
            }
            m_CurrentValue = m_StartValue = m_EndValue = value;
            m_MinValue = min;
            m_MaxValue = max;

            CalculateDistancePerInterval();
        }

        /// <summary>
        /// Jumps to the value immediately without raising TargetValueReached.
        /// </summary>
        public void Reset(double value)
        {
            if (m_MinValue > value || m_MaxValue < value)
            {
                throw new ArgumentOutOfRangeException("Value out of range.");
            }

            lock (m_PropertyLock)
            {
                if (IsBusy)
                {
                    m_ChangeTimer.Stop();  // in all cases we stop the timer
                }
                m_CurrentValue = m_StartValue = m_EndValue = value;
            }
        }
        #endregion
    }
}
