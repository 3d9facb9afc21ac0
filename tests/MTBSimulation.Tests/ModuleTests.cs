/*
 * Tests start CAN29 modules that carry their own command sets and fixed addresses, mostly with no
 * configuration (null), each on a fresh CAN port. The tests check the descriptor entries and
 * identification texts of each module and its channels, wheels, shutters, registers and
 * temperature targets. They also check the status messages that a module sends unasked after
 * monitoring is switched on; these are collected with Driver.Take and found by their class 7. Ask
 * returns the answer's Data, Error, Class, Number, SubNumber and ProcId, and Send's result must be
 * empty where the module must stay silent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using CZCANSRVLib;
using Xunit;
using ZENLELIO.MTB.MicControl;
using ZENLELIO.MTB.Simulation;

namespace MTBSimulation.Tests
{
    /// <summary>
    /// The CAN29 modules with command sets of their own: LSM 800, laser module 800 and its coupling module,
    /// SR module and Peltier. Ports: CAN 300 and up, one a test; Dirac 2 bus 0x900.
    /// </summary>
    public class ModuleTests
    {
        /// <summary>
        /// The first test gets port 301. This keeps it apart from the generic CAN tests as long as
        /// they stay below 300.
        /// </summary>
        private static int s_Port = 300;

        /// <summary>
        /// Each row gives a module type, the address it answers on without any config, and the name
        /// in its descriptor entry 1.
        /// </summary>
        [Theory]
        [InlineData(typeof(MTBRTSimDeviceLSM800PH), 214, "LSM 800-Pinhole")]
        [InlineData(typeof(MTBRTSimDeviceLSM800EF2), 215, "LSM 800-NTF1")]
        [InlineData(typeof(MTBRTSimDeviceLSM800Main), 216, "YoungControl")]
        [InlineData(typeof(MTBRTSimDeviceLSM800EF3), 217, "LSM 800-NTF2")]
        [InlineData(typeof(MTBRTSimDeviceLSM800PHDiam), 218, "LSM 800-PinholeDiameter")]
        [InlineData(typeof(MTBRTSimDeviceLSM800SR), 219, "LSM 800-AiryscanPinhole")]
        [InlineData(typeof(MTBRTSimDeviceLSM800Attenuator), 220, "LSM 800-Attenuator")]
        [InlineData(typeof(MTBRTSimDeviceSRModuleMain), 0xE0, "META-HS")]
        [InlineData(typeof(MTBRTSimDeviceSRModulePeltier), 0xED, "SV-Peltier-HS")]
        public void ModuleAtItsFixedAddressNamesItselfInItsDescriptorAndIdentification(Type deviceType, int address, string name)
        {
            Driver driver = Start(deviceType);

            Received descriptor = driver.Ask((short)address, 24, 21, 4, 0, 1, 1);
            // Descriptor entry 0,1,1 echoes the request, adds 1, and then gives the name in ASCII.
            Assert.Equal(Concat(new byte[] { 0, 1, 1, 1 }, name), descriptor.Data);
            // Entry 0x12 gives the same ASCII text that identification number 2, sub 4 returns
            // next.
            Assert.Equal(new byte[] { 0, 1, 0x12, 1, (byte)'S', (byte)'T', (byte)'M', (byte)'3', (byte)'2', (byte)'F', (byte)'1', (byte)'0', (byte)'3' },
                driver.Ask((short)address, 24, 21, 4, 0, 1, 0x12).Data);
            Assert.Equal("STM32F103", driver.Ask((short)address, 24, 2, 4).Text);
            // Every module in this theory reports MotorControl for sub 14.
            Assert.Equal("MotorControl", driver.Ask((short)address, 24, 2, 14).Text);
        }

        [Fact]
        public void LSM800MainReadsItsChannelsAndRefusesOneItHasNot()
        {
            Driver driver = Start(typeof(MTBRTSimDeviceLSM800Main));

            Assert.Equal(new byte[] { 4, 0x3A, 0x98 }, driver.Ask(216, 24, 86, 32, 4).Data);
            // Channel 14 does not exist on this module and answers with error 9.
            Received unknown = driver.Ask(216, 24, 86, 32, 14);
            Assert.Equal(9, unknown.Error);
            // Number 16, sub 240 echoes the two request bytes and appends two zeros.
            Assert.Equal(new byte[] { 0x12, 0x34, 0, 0 }, driver.Ask(216, 24, 16, 240, 0x12, 0x34).Data);
            Assert.Equal(Concat(new byte[] { 0x01, 0x49, 1, 1 }, "Application0123"), driver.Ask(216, 24, 21, 4, 0x01, 0x49, 1).Data);
            Assert.Equal("YoungControl", driver.Ask(216, 24, 2, 9).Text);
            // The main module stays silent on descriptor entry 0x7F, while the pinhole and
            // attenuator modules answer it with 0,1,0x7F,0.
            Assert.Empty(driver.Send(216, 24, 21, 4, 0, 1, 0x7F));
        }

        [Fact]
        public void LSM800PinholeReadsItsPowerTimeoutsAndModes()
        {
            Driver driver = Start(typeof(MTBRTSimDeviceLSM800PH));

            Assert.Equal(new byte[] { 2, 0x5D, 0xC0 }, driver.Ask(214, 24, 86, 2, 2).Data);
            Assert.Equal(new byte[] { 0x80, 0, 37 }, driver.Ask(214, 24, 86, 2, 0x80).Data);
            Assert.Equal(new byte[] { 0x01, 0x10, 23, 5, 0, 16 }, driver.Ask(214, 24, 21, 4, 0x01, 0x10, 23).Data);
            Assert.Equal(new byte[] { 0, 1, 0x7F, 0 }, driver.Ask(214, 24, 21, 4, 0, 1, 0x7F).Data);
        }

        [Fact]
        public void LSM800PinholeDiameterMovesItsSecondWheelOnly()
        {
            Driver driver = Start(typeof(MTBRTSimDeviceLSM800PHDiam));

            // Setting wheel 2 to 5 echoes the request and is read back, and sub 8 shows a maximum
            // of 8.
            Assert.Equal(new byte[] { 2, 0, 5 }, driver.Ask(218, 25, 80, 2, 2, 0, 5).Data);
            Assert.Equal(new byte[] { 2, 0, 5 }, driver.Ask(218, 24, 80, 2, 2).Data);
            Assert.Equal(new byte[] { 2, 0, 8 }, driver.Ask(218, 24, 80, 8, 2).Data);
            // Wheel 3 refuses a set with error 9, and wheel 1 gets no answer even when read.
            Assert.Equal(9, driver.Ask(218, 25, 80, 2, 3, 0, 5).Error);
            Assert.Empty(driver.Send(218, 24, 80, 2, 1));
            Assert.Equal(new byte[] { 3, 0x13, 0x88 }, driver.Ask(218, 24, 0x56, 0x20, 3).Data);
        }

        [Fact]
        public void LSM800AiryscanPinholeReadsItsDiameterMotor()
        {
            Driver driver = Start(typeof(MTBRTSimDeviceLSM800SR));

            Assert.Equal(new byte[] { 0x80, 0x0E, 0x74 }, driver.Ask(219, 24, 0x56, 0x20, 0x80).Data);
            Assert.Equal(new byte[] { 0x01, 0x20, 0x16, 3, 3 }, driver.Ask(219, 24, 21, 4, 0x01, 0x20, 0x16).Data);
            // A class 25 write to the reading channel gets no answer.
            Assert.Empty(driver.Send(219, 25, 0x56, 0x20, 0x80));
        }

        /// <summary>
        /// The status of the common axis is read under a different sub number on each filter module
        /// and gives a different value.
        /// </summary>
        [Theory]
        [InlineData(typeof(MTBRTSimDeviceLSM800EF2), 215, 2, 37)]
        [InlineData(typeof(MTBRTSimDeviceLSM800EF3), 217, 0x20, 3700)]
        public void LSM800EmissionFilterMovesItsWheelAndReadsItsStatus(Type deviceType, int address, int statusSubNumber, int commonStatus)
        {
            Driver driver = Start(deviceType);
            short module = (short)address;

            // Command 80, sub 0 on wheel 2 answers position 1, and the wheel then reads 1.
            Assert.Equal(new byte[] { 2, 0, 1 }, driver.Ask(module, 25, 80, 0, 2).Data);
            Assert.Equal(new byte[] { 2, 0, 1 }, driver.Ask(module, 24, 80, 2, 2).Data);
            // A set through number 81 is read back through number 80.
            Assert.Equal(new byte[] { 2, 0, 3 }, driver.Ask(module, 25, 81, 2, 2, 0, 3).Data);
            Assert.Equal(new byte[] { 2, 0, 3 }, driver.Ask(module, 24, 80, 2, 2).Data);
            Assert.Equal(new byte[] { 2, 0, 8 }, driver.Ask(module, 24, 80, 8, 2).Data);
            Assert.Equal(new byte[] { 2, 0x0B, 0x25 }, driver.Ask(module, 24, 80, 1, 2).Data);
            // Wheel 3 refuses a set with error 9, and wheel 1 stays silent.
            Assert.Equal(9, driver.Ask(module, 25, 80, 2, 3, 0, 3).Error);
            Assert.Empty(driver.Send(module, 24, 80, 2, 1));
            Assert.Equal(commonStatus, MTBTool.ConvertCan29Short(driver.Ask(module, 24, 0x56, (short)statusSubNumber, (byte)MTBComponents.AXIS_COM).Data, 1));
            // The last byte of descriptor entry 0,1,4 is the module's own address, for example 215
            // on the first filter module.
            Assert.Equal(new byte[] { (byte)address }, Tail(driver.Ask(module, 24, 21, 4, 0, 1, 4).Data, 4));
        }

        [Fact]
        public void LSM800AttenuatorSetsItsShutterAndReadsItsChannels()
        {
            Driver driver = Start(typeof(MTBRTSimDeviceLSM800Attenuator));

            Assert.Equal(new byte[] { 1, 0, 1 }, driver.Ask(220, 24, 82, 2, 1).Data);
            Assert.Equal(new byte[] { 1, 0, 2 }, driver.Ask(220, 25, 82, 2, 1, 0, 2).Data);
            // A class 27 set is not answered, yet the read that follows shows it took effect.
            Assert.Empty(driver.Send(220, 27, 82, 2, 1, 0, 3));
            Assert.Equal(new byte[] { 1, 0, 3 }, driver.Ask(220, 24, 82, 2, 1).Data);
            Assert.Equal(new byte[] { 0x80, 0x0E, 0x74 }, driver.Ask(220, 24, 86, 32, 0x80).Data);
            // The expander on channel 1 reads four zero bytes after its id.
            Assert.Equal(new byte[] { 1, 0, 0, 0, 0 }, driver.Ask(220, 24, 84, 31, 1).Data);
            Assert.Equal(new byte[] { 0, 1, 0x7F, 0 }, driver.Ask(220, 24, 21, 4, 0, 1, 0x7F).Data);
        }

        [Fact]
        public void LaserModule800ReadsRegistersAndKeepsItsTransimpedance()
        {
            Driver driver = Start(typeof(MTBRTSimDeviceLasermodule800Main));

            Assert.Equal("LaserInterface800", driver.Ask(163, 24, 2, 9).Text);
            // A register read echoes its six request bytes and then appends four bytes of data.
            Assert.Equal(new byte[] { 1, 0, 0, 0x12, 0x34, 4, 0x12, 0x34, 0x12, 0x35 }, driver.Ask(163, 24, 14, 39, 1, 0, 0, 0x12, 0x34, 4).Data);
            // Channel 3 starts at 1, is set to 5, and keeps 5.
            Assert.Equal(new byte[] { 3, 1 }, driver.Ask(163, 24, 86, 4, 3).Data);
            Assert.Equal(new byte[] { 3, 5 }, driver.Ask(163, 25, 86, 4, 3, 5).Data);
            Assert.Equal(new byte[] { 3, 5 }, driver.Ask(163, 24, 86, 4, 3).Data);
            Assert.Equal(new byte[] { 0, 0x11, 0x24, 5, 0x01, 0x95 }, driver.Ask(163, 24, 21, 4, 0, 0x11, 0x24).Data);
            Assert.Equal(new byte[] { 1, 0x4F, 0x4B, 0 }, driver.Ask(163, 24, 87, 133, 1).Data);
            // Number 145, sub 1 with three data bytes is refused with error 10, while two bytes
            // are accepted.
            Assert.Equal(10, driver.Ask(163, 24, 145, 1, 1, 2, 3).Error);
            Assert.Equal(0, driver.Ask(163, 24, 145, 1, 1, 2).Error);
        }

        [Fact]
        public void CouplingModuleSwitchesShuttersAndMonitorsItsStatusByItself()
        {
            // Starts on a port of its own, so it can share address 163 with the laser module
            // above.
            Driver driver = Start(typeof(MTBRTSimDeviceLMKoppelModul));

            Assert.Equal("Koppelmodul Sim", driver.Ask(163, 24, 2, 14).Text);
            Assert.Equal(new byte[] { 0x12, 1 }, driver.Ask(163, 0x18, 0x52, 2, 0x12).Data);
            Assert.Equal(new byte[] { 0x12, 2 }, driver.Ask(163, 0x19, 0x52, 2, 0x12, 2).Data);
            Assert.Equal(new byte[] { 0x12, 2 }, driver.Ask(163, 0x18, 0x52, 2, 0x12).Data);
            // Shutter 0x17 refuses a set with error 9. Expander 0x90 refuses a read here, but it
            // answers on the Dirac 2 bus.
            Assert.Equal(9, driver.Ask(163, 0x19, 0x52, 2, 0x17, 2).Error);
            Assert.Equal(9, driver.Ask(163, 0x18, 0x54, 2, 0x90).Error);

            // The request bytes 1,2,0,100, the driver's address and 3 switch on monitoring and are
            // echoed.
            Received monitoring = driver.Ask(163, 0x19, 0x54, 0x1F, 1, 2, 0, 100, (byte)Driver.Address, 3);
            Assert.Equal(new byte[] { 1, 2, 0, 100, (byte)Driver.Address, 3 }, monitoring.Data);
            Received status = null;
            // Class 7 messages arrive unasked after some time, so each poll takes what has arrived
            // and searches it.
            Driver.WaitFor(() => (status = driver.Take().Find(m => m.Class == 7)) != null);
            // The status message carries number 0x54, sub 1, and the last request byte 3 as its
            // ProcId.
            Assert.Equal(new[] { 0x54, 1, 3 }, new int[] { status.Number, status.SubNumber, status.ProcId });
            // The pushed status equals what a direct read of channel 1 returns, and its low six
            // bits are 0x02.
            Assert.Equal(MTBTool.ConvertCan29ULong(driver.Ask(163, 0x18, 0x54, 2, 1).Data, 1), MTBTool.ConvertCan29ULong(status.Data, 0));
            Assert.Equal(0x02u, MTBTool.ConvertCan29ULong(status.Data, 0) & 0x3Fu);
            // Repeats the request with 0,0,0 in place of 2,0,100; its answer is not checked.
            driver.Ask(163, 0x19, 0x54, 0x1F, 1, 0, 0, 0, (byte)Driver.Address, 3);
        }

        [Fact]
        public void CouplingModuleOnADirac2BusMonitorsWithItsNumberAndReadsItsType()
        {
            // On bus 0x900 the module starts without any config.
            Driver.Start(typeof(MTBRTSimDeviceLMKoppelModul), CZCom_PortType.CZCOM_PORT_CAN, 0x900, null);
            Driver driver = new Driver(CZCom_PortType.CZCOM_PORT_CAN, 0x900);

            // Expander 0x90 answers here with 0,0,0,4.
            Assert.Equal(new byte[] { 0x90, 0, 0, 0, 4 }, driver.Ask(163, 0x18, 0x54, 2, 0x90).Data);
            driver.Ask(163, 0x19, 0x54, 0x1F, 1, 2, 0, 100, (byte)Driver.Address, 3);
            Received status = null;
            Driver.WaitFor(() => (status = driver.Take().Find(m => m.Class == 7)) != null);
            // Monitoring messages on this bus carry sub 0x1F and the channel 1 as their first data
            // byte, instead of sub 1 and ProcId 3.
            Assert.Equal(new[] { 0x54, 0x1F, 1 }, new int[] { status.Number, status.SubNumber, status.Data[0] });
            driver.Ask(163, 0x19, 0x54, 0x1F, 1, 0, 0, 0, (byte)Driver.Address, 3);
        }

        [Fact]
        public void SRModuleEchoesItsSettings()
        {
            Driver driver = Start(typeof(MTBRTSimDeviceSRModuleMain));

            // Settings are echoed back unchanged, such as value 7 on channel 2.
            Assert.Equal(new byte[] { 2, 7 }, driver.Ask(0xE0, 25, 83, 2, 2, 7).Data);
            Assert.Equal(new byte[] { 0, 0 }, driver.Ask(0xE0, 24, 112, 24, 0, 1).Data);
            // Descriptor entry 0,1,4 ends with the module's address 0xE0.
            Assert.Equal(new byte[] { 0, 1, 4, 3, 0xE0 }, driver.Ask(0xE0, 24, 21, 4, 0, 1, 4).Data);
            Assert.Empty(driver.Send(0xE0, 24, 21, 4, 0, 1, 0x7F));
        }

        [Fact]
        public void PeltierKeepsItsTargetTemperaturesAndRefusesOthers()
        {
            Driver driver = Start(typeof(MTBRTSimDeviceSRModulePeltier));

            // Channel 1 starts with target 100.
            Assert.Equal(new byte[] { 1, 0, 100 }, driver.Ask(0xED, 0x18, 0x55, 2, 1).Data);
            Assert.Equal(new byte[] { 2, 0x01, 0x2C }, driver.Ask(0xED, 0x19, 0x55, 2, 2, 0x01, 0x2C).Data);
            // After channel 2 is set to 0x012C, channel 9 reads the same bytes.
            Assert.Equal(new byte[] { 9, 0x01, 0x2C }, driver.Ask(0xED, 0x18, 0x55, 2, 9).Data);
            Assert.Equal(new byte[] { 3, 0x03, 0x3E }, driver.Ask(0xED, 0x18, 0x55, 2, 3).Data);
            // Channel 3 reads 0x033E but refuses a set with error 9, and channel 0x0D is refused
            // when read.
            Assert.Equal(9, driver.Ask(0xED, 0x19, 0x55, 2, 3, 0, 1).Error);
            Assert.Equal(9, driver.Ask(0xED, 0x18, 0x55, 2, 0x0D).Error);
            Assert.Equal(new byte[] { 4, 5 }, driver.Ask(0xED, 0x19, 0x53, 2, 4, 5).Data);
            // Descriptor entry 8 carries a version text after its four leading bytes.
            Assert.Equal("ED_SV-Peltier_SR_V01", Encoding.ASCII.GetString(Tail(driver.Ask(0xED, 24, 21, 4, 0, 1, 8).Data, 4)));
        }

        private static Driver Start(Type deviceType)
        {
            int port = Interlocked.Increment(ref s_Port);
            // A null config makes the module rely on its built-in address and command set.
            Driver.Start(deviceType, CZCom_PortType.CZCOM_PORT_CAN, port, null);
            return new Driver(CZCom_PortType.CZCOM_PORT_CAN, port);
        }

        /// <summary>
        /// Returns a new array of first followed by the text's ASCII bytes, which the descriptor
        /// names are compared with.
        /// </summary>
        private static byte[] Concat(byte[] first, string text)
        {
            List<byte> all = new List<byte>(first);
            all.AddRange(Encoding.ASCII.GetBytes(text));
            return all.ToArray();
        }

        /// <summary>
        /// Returns the bytes from index from to the end; GetRange throws if from is beyond the
        /// data's length.
        /// </summary>
        private static byte[] Tail(byte[] data, int from)
        {
            return new List<byte>(data).GetRange(from, data.Length - from).ToArray();
        }
    }
}
