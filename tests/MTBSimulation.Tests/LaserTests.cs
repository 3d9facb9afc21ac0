/*
 * Tests start simulated lasers on serial ports, each test on a fresh port. Commands go through
 * Driver.Say, which returns the list of answer lines. Setters are checked mostly by the query that
 * follows them, which shows that invalid values leave the stored state unchanged. Some answers
 * arrive later and are polled with Driver.WaitFor. SayWithDecimalComma sends commands while the
 * current culture uses a decimal comma, to prove that numbers are still parsed and printed with a
 * dot.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using CZCANSRVLib;
using Xunit;
using ZENLELIO.MTB.Simulation;

namespace MTBSimulation.Tests
{
    /// <summary>
    /// The lasers on a serial line, started as the host starts them. Ports: serial 100 and up, one a test.
    /// </summary>
    public class LaserTests
    {
        /// <summary>
        /// Serial ports have their own numbering, so this counter may overlap the CAN counters
        /// without conflict; the first test gets 101.
        /// </summary>
        private static int s_Port = 100;

        [Fact]
        public void MaiTaiKeepsItsModeAndIgnoresAWrongOne()
        {
            // The settings fragment goes inside the Simulation element that the device is started
            // from.
            Driver laser = Start(typeof(MTBSimDeviceLaserSpectraMaiTai), "<Speed>sluggish</Speed>");

            Assert.StartsWith("Spectra Physics,MaiTai", Single(laser.Say("*IDN?")));
            Assert.Empty(laser.Say("MODE PPOW"));
            // An unknown mode gets no answer and does not replace PPOW, as the MODE? query then
            // shows.
            Assert.Empty(laser.Say("MODE XYZ"));
            Assert.Equal("PPOW\n", Single(laser.Say("MODE?")));
            Assert.Empty(laser.Say("PDITHER 0"));
            Assert.Empty(laser.Say("SHUT 1"));
            // With mode PPOW and the shutter open, the status query reads 4.
            Assert.Equal("4\n", Single(laser.Say("*STB?")));
            Assert.Empty(laser.Say("WAV 2000"));
            // After asking for 2000, the reading reports 700nm.
            Assert.Equal("700nm\n", Single(laser.Say("READ:WAV?")));
            // A 5 percent move adds a soft-limit note. Sent under a decimal-comma culture, 12.5 is
            // still parsed and is printed as 12.50 with a dot.
            Assert.Equal("5.00 percent: mtrmov commanded, Soft limited at 9.45\n", Single(laser.Say("CONT:MTRMOV 5")));
            Assert.Equal("12.50 percent: mtrmov commanded\n", Single(SayWithDecimalComma(laser, "CONT:MTRMOV 12.5")));
            // Unknown queries produce no line, so Single would fail on any answer.
            Assert.Empty(laser.Say("FOO?"));
        }

        [Fact]
        public void InSightDeepSeeKeepsItsModeAndShutterAndClampsTheServoTime()
        {
            Driver laser = Start(typeof(MTBSimDeviceLaserSpectraInSightDeepSee), "");

            Assert.StartsWith("Spectra-Physics, InSight DeepSee", Single(laser.Say("*IDN?")));
            Assert.Empty(laser.Say("MODE ALIGN"));
            Assert.Empty(laser.Say("MODE FOO"));
            Assert.Equal("ALIGN\n", Single(laser.Say("MODE?")));
            Assert.Empty(laser.Say("SHUT 1"));
            Assert.Equal("1\n", Single(laser.Say("SHUT?")));
            // With mode ALIGN and the shutter open, the status query reads 36.
            Assert.Equal("36\n", Single(laser.Say("*STB?")));
            Assert.Empty(laser.Say("SERVOTIME 5000"));
            // A servo time of 5000 is stored as 3600.
            Assert.Equal("3600\n", Single(laser.Say("SERVOTIME?")));
            Assert.Empty(SayWithDecimalComma(laser, "CONT:MTRMOV 30.5"));
            // The move command gets no answer, and the position reaches 30.50 only after some
            // time.
            Driver.WaitFor(() => Single(laser.Say("CONT:DSMPOS?")) == "30.50\n");
        }

        [Fact]
        public void ChameleonOPOTunesWithinItsRangeAndEchoesWhatItGot()
        {
            Driver laser = Start(typeof(MTBSimDeviceLaserCoherentChameleonOPO), "");

            // Each answer starts with "Chameleon>", echoes the command and ends with CRLF. A query
            // appends its value right after the echo, so ?HH gives 42.
            Assert.Equal("Chameleon>?HH42\r\n", Single(laser.Say("?HH")));
            Assert.Equal("Chameleon>VW=1200\r\n", Single(laser.Say("VW=1200")));
            Assert.Equal("Chameleon>?WAVELENGTH1200\r\n", Single(laser.Say("PRINT WAVELENGTH")));
            // A value beyond range appends "RANGE ERROR: " and the command, and a value that is
            // not a number appends "Command Error:".
            Assert.Equal("Chameleon>VW=2000RANGE ERROR: VW=2000\r\n", Single(laser.Say("VW=2000")));
            Assert.Equal("Chameleon>HH=abcCommand Error:HH=abc\r\n", Single(laser.Say("HH=abc")));
            Assert.Equal("Chameleon>E=0\r\n", Single(laser.Say("E=0")));
            // ?L answers without echoing the command.
            Assert.Equal("Chameleon>0\r\n", Single(laser.Say("?L")));
        }

        [Fact]
        public void ChameleonDiscoveryReportsItsBlockingStatusBeforeEachSetting()
        {
            Driver laser = Start(typeof(MTBSimDeviceLaserCoherentChameleonDiscovery), "");

            Assert.Equal("Chameleon>?ID123.654.78\r\n", Single(laser.Say("?ID")));
            // On this model every setting echoes the command with NR appended. Each query first
            // gives an NR line and then its value, so the tests take the second line.
            Assert.Equal(new[] { "Chameleon>SC=2NR\r\n" }, laser.Say("SC=2"));
            Assert.Equal(new[] { "Chameleon>?SCNR\r\n", "Chameleon>?SC2\r\n" }, laser.Say("?SC"));
            Assert.Equal(new[] { "Chameleon>OM=FNR\r\n" }, laser.Say("OM=F"));
            Assert.Equal(new[] { "Chameleon>?OMNR\r\n", "Chameleon>?OMF\r\n" }, laser.Say("?OM"));
            // An invalid DC value gives both the NR line and a Command Error line.
            Assert.Equal(new[] { "Chameleon>DC=5NR\r\n", "Chameleon>DC=5Command Error:DC=5\r\n" }, laser.Say("DC=5"));
            Assert.Equal(new[] { "Chameleon>S=1NR\r\n" }, laser.Say("S=1"));
            Assert.Equal("Chameleon>?S11\r\n", laser.Say("?S1")[1]);
            Assert.Equal("Chameleon>?S21\r\n", laser.Say("?S2")[1]);
            Assert.Equal(new[] { "Chameleon>O=3NR\r\n" }, laser.Say("O=3"));
            Assert.Equal("Chameleon>?O11\r\n", laser.Say("?O1")[1]);
            Assert.Equal("Chameleon>?O21\r\n", laser.Say("?O2")[1]);
            Assert.Equal("Chameleon>?O30\r\n", laser.Say("?O3")[1]);
            // The hours value may use either decimal separator, with exactly two digits after it.
            Assert.Matches("^Chameleon>\\?HH\\d+s=\\d+[.,]\\d\\dh\r\n$", Single(laser.Say("?HH")));
        }

        [Fact]
        public void ChameleonUltraVisionKeepsItsShutterAndGDDInRange()
        {
            Driver laser = Start(typeof(MTBSimDeviceLaserCoherentChameleonUltraVision), "");

            Assert.Equal("Chameleon>?S0\r\n", Single(laser.Say("?S")));
            Assert.Equal("Chameleon>S=1\r\n", Single(laser.Say("S=1")));
            Assert.Equal("Chameleon>?S1\r\n", Single(laser.Say("?S")));
            // Only 0 and 1 are valid for S; 2 is refused with a range error.
            Assert.Equal("Chameleon>S=2RANGE ERROR: S=2\r\n", Single(laser.Say("S=2")));
            // The answer appends the maximum for wavelength 700 directly after the echo, so 41700
            // follows "?GDDMAX=700".
            Assert.Equal("Chameleon>?GDDMAX=70041700\r\n", Single(laser.Say("?GDDMAX=700")));
            Assert.Equal("Chameleon>GDD=50000RANGE ERROR: GDD=50000\r\n", Single(laser.Say("GDD=50000")));
            Assert.Equal("Chameleon>GDD=100\r\n", Single(laser.Say("GDD=100")));
            // GDD 50000 was refused and 100 accepted, so the query reads 100.
            Assert.Equal("Chameleon>?GDD100\r\n", Single(laser.Say("?GDD")));
        }

        [Fact]
        public void APEChameleonOPOTunesThenOptimizesAndIgnoresWhatItDoesNotKnow()
        {
            Driver laser = Start(typeof(MTBSimDeviceLaserAPEChameleonOPO), "");

            Assert.StartsWith("Chameleon OPO, APE GmbH", Single(laser.Say("*IDN?")));
            // Before any tuning, the status reads bypass.
            Assert.Equal("bypass\n", Single(laser.Say("STATUS?")));
            Assert.Empty(laser.Say("BEAM SPLITTER=0"));
            Assert.Empty(laser.Say("PUMP IN SHUTTER=1"));
            Assert.Empty(laser.Say("PUMP IN SHUTTER=2"));
            // The pump shutter value 2 was ignored, so it still reads 1.
            Assert.Equal("1\n", Single(laser.Say("PUMP IN SHUTTER?")));
            Assert.Empty(laser.Say("OPO WAVELENGTH=12000"));
            // The status shows a tenth of the set value, so 12000 reads as 1200 nm, and it moves
            // through optimizing to OK over time.
            Assert.Equal("tuning (1200 nm)\n", Single(laser.Say("STATUS?")));
            Driver.WaitFor(() => Single(laser.Say("STATUS?")) == "optimizing\n");
            Driver.WaitFor(() => Single(laser.Say("STATUS?")) == "OK\n");
            Assert.Equal("12000\n", Single(laser.Say("OPO WAVELENGTH?")));
            // Setting 20000 gets no answer, like the unknown FOO? query.
            Assert.Empty(laser.Say("OPO WAVELENGTH=20000"));
            Assert.Empty(laser.Say("FOO?"));
        }

        [Fact]
        public void ChameleonDiscoveryDualMovesItsShutterAndGDDWithinTheWavelengthsRange()
        {
            Driver laser = Start(typeof(MTBSimDeviceLaserCoherentChameleonDiscoveryDual), "");

            Assert.Equal("Chameleon>?SV1.76,1.96,2.02\r\n", Single(laser.Say("?SV")));
            // The maximum for wavelength 690 is appended as 61927, while a minimum query at 2000
            // is refused.
            Assert.Equal("Chameleon>?GDDMAX=69061927\r\n", Single(laser.Say("?GDDMAX=690")));
            Assert.Equal("Chameleon>?GDDMIN=2000RANGE ERROR: ?GDDMIN=2000\r\n", Single(laser.Say("?GDDMIN=2000")));
            Assert.Equal("Chameleon>GDD=60000RANGE ERROR: GDD=60000\r\n", Single(laser.Say("GDD=60000")));
            Assert.Equal("Chameleon>GDD=1000\r\n", Single(laser.Say("GDD=1000")));
            Assert.Equal("Chameleon>?GDD1000\r\n", Single(laser.Say("?GDD")));
            Assert.Equal("Chameleon>S=1\r\n", Single(laser.Say("S=1")));
            // A second S=1 sent right after the first is refused with "Command not processed". The
            // shutter still reaches 1, which is polled.
            Assert.Equal("Chameleon>S=1Command not processed, please try again\r\n", Single(laser.Say("S=1")));
            Driver.WaitFor(() => Single(laser.Say("?S")) == "Chameleon>?S1\r\n");
        }

        /// <summary>
        /// The settings must be a well-formed XML fragment, or LoadXml throws. Only the Simulation
        /// element, the document's first child, is handed to Driver.Start.
        /// </summary>
        private static Driver Start(Type deviceType, string settings)
        {
            int port = Interlocked.Increment(ref s_Port);
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml("<Device><Simulation Class=\"" + deviceType.Name + "\">" + settings + "</Simulation></Device>");
            Driver.Start(deviceType, CZCom_PortType.CZCom_PortType_RS232, port, doc.DocumentElement.FirstChild);
            return new Driver(CZCom_PortType.CZCom_PortType_RS232, port);
        }

        /// <summary>
        /// The culture is swapped only around the one Say call, and finally restores it even when
        /// Say throws, so later tests keep the original culture.
        /// </summary>
        private static List<string> SayWithDecimalComma(Driver laser, string text)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                return laser.Say(text);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Fails the test unless exactly one line came back, and returns that line.
        /// </summary>
        private static string Single(List<string> lines)
        {
            return Assert.Single(lines);
        }
    }
}
