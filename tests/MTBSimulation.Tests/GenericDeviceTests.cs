/*
 * Tests drive simulated CAN29 modules through a Driver, and each started device gets its own CAN
 * port. Each test builds an XML component list, and Start turns that list into a running device
 * for Node on the next free port. The test then queries the device with Ask, which returns an
 * answer whose Data, Text, Class and Error are checked, or with Send, whose result must be empty
 * when the module is expected to stay silent. One theory checks every kind of component a module
 * type holds and its descriptor. A second checks servo ranges, and a fact checks a relay added by
 * hand.
 */
using System;
using System.Text;
using System.Threading;
using CZCANSRVLib;
using Xunit;
using ZENLELIO.MTB.MicControl;
using ZENLELIO.MTB.Simulation;

namespace MTBSimulation.Tests
{
    /// <summary>
    /// The CAN29 modules built from the generic components and the servo modules, each started from its
    /// configuration. Ports: CAN 100 and up, one a test.
    /// </summary>
    public class GenericDeviceTests
    {
        /// <summary>
        /// Module address passed to Driver.Config and used in every query of this class.
        /// </summary>
        private const short Node = 50;
        /// <summary>
        /// Shared by all tests here; Interlocked.Increment hands each started device a distinct
        /// port, so the first one gets 101 even when tests run in parallel.
        /// </summary>
        private static int s_Port = 100;

        /// <summary>
        /// Each row gives the device type, whether it answers descriptor requests, the ids of its
        /// shutters, relays, expanders, DACs and ADCs, and the serial number expected in the
        /// descriptor, or null.
        /// </summary>
        [Theory]
        [InlineData(typeof(MTBRTSimDeviceGeneric), true, new byte[0], new byte[0], new byte[0], new byte[0], new byte[0], null)]
        [InlineData(typeof(MTBRTSimDeviceLaserModuleV), true, new byte[0], new byte[0], new byte[0], new byte[0], new byte[0], null)]
        [InlineData(typeof(MTBRTSimDeviceMainPower), true, new byte[] { 1, 2, 3, 4, 5, 6, 7 }, new byte[0], new byte[0], new byte[0], new byte[] { 0, 1, 2, 3, 48, 49, 50, 0x80 }, null)]
        [InlineData(typeof(MTBRTSimDeviceArgonRemote), true, new byte[0], new byte[] { 1 }, new byte[] { 1, 2, 3 }, new byte[] { 1, 2 }, new byte[] { 1, 2, 3, 4, 5, 0x80 }, null)]
        [InlineData(typeof(MTBRTSimDeviceSafetyControl710), true, new byte[0], new byte[] { 1, 2, 3 }, new byte[] { 1, 2, 3, 4 }, new byte[0], new byte[] { 17, 18, 19, 20, 21, 22, 33, 34, 35, 49, 50, 65, 66 }, "123456890")]
        [InlineData(typeof(MTBRTSimDevicePulseControl), true, new byte[0], new byte[0], new byte[0], new byte[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20, 22, 24, 26, 28, 30, 32, 34, 36, 38, 40, 42, 44, 46, 48, 50, 52, 54, 56, 58, 60, 62, 64 }, new byte[0], null)]
        [InlineData(typeof(MTBRTSimDevice36ChMeta), true, new byte[0], new byte[0], new byte[0], new byte[] { 2 }, new byte[0], null)]
        [InlineData(typeof(MTBRTSimDevice4CHOneWire), false, new byte[0], new byte[0], new byte[0], new byte[0], new byte[] { 0x80, 0x81, 0x82, 0x83, 0x84 }, null)]
        [InlineData(typeof(MTBRTSimDeviceLSM880RoomSensor), false, new byte[0], new byte[0], new byte[0], new byte[0], new byte[] { 0x81 }, null)]
        public void GenericModuleAnswersForEachComponentItHolds(Type deviceType, bool hasDescriptor, byte[] shutters, byte[] relays,
            byte[] expanders, byte[] dacs, byte[] adcs, string serial)
        {
            StringBuilder config = new StringBuilder();
            // Relays and DACs get a range of -100..100, and their id is written as two hex digits,
            // so id 18 becomes CANId="12".
            foreach (byte id in Concat(relays, dacs))
            {
                config.AppendFormat("<Component CANId=\"{0:X2}\"><ADRange Min=\"-100\" Max=\"100\"/></Component>", id);
            }
            foreach (byte id in adcs)
            {
                // Only the last ADC id carries DescriptorId 0300, and the comparison is by value.
                // ADC id 0x80 gets the range 1128..3128, whose midpoint is 2128.
                string descriptorId = id == adcs[adcs.Length - 1] ? " DescriptorId=\"0300\"" : "";
                config.AppendFormat("<HealthStatus CANId=\"{0:X2}\"{1}><ADRange Min=\"{2}\" Max=\"{3}\"/></HealthStatus>", id, descriptorId, 1000 + id, 3000 + id);
            }
            // The XML must be complete before Start, because the device is built from it when it
            // starts.
            Driver driver = Start(deviceType, config.ToString());

            // Every type in this theory reports the same application text for number 2, sub 14.
            Assert.Equal("AT2_ApoTome Sim", driver.Ask(Node, 24, 2, 14).Text);
            foreach (byte id in shutters)
            {
                // A shutter reads its id plus two fixed bytes under sub 1. Setting it to 2 with
                // class 0x19 echoes the id and the value, and a later read shows 2.
                Assert.Equal(new byte[] { id, 0x0B, 0x25 }, driver.Ask(Node, 0x18, 0x52, 1, id).Data);
                Assert.Equal(new byte[] { id, 2 }, driver.Ask(Node, 0x19, 0x52, 2, id, 2).Data);
                Assert.Equal(new byte[] { id, 2 }, driver.Ask(Node, 0x18, 0x52, 2, id).Data);
            }
            foreach (byte id in relays)
            {
                // A relay starts at state 1, and its set is answered with class 9 rather than an
                // echo; the read that follows proves the new state 2 was kept.
                Assert.Equal(new byte[] { id, 1 }, driver.Ask(Node, 0x18, 0x53, 2, id).Data);
                Assert.Equal(9, driver.Ask(Node, 0x19, 0x53, 2, id, 2).Class);
                Assert.Equal(new byte[] { id, 2 }, driver.Ask(Node, 0x18, 0x53, 2, id).Data);
            }
            foreach (byte id in expanders)
            {
                // Sub 0x1F on an expander reads four zero bytes after the id, and sub 1 returns
                // five bytes in all.
                Assert.Equal(new byte[] { id, 0, 0, 0, 0 }, driver.Ask(Node, 0x18, 0x54, 0x1F, id).Data);
                Assert.Equal(5, driver.Ask(Node, 0x18, 0x54, 1, id).Data.Length);
            }
            foreach (byte id in dacs)
            {
                // The DAC starts inside its configured -100..100. The raw bytes 0xFF,0x38 are then
                // written, echoed and read back unchanged.
                short start = MTBTool.ConvertCan29Short(driver.Ask(Node, 0x18, 85, 2, id).Data, 1);
                Assert.InRange(start, -100, 100);
                Assert.Equal(new byte[] { id, 0xFF, 0x38 }, driver.Ask(Node, 0x19, 85, 2, id, 0xFF, 0x38).Data);
                Assert.Equal(new byte[] { id, 0xFF, 0x38 }, driver.Ask(Node, 0x18, 85, 2, id).Data);
            }
            foreach (byte id in adcs)
            {
                // The reading must lie within 100 of the range midpoint 2000+id; for id 0x80 that
                // is 2028..2228.
                Assert.InRange(MTBTool.ConvertCan29Short(driver.Ask(Node, 0x18, 0x56, 0x20, id).Data, 1), 1900 + id, 2100 + id);
            }

            // No row configures id 0x7F, so a shutter or ADC query for it must get no answer at
            // all.
            byte absent = 0x7F;
            Assert.Empty(driver.Send(Node, 0x18, 0x52, 2, absent));
            Assert.Empty(driver.Send(Node, 0x18, 0x56, 0x20, absent));
            if (hasDescriptor)
            {
                // The serial part is a single 0 without a serial, or 1 followed by the ASCII text.
                // For "123456890" that gives 1 and then nine characters.
                byte[] serialAnswer = serial == null ? new byte[] { 0 } : Concat(new byte[] { 1 }, Encoding.ASCII.GetBytes(serial));
                Assert.Equal(Concat(new byte[] { 0, 1, 129 }, serialAnswer), driver.Ask(Node, 24, 21, 4, 0, 1, 129).Data);
                // Only rows with ADCs, whose last ADC carries DescriptorId 0300, expect 3,3 after
                // the echoed request bytes 3,0,0x16; all other rows expect a single 0.
                byte[] adcEntry = adcs.Length == 0 ? new byte[] { 0 } : new byte[] { 3, 3 };
                Assert.Equal(Concat(new byte[] { 3, 0, 0x16 }, adcEntry), driver.Ask(Node, 24, 21, 4, 3, 0, 0x16).Data);
            }
            else
            {
                // Rows marked without a descriptor must stay silent on the same request.
                Assert.Empty(driver.Send(Node, 24, 21, 4, 0, 1, 129));
            }
        }

        /// <summary>
        /// Each row gives the device type, its expected application name, whether a set beyond the
        /// range is refused, its servo ids, and its health ADC ids.
        /// </summary>
        [Theory]
        [InlineData(typeof(MTBRTSimDeviceChanger), "AT2_ApoTome Sim", false, new byte[] { 1, 2 }, new byte[] { 0x80 })]
        [InlineData(typeof(MTBRTSimDeviceBigSwitchSR), "AT2_ApoTome Sim", false, new byte[] { 1 }, new byte[] { 0x80 })]
        [InlineData(typeof(MTBRTSimDeviceEmissionFilterSR), "AT2_ApoTome Sim", false, new byte[] { 1 }, new byte[] { 0x80 })]
        [InlineData(typeof(MTBRTSimDeviceSecondaryBeamSplitter), "AT2_ApoTome Sim", false, new byte[] { 1 }, new byte[] { 0x80 })]
        [InlineData(typeof(MTBRTSimDeviceArgonFilter), "AT2_ApoTome Sim", false, new byte[] { 1 }, new byte[] { 0x80 })]
        [InlineData(typeof(MTBRTSimDeviceMainBeamSplitter), "AT2_ApoTome Sim", false, new byte[] { 1, 2 }, new byte[] { 0x80 })]
        [InlineData(typeof(MTBRTSimDeviceServos), "AT2_ApoTome Sim", true, new byte[] { 1, 2 }, new byte[0])]
        [InlineData(typeof(MTBRTSimDeviceZoomSR), "AT2_ApoTome Sim", true, new byte[] { 1, 2, 3 }, new byte[0])]
        [InlineData(typeof(MTBRTSimDevicePinholeSR), "AT2_ApoTome Sim", true, new byte[] { 1, 2 }, new byte[0])]
        [InlineData(typeof(MTBRTSimDeviceLSM880CoupledServo), "MC-1-2-SM Sim", true, new byte[] { 1, 2 }, new byte[0])]
        [InlineData(typeof(MTBRTSimDeviceCollimator), "AT2_ApoTome Sim", true, new byte[] { 1, 2 }, new byte[] { 0x80 })]
        [InlineData(typeof(MTBRTSimDeviceLSM880Pinhole), "MotorControl", true, new byte[] { 1, 2 }, new byte[] { 1, 2, 0x80 })]
        [InlineData(typeof(MTBRTSimDeviceLSM880PHDiam), "MotorControl", true, new byte[] { 1 }, new byte[0])]
        public void ServoModuleMovesEachServoItHoldsInItsConfiguredRange(Type deviceType, string applName, bool refusesOutOfRange, byte[] servos, byte[] adcs)
        {
            StringBuilder config = new StringBuilder();
            foreach (byte id in servos)
            {
                // Servo id n gets the range 10n..1000n, so id 2 gets 20..2000. The id is written
                // in decimal, which matches hex only because every id is below 10.
                config.AppendFormat("<Component CANId=\"{0}\"><ADRange Min=\"{1}\" Max=\"{2}\"/></Component>", id, 10 * id, 1000 * id);
            }
            foreach (byte id in adcs)
            {
                // Health ADCs span 0..4000, so the check in the last loop expects readings within
                // 200 of the midpoint 2000.
                config.AppendFormat("<HealthStatus CANId=\"{0:X2}\"><ADRange Min=\"0\" Max=\"4000\"/></HealthStatus>", id);
            }
            Driver driver = Start(deviceType, config.ToString());

            Assert.Equal(applName, driver.Ask(Node, 24, 2, 14).Text);
            foreach (byte id in servos)
            {
                // A servo starts at its minimum. Comparing only the low byte works because 10n
                // stays below 256.
                Assert.Equal(new byte[] { id, 0, (byte)(10 * id) }, driver.Ask(Node, 24, 80, 2, id).Data);
                // Sub 8 reports the configured maximum, for example 2000 for id 2.
                Assert.Equal(1000 * id, MTBTool.ConvertCan29UShort(driver.Ask(Node, 24, 80, 8, id).Data, 1));
                Assert.Equal(new byte[] { id, 0x0B, 0x25 }, driver.Ask(Node, 24, 81, 1, id).Data);
                // Setting 200 through number 81 must answer with class 9 and error 0. The value
                // 200 lies inside every configured range (at most 30..3000).
                Received set = driver.Ask(Node, 25, 81, 2, id, 0, 200);
                Assert.Equal(new[] { 9, 0 }, new int[] { set.Class, set.Error });
                // The position reaches 200 some time after the answer, so the read is polled
                // rather than made once.
                Driver.WaitFor(() => driver.Ask(Node, 24, 80, 2, id).Data[2] == 200);

                // 0xFFFF is beyond every configured maximum. Refusing types answer with error 9
                // and stay at 200; the others answer with error 0 and take 0xFFFF.
                Received outOfRange = driver.Ask(Node, 25, 80, 2, id, 0xFF, 0xFF);
                Assert.Equal(refusesOutOfRange ? 9 : 0, outOfRange.Error);
                // The short pause gives a move time to start before the position is read back.
                Thread.Sleep(5);
                Assert.Equal(refusesOutOfRange ? 200 : 0xFFFF, MTBTool.ConvertCan29UShort(driver.Ask(Node, 24, 80, 2, id).Data, 1));
            }
            foreach (byte id in adcs)
            {
                Assert.InRange(MTBTool.ConvertCan29Short(driver.Ask(Node, 0x18, 0x56, 0x20, id).Data, 1), 1800, 2200);
            }
            // Servo 9 is configured in no row, so it gets no answer.
            Assert.Empty(driver.Send(Node, 24, 80, 2, 9));
        }

        [Fact]
        public void RelayGivenItsCanIdAsTextAnswersForThatId()
        {
            // The device is built by hand rather than through Start, so the relay component can be
            // added before InitFromXML reads the config.
            int port = Interlocked.Increment(ref s_Port);
            MTBRTSimDeviceGeneric device = new MTBRTSimDeviceGeneric(CZCom_PortType.CZCOM_PORT_CAN, port, 9600, false, "", 8, 0, 1);
            // The relay's id is given as the text "18".
            device.AddComponent(new MTBRTSimRelaisCommands(device, "18", "2", 1));
            // The XML names CANId 12, which as hex, like the other configs, is 18 again; the query
            // at 18 must answer with state 1.
            device.InitFromXML(Driver.Config(Node, "<Component CANId=\"12\"/>"));
            device.StartSimulation();
            Driver driver = new Driver(CZCom_PortType.CZCOM_PORT_CAN, port);

            Assert.Equal(new byte[] { 18, 1 }, driver.Ask(Node, 0x18, 0x53, 2, 18).Data);
        }

        private static Driver Start(Type deviceType, string components)
        {
            // A Driver on the same port is created only after the device has started.
            int port = Interlocked.Increment(ref s_Port);
            Driver.Start(deviceType, CZCom_PortType.CZCOM_PORT_CAN, port, Driver.Config(Node, components));
            return new Driver(CZCom_PortType.CZCOM_PORT_CAN, port);
        }

        /// <summary>
        /// Returns a new array holding first and then second; neither input is changed.
        /// </summary>
        private static byte[] Concat(byte[] first, byte[] second)
        {
            byte[] all = new byte[first.Length + second.Length];
            first.CopyTo(all, 0);
            second.CopyTo(all, first.Length);
            return all;
        }
    }
}
