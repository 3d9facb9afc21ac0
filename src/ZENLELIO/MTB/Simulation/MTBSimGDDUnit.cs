using System;
using System.Collections.Generic;
using System.Linq;

namespace ZENLELIO.MTB.Simulation
{
    /// <summary>
    /// The GDD unit is a small helper class that introduces a wavelength dependent min and max GDD in the
    /// simulation. It ensures that a set value for GDD cant exceed the current wavelength range. It stores
    /// a value for the current min and max GDD and internally uses the SlowHardwareProperty class to simulate
    /// the motor movement for the GDD unit.
    /// </summary>
    public class MTBSimGDDUnit
    {
        private class GDDRange
        {
            public GDDRange()
            {
                MinGDD = 0.0;
                MaxGDD = 0.0;
            }

            public GDDRange(double minGDD, double maxGDD)
            {
                MinGDD = minGDD;
                MaxGDD = maxGDD;
            }

            public double MinGDD { set; get; }

            public double MaxGDD { set; get; }
        }

        #region private members

        private SortedDictionary<int, GDDRange> m_GDDRanges;
        
        private MTBSimSlowHardwareProperty m_GDDPosition;
        private GDDRange m_CurrentGDDRange;

        #endregion

        #region constructor

        public MTBSimGDDUnit()
        {
            m_GDDRanges = new SortedDictionary<int, GDDRange>();
            m_GDDPosition = new MTBSimSlowHardwareProperty();
            m_CurrentGDDRange = null;
        }

        #endregion

        #region main implementation

        /// <summary>
        /// Returns the stored range when the wavelength is a key. Otherwise it interpolates
        /// linearly between the nearest keys below and above. Throws when no ranges are set or the
        /// wavelength lies outside the first..last key.
        /// </summary>
        public void GetGDDRangeForWavelength(int wavelength, out double minGDD, out double maxGDD)
        {
            // error - range is empty
            if (m_GDDRanges.Count == 0)
            {
                throw new InvalidOperationException("Initialize GDD ranges first");
            }

            // error - range undefined
            if ((wavelength < m_GDDRanges.Keys.First()) || (wavelength > m_GDDRanges.Keys.Last()))
            {
                throw new ArgumentOutOfRangeException("Wavelength out of range, GDD range undefined.");
            }

            var newRange = new GDDRange();

            // good case - data was written for this wavelength
            if (m_GDDRanges.TryGetValue(wavelength, out newRange))
            {
                minGDD = newRange.MinGDD;
                maxGDD = newRange.MaxGDD;
                return;
            }

            // if not find left entry below wavelength
            var singleLimitBelow = m_GDDRanges.Keys.First();
            // This start value is never used: the wavelength is inside the key range and not a
            // key, so the loop always breaks on a larger key.
            var singleLimitAbove = singleLimitBelow - 1;

            foreach (int i in m_GDDRanges.Keys)
            {
                // Keys come in ascending order, so singleLimitBelow ends as the largest key below
                // the wavelength. Example: keys 700, 800, 900 and wavelength 750 give below 700,
                // above 800.
                if (wavelength > i)
                {
                    singleLimitBelow = i;
                }
                else
                {
                    singleLimitAbove = i;
                    break;
                }
            }

            // calculate details to produce the new target range entry - linear transition between the limits
            var minGDDSmaller = m_GDDRanges[singleLimitBelow].MinGDD;
            var minGDDLarger = m_GDDRanges[singleLimitAbove].MinGDD;
            // The denominator is never zero, because above > wavelength > below. Example: 700 ->
            // min 10 and 800 -> min 30 at 750 give 30 - 50/100 * 20 = 20.
            minGDD = minGDDLarger - (double)(singleLimitAbove - wavelength) / (double)(singleLimitAbove - singleLimitBelow) * (minGDDLarger - minGDDSmaller);

            var maxGDDSmaller = m_GDDRanges[singleLimitBelow].MaxGDD;
            var maxGDDLarger = m_GDDRanges[singleLimitAbove].MaxGDD;
            maxGDD = maxGDDLarger - (double)(singleLimitAbove - wavelength) / (double)(singleLimitAbove - singleLimitBelow) * (maxGDDLarger - maxGDDSmaller);
        }

        /// <summary>
        /// Preinitialization functions that can be called repeatedly to describe the GDD ranges
        /// at various wavelengths. This will typically be used in the concrete MTBSimLaserXXX
        /// class that contains/uses this helper class.
        /// </summary>
        public void SetGDDRangeForWavelength(int wavelength, double minGDD, double maxGDD)
        {
            // A non-null current range means Initialize has run, and the map is frozen from then
            // on.
            if (m_CurrentGDDRange != null)
            {
                throw new InvalidOperationException("Already initialized - don't change range map after init.");
            }

            // Equal limits are rejected as well, so every stored range has a positive width.
            if (minGDD >= maxGDD)
            {
                throw new ArgumentOutOfRangeException("Inconsistent values.");
            }

            var newRange = new GDDRange(minGDD, maxGDD);
            // Add throws ArgumentException for a wavelength that is already present.
            m_GDDRanges.Add(wavelength, newRange);
        }

        /// <summary>
        /// The slow property is limited to the overall extremes across all wavelengths, while the
        /// current range follows this wavelength only. The position starts in the middle of the
        /// current range, e.g. 10..40 gives 25.
        /// </summary>
        public void Initialize(int wavelength)
        {
            // error - range is empty
            if (m_GDDRanges.Count == 0)
            {
                throw new InvalidOperationException("Initialize GDD ranges first.");
            }

            // search for overall minimum and maximum
            var minGDD = double.MaxValue;
            // The overall minimum and maximum may come from different wavelengths. Because each
            // entry has min < max, the resulting span is always positive.
            var maxGDD = double.MinValue;
            foreach (var g in m_GDDRanges)
            {
                if (g.Value.MinGDD < minGDD)
                {
                    minGDD = g.Value.MinGDD;
                }
                if (g.Value.MaxGDD > maxGDD)
                {
                    maxGDD = g.Value.MaxGDD;
                }
            }

            // calculate values for current wavelength
            double minCurrentGDD = 0.0;
            double maxCurrentGDD = 0.0;
            GetGDDRangeForWavelength(wavelength, out minCurrentGDD, out maxCurrentGDD);

            // Assigning this marks the unit as initialized for all the guarded members below.
            m_CurrentGDDRange = new GDDRange(minCurrentGDD, maxCurrentGDD);

            // set the position to middle, our time constant is 5 seconds into the full GDD range.
            // If the user calls the wavelength set a different position will be calculated
            // when the tune is complete.
            m_GDDPosition.Initialize(((maxCurrentGDD - minCurrentGDD) / 2.0) + minCurrentGDD, minGDD, maxGDD);
        }

        /// <summary>
        /// Only narrows or widens the allowed range for GDDPosition. It does not move the position,
        /// so the current value may now lie outside the new range.
        /// </summary>
        public void SetCurrentWavelength(int wavelength)
        {
            // by calling this before we can inform others about the current GDD min/max values

            // error - not initialized
            if (m_CurrentGDDRange == null)
            {
                throw new InvalidOperationException("Initialize GDD unit first.");
            }

            // calculate values for current wavelength
            double minCurrentGDD = 0.0;
            double maxCurrentGDD = 0.0;
            GetGDDRangeForWavelength(wavelength, out minCurrentGDD, out maxCurrentGDD);

            // The object is updated in place, so it stays non-null and the unit stays initialized.
            m_CurrentGDDRange.MinGDD = minCurrentGDD;
            m_CurrentGDDRange.MaxGDD = maxCurrentGDD;
        }

        /// <summary>
        /// When this event handler is called it's usually because of a tuning process. After tuning a
        /// new GDD value must be set (that lies in the new range)
        /// </summary>
        public void OnTuneToWavelength(int wavelength)
        {
            // There is no initialization check here, and CurrentMin/CurrentMax are left unchanged.
            // Call SetCurrentWavelength to update them.
            double minCurrentGDD = 0.0;
            double maxCurrentGDD = 0.0;
            GetGDDRangeForWavelength(wavelength, out minCurrentGDD, out maxCurrentGDD);
            // we should trigger a new position to indicate a resonable default hardware state
            m_GDDPosition.Value = ((maxCurrentGDD - minCurrentGDD) / 2.0) + minCurrentGDD;
        }

        #endregion

        #region public properties

        /// <summary>
        /// Delay is a value setting a time constant - measured in seconds - that is dived over
        /// the range between minimum and maximum GDD. E.g. if min GDD is 10 and max GDD is 40 and
        /// DelayForFullRange is set to 6, the GDD unit needs 2 seconds to tune between the minimum
        /// and maximum value.
        /// </summary>
        public double DelayForFullRange
        {
            set
            {
                // The delay covers the overall span given to the slow property in Initialize, not
                // the current wavelength range.
                m_GDDPosition.DelayForFullRange = value;
            }
        }

        /// <summary>
        /// The GDD position property is the central hardware property which can be set
        /// anywhere on the range given by the current minimum and maximum GDD.
        /// To tune correct into this range you must call SetCurrentWavelength() before.
        /// </summary>
        public double GDDPosition
        {
            get
            {
                // error - not initialized
                if (m_CurrentGDDRange == null)
                {
                    throw new InvalidOperationException("Initialize GDD unit first.");
                }

                // Returns the value currently being moved through, not the target. Use
                // GDDTargetPosition for the target.
                return m_GDDPosition.Value;
            }

            set
            {
                // error - not initialized
                if (m_CurrentGDDRange == null)
                {
                    throw new InvalidOperationException("Initialize GDD unit first");
                }

                // error - out of range
                if ((value < m_CurrentGDDRange.MinGDD) || (value > m_CurrentGDDRange.MaxGDD))
                {
                    throw new ArgumentOutOfRangeException("Can't set position in current hardware state.");
                }

                m_GDDPosition.Value = value;
            }
        }

        public double CurrentMin
        {
            get
            {
                if (m_CurrentGDDRange == null)
                {
                    throw new InvalidOperationException("GDD was not initialized.");
                }

                return m_CurrentGDDRange.MinGDD;
            }
        }

        public double CurrentMax
        {
            get
            {
                if (m_CurrentGDDRange == null)
                {
                    throw new InvalidOperationException("GDD was not initialized.");
                }

                return m_CurrentGDDRange.MaxGDD;
            }
        }

        /// <summary>
        /// Unlike GDDPosition, this has no initialization check and returns 0.0 before Initialize.
        /// </summary>
        public double GDDTargetPosition
        {
            get
            {
                // even though it's OK when we are not initialized, there is plenty of room for timing bugs
                return m_GDDPosition.TargetValue;
            }
        }

        public bool IsBusy
        {
            get
            {
                return m_GDDPosition.IsBusy;
            }
        }

        #endregion
    }
}
