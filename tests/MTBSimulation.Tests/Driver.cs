using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Xml;
using CZCANSRVLib;
using ZENLELIO.MTB.Simulation;

namespace MTBSimulation.Tests
{
    /// <summary>
    /// A message that the driver received.
    /// </summary>
    public class Received
    {
        public short Source, Class, Number, SubNumber, ProcId, Error;
        public byte[] Data;

        /// <summary>
        /// Data is never null here, so Text gives an empty string for a message without bytes.
        /// </summary>
        public string Text
        {
            get { return Encoding.ASCII.GetString(Data); }
        }
    }

    /// <summary>
    /// Talks to the simulated devices as a driver does: through a port of the CAN server stand-in.
    /// </summary>
    public class Driver
    {
        public const short Address = 0x10;

        private readonly CZComPort m_Port = new CZComPort();
        private readonly List<Received> m_Received = new List<Received>();

        public Driver(CZCom_PortType portType, int portNumber)
        {
            m_Port.SimAddress = Address;
            // The port raises this on whatever thread sends, so the list is locked against Take.
            m_Port.ReceivedMsg += (type, dest, source, cls, nr, sub, procId, error, data) =>
            {
                lock (m_Received)
                {
                    m_Received.Add(new Received
                    {
                        Source = source, Class = cls, Number = nr, SubNumber = sub, ProcId = procId, Error = error,
                        Data = Convert.IsDBNull(data) ? new byte[0] : (byte[])data
                    });
                }
            };
            m_Port.ConnectSync(1, portType, portNumber, null);
        }

        /// <summary>
        /// All messages received so far, then forgets them.
        /// </summary>
        public List<Received> Take()
        {
            lock (m_Received)
            {
                List<Received> all = new List<Received>(m_Received);
                m_Received.Clear();
                return all;
            }
        }

        /// <summary>
        /// Sends a CAN29 message and returns what came back.
        /// </summary>
        public List<Received> Send(short dest, short cmdClass, short cmdNr, short cmdSubNr, params byte[] data)
        {
            // Messages left over from earlier are dropped first, so only what arrives while
            // SendMsg runs is returned; answers a device sends later are not.
            Take();
            // Every message goes out with process id 7 and error code 0.
            m_Port.SendMsg(dest, cmdClass, cmdNr, cmdSubNr, 7, 0, data);
            return Take();
        }

        /// <summary>
        /// Sends a CAN29 message that must be answered once, and returns the answer.
        /// </summary>
        public Received Ask(short dest, short cmdClass, short cmdNr, short cmdSubNr, params byte[] data)
        {
            // Fails the test when no answer comes back, or more than one.
            return Xunit.Assert.Single(Send(dest, cmdClass, cmdNr, cmdSubNr, data));
        }

        /// <summary>
        /// Sends a line of text with LF and returns the lines that came back.
        /// </summary>
        public List<string> Say(string text)
        {
            List<string> lines = new List<string>();
            // Text goes to address 0 with command numbers 0, and each received message counts as
            // one line.
            foreach (Received answer in Send(0, 0, 0, 0, Encoding.ASCII.GetBytes(text + "\n")))
            {
                lines.Add(answer.Text);
            }
            return lines;
        }

        /// <summary>
        /// Polls until condition holds, against a generous deadline.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                // After 30 seconds this assertion fails the test; between polls it sleeps 20 ms.
                Xunit.Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "condition not reached in time");
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// The Simulation element of a device's configuration as the simulation host reads it.
        /// </summary>
        public static XmlNode Config(int canNode, string components)
        {
            XmlDocument doc = new XmlDocument();
            // Components follow Simulation as siblings under Device, which holds CanNode; only the
            // Simulation element is returned.
            doc.LoadXml("<Device CanNode=\"" + canNode + "\"><Simulation/>" + components + "</Device>");
            return doc.DocumentElement.FirstChild;
        }

        /// <summary>
        /// Creates a device as the host does, initializes it from its configuration and starts it.
        /// </summary>
        public static IMTBSimDevice Start(Type deviceType, CZCom_PortType portType, int portNumber, XmlNode config)
        {
            // Arguments are in the constructor's order, as in the direct call in the changer test:
            // port type and number, baud 9600, no handshake, an empty string, 8 data bits, parity
            // 0 and 1 stop bit.
            IMTBSimDevice device = (IMTBSimDevice)Activator.CreateInstance(deviceType, portType, portNumber, 9600, false, "", 8, 0, 1);
            device.InitFromXML(config);
            device.StartSimulation();
            return device;
        }
    }
}
