using System;
using System.Collections.Generic;
using CZCANSRVLib;
using Xunit;
using ZENLELIO.MTB.MicControl;
using ZENLELIO.MTB.Simulation;

namespace MTBSimulation.Tests
{
    /// <summary>
    /// The framework the devices stand on: CAN29 conversion, the bus, BIOS, descriptors, servo, changer, text lines.
    /// Ports: CAN 1 to 9, serial 1.
    /// </summary>
    public class FrameworkTests
    {
        private const CZCom_PortType Can = CZCom_PortType.CZCOM_PORT_CAN;

        [Fact]
        public void Can29DataConvertsBothWaysBigEndian()
        {
            // Each value is written big-endian in its own width: 3 as one byte, -2 as 0xFF 0xFE,
            // the ints as four bytes, and the arrays element by element, 17 bytes in all.
            byte[] data = MTBTool.ConvertCan29Data((byte)3, (short)-2, (ushort)0x1234, 0x01020304, 0xA0B0C0D0u, new byte[] { 9 }, new object[] { (byte)7, (ushort)5 });
            Assert.Equal(new byte[] { 3, 0xFF, 0xFE, 0x12, 0x34, 1, 2, 3, 4, 0xA0, 0xB0, 0xC0, 0xD0, 9, 7, 0, 5 }, data);
            Assert.Equal((short)-2, MTBTool.ConvertCan29Short(data, 1));
            Assert.Equal((ushort)0x1234, MTBTool.ConvertCan29UShort(data, 3));
            Assert.Equal(0xA0B0C0D0u, MTBTool.ConvertCan29ULong(data, 9));
            // an int literal first is the one-byte type, as the modules write ConvertCan29Data(5, (ushort)1)
            Assert.Equal(new byte[] { 5, 0, 1 }, MTBTool.ConvertCan29Data(5, (ushort)1));
            Assert.Throws<ArgumentException>(() => MTBTool.ConvertCan29Data("text"));
        }

        [Fact]
        public void AnswerReachesTheSenderAndNoOtherPort()
        {
            Start<MTBRTSimDeviceGeneric>(1, 40, "");
            Driver driver = new Driver(Can, 1);
            List<short> others = new List<short>();
            // This port is on the same bus at another address, and it must not see an answer
            // addressed to 0x10.
            CZComPort bystander = new CZComPort { SimAddress = 0x11 };
            bystander.ReceivedMsg += (t, d, s, c, n, sub, p, e, data) => others.Add(d);
            bystander.ConnectSync(1, Can, 1, null);
            // Port 2 is a separate bus.
            Driver otherBus = new Driver(Can, 2);

            Received answer = driver.Ask(40, 24, 2, 4);

            Assert.Equal(40, answer.Source);
            Assert.Empty(others);
            Assert.Empty(otherBus.Take());
            // No device has address 41, so nothing comes back.
            Assert.Empty(driver.Send(41, 24, 2, 4));
        }

        [Fact]
        public void BiosAnswersTheIdentificationRead()
        {
            Start<MTBRTSimDeviceGeneric>(3, 40, "");
            Driver driver = new Driver(Can, 3);
            string[] expected = { "X86-Esther", "01.000", "02/16/2010", "AT2_BIOS Sim", "01.001", "02/16/2010", "AT2_ApoTome Sim" };
            short[] subNumbers = { 4, 5, 6, 10, 7, 8, 14 };
            for (int i = 0; i < subNumbers.Length; i++)
            {
                Received answer = driver.Ask(40, 24, 2, subNumbers[i]);
                Assert.Equal(8, answer.Class);
                Assert.Equal(expected[i], answer.Text);
            }
            // Subcommand 9 is outside the BIOS switch, and class 25 is not a read.
            Assert.Empty(driver.Send(40, 24, 2, 9));
            Assert.Empty(driver.Send(40, 25, 2, 4));
        }

        [Fact]
        public void DescriptorReadAnswersFromTheTreeWithSubDescriptorsFromTheConfiguration()
        {
            Start<MTBRTSimDeviceServos>(4, 41, "<Component CANId=\"1\" DescriptorId=\"0110\"/>");
            Driver driver = new Driver(Can, 4);

            // The request is descriptor id 0x0110 followed by an entry index. The answer echoes
            // the request and adds a type byte and a value: entry 0x16 is the byte 3, and entry
            // 0x17 is the ushort 0x0010.
            Assert.Equal(new byte[] { 0x01, 0x10, 0x16, 3, 3 }, driver.Ask(41, 24, 21, 4, 0x01, 0x10, 0x16).Data);
            Assert.Equal(new byte[] { 0x01, 0x10, 0x17, 5, 0, 0x10 }, driver.Ask(41, 24, 21, 4, 0x01, 0x10, 0x17).Data);
            // A missing entry and an unknown descriptor id 0x0120 are both answered with the
            // request and a single 0.
            Assert.Equal(new byte[] { 0x01, 0x10, 0x18, 0 }, driver.Ask(41, 24, 21, 4, 0x01, 0x10, 0x18).Data);
            Assert.Equal(new byte[] { 0x01, 0x20, 0x16, 0 }, driver.Ask(41, 24, 21, 4, 0x01, 0x20, 0x16).Data);
        }

        [Fact]
        public void ServoSetsAndGetsWithinItsRangeAndRefusesOutside()
        {
            Start<MTBRTSimDeviceServos>(5, 42, "<Component CANId=\"1\"><ADRange Min=\"10\" Max=\"500\"/></Component>");
            Driver driver = new Driver(Can, 5);

            Assert.Equal(new byte[] { 1, 0, 10 }, driver.Ask(42, 24, 80, 2, 1).Data);
            // 0x012C is 300. The set is answered at once with no error, and the position is then
            // polled until it arrives.
            Received set = driver.Ask(42, 25, 80, 2, 1, 0x01, 0x2C);
            Assert.Equal(9, set.Class);
            Assert.Equal(0, set.Error);
            Driver.WaitFor(() => MTBTool.ConvertCan29Short(driver.Ask(42, 24, 80, 2, 1).Data, 1) == 300);

            // Command 81 acts like 80. 0x01F5 (501) and 0x0009 (9) lie outside 10 to 500, so both
            // are refused and the position stays at 0x012C.
            Assert.Equal(9, driver.Ask(42, 25, 81, 2, 1, 0x01, 0xF5).Error);
            Assert.Equal(9, driver.Ask(42, 25, 81, 2, 1, 0x00, 0x09).Error);
            Assert.Equal(new byte[] { 1, 0x01, 0x2C }, driver.Ask(42, 24, 80, 2, 1).Data);
            Assert.Equal(new byte[] { 1, 0x01, 0xF4 }, driver.Ask(42, 24, 80, 8, 1).Data);
            // Data led by CAN id 3 addresses no servo of this device.
            Assert.Empty(driver.Send(42, 24, 80, 2, 3));
        }

        [Fact]
        public void ChangerMovesInItsTimeAndRefusesPositionsItHasNot()
        {
            System.Xml.XmlNode config = Driver.Config(43, "<Component CANId=\"3\" DescriptorId=\"0130\"><NumberOfPositions>4</NumberOfPositions><Motorization>1</Motorization></Component>");
            MTBRTSimDeviceGeneric device = new MTBRTSimDeviceGeneric(Can, 6, 9600, false, "", 8, 0, 1);
            // The component is added before InitFromXML so that its configuration, descriptor id
            // 0x0130 included, reaches it.
            device.AddComponent(new MTBRTSimCan29ChangerCommands(device, 3));
            device.InitFromXML(config);
            device.StartSimulation();
            Driver driver = new Driver(Can, 6);

            // Classes 0x19 and 0x18 are 25 and 24. The set of position 4 is echoed as CAN id and
            // position.
            Received set = driver.Ask(43, 0x19, 0x53, 2, 3, 4);
            Assert.Equal(new byte[] { 3, 4 }, set.Data);
            Assert.Equal(0, set.Error);
            // A read right after the set still shows position 1, because the move takes time.
            Assert.Equal(new byte[] { 3, 1 }, driver.Ask(43, 0x18, 0x53, 2, 3).Data);
            Driver.WaitFor(() => driver.Ask(43, 0x18, 0x53, 2, 3).Data[1] == 4);

            // Only positions 1 to 4 exist, so 5 and 0 get error 9.
            Assert.Equal(9, driver.Ask(43, 0x19, 0x53, 2, 3, 5).Error);
            Assert.Equal(9, driver.Ask(43, 0x19, 0x53, 2, 3, 0).Error);
            Assert.Equal(new byte[] { 3, 4 }, driver.Ask(43, 0x18, 0x53, 2, 3).Data);
            Assert.Equal(new byte[] { 0x01, 0x30, 0x17, 5, 0, 0x10 }, driver.Ask(43, 24, 21, 4, 0x01, 0x30, 0x17).Data);
        }

        [Fact]
        public void TextIsSplitIntoCommandsAtTheTerminatorEachHandedOnOnce()
        {
            MTBRTSimBase device = (MTBRTSimBase)Driver.Start(typeof(MTBSimDeviceLaserSpectraMaiTai), CZCom_PortType.CZCom_PortType_RS232, 1, Driver.Config(0, ""));
            Driver driver = new Driver(CZCom_PortType.CZCom_PortType_RS232, 1);

            // Without LF the text is held and nothing is answered.
            Assert.Empty(driver.Send(0, 0, 0, 0, System.Text.Encoding.ASCII.GetBytes("READ:")));
            // The held READ: joins WAV? into one command, WAV:MIN? is the second, and WAV:M is
            // held again, so two answers come back.
            List<Received> answers = driver.Send(0, 0, 0, 0, System.Text.Encoding.ASCII.GetBytes("WAV?\nWAV:MIN?\nWAV:M"));
            Assert.Equal(new[] { "700nm\n", "690.000nm\n" }, answers.ConvertAll(a => a.Text));
            // AX? completes the held text to WAV:MAX?.
            Assert.Equal(new[] { "1040.000nm\n" }, driver.Say("AX?"));

            // a command on which a component throws is gone: the next one gets its own answer
            device.Components.Insert(0, new ThrowingComponent());
            // The exception reaches the sender because the device handles the message on the
            // sender's thread.
            Assert.Throws<FormatException>(() => driver.Say("BOOM"));
            Assert.Equal(new[] { "700nm\n" }, driver.Say("READ:WAV?"));
        }

        private class ThrowingComponent : IMTBSimStringComponent
        {
            /// <summary>
            /// Returning false leaves any other command to the components after this one. Inserted
            /// at index 0, it sees each command first.
            /// </summary>
            public bool ProcessCommand(string cmd, short procID)
            {
                return cmd == "BOOM" ? throw new FormatException(cmd) : false;
            }
        }

        private static void Start<T>(int portNumber, int canNode, string components) where T : IMTBSimDevice
        {
            Driver.Start(typeof(T), Can, portNumber, Driver.Config(canNode, components));
        }
    }
}
