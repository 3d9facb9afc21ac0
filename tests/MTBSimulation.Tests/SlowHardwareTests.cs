/*
 * Tests that check two simulated hardware parts against the values they should reach. One is a
 * property that moves to a new target over time and raises an event when it gets there. The other
 * is a GDD unit whose allowed range depends on the wavelength.
 */
using System;
using Xunit;
using ZENLELIO.MTB.Simulation;

namespace MTBSimulation.Tests
{
    /// <summary>
    /// The rules the lasers rest on: a slowly changing hardware value and the wavelength-dependent GDD range.
    /// </summary>
    public class SlowHardwareTests
    {
        [Fact]
        public void SlowPropertyMovesToItsTargetOverTimeThenSignalsIt()
        {
            MTBSimSlowHardwareProperty property = new MTBSimSlowHardwareProperty();
            property.Initialize(100, 0, 100);
            property.DelayForFullRange = 2;
            int reached = 0;
            property.TargetValueReached += (sender, e) => reached++;

            property.Value = 20;
            Assert.True(property.IsBusy);
            Assert.Equal(20, property.TargetValue);
            // Right after the setter, Value still reads above 20 while TargetValue already holds
            // 20, so the move toward the target is gradual.
            Assert.True(property.Value > 20);
            Driver.WaitFor(() => reached == 1);
            Assert.False(property.IsBusy);
            Assert.Equal(20, property.Value);

            // A rejected write must leave the earlier target untouched.
            Assert.Throws<ArgumentOutOfRangeException>(() => property.Value = 101);
            Assert.Equal(20, property.TargetValue);
            property.Value = 90;
            // Reset cuts off the move to 90 that was just started and jumps straight to 50, so the
            // property is no longer busy.
            property.Reset(50);
            Assert.False(property.IsBusy);
            Assert.Equal(50, property.Value);
            Assert.Throws<ArgumentOutOfRangeException>(() => property.Reset(-1));
            // The first argument, 5, lies outside the range from 10 to 20, so this call throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => property.Initialize(5, 10, 20));
        }

        [Fact]
        public void SlowPropertyWithoutDelayChangesAtOnce()
        {
            MTBSimSlowHardwareProperty property = new MTBSimSlowHardwareProperty();
            property.Initialize(0, 0, 1);
            bool reached = false;
            property.TargetValueReached += (sender, e) => reached = true;

            property.Value = 1;

            // With no delay set, the event has already fired by the time the setter returns.
            Assert.True(reached);
            Assert.Equal(1, property.Value);
        }

        [Fact]
        public void GDDRangeFollowsTheWavelengthAndRefusesPositionsOutsideIt()
        {
            MTBSimGDDUnit gdd = new MTBSimGDDUnit();
            gdd.SetGDDRangeForWavelength(700, 10, 40);
            gdd.SetGDDRangeForWavelength(800, 30, 80);
            // Reading the range before Initialize throws.
            Assert.Throws<InvalidOperationException>(() => gdd.CurrentMin);
            gdd.Initialize(700);
            // New wavelength ranges are refused once the unit is initialized.
            Assert.Throws<InvalidOperationException>(() => gdd.SetGDDRangeForWavelength(900, 0, 1));

            double min, max;
            gdd.GetGDDRangeForWavelength(750, out min, out max);
            // At 750 the range lies halfway between the ranges at 700 and 800: (10+30)/2=20 and
            // (40+80)/2=60.
            Assert.Equal(new[] { 20.0, 60.0 }, new[] { min, max });
            // After Initialize(700), the position is 25, the middle of the range from 10 to 40.
            Assert.Equal(25, gdd.GDDPosition);
            Assert.Throws<ArgumentOutOfRangeException>(() => gdd.GDDPosition = 50);
            Assert.Equal(25, gdd.GDDPosition);

            gdd.SetCurrentWavelength(800);
            Assert.Equal(new[] { 30.0, 80.0 }, new[] { gdd.CurrentMin, gdd.CurrentMax });
            gdd.GDDPosition = 50;
            Assert.Equal(50, gdd.GDDPosition);
            gdd.OnTuneToWavelength(700);
            Assert.Equal(25, gdd.GDDTargetPosition);
            // 801 lies past the highest wavelength that was given a range.
            Assert.Throws<ArgumentOutOfRangeException>(() => gdd.SetCurrentWavelength(801));
        }
    }
}
