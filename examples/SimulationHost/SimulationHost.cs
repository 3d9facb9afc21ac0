// Stand-in for the MTB server, the host program that loads the simulated devices (it can't be had here).
// It does the host's part and no more: creates each device of a configuration by its class name with its
// port values, calls InitFromXML and StartSimulation, and lets a user talk to the devices through the
// CAN server stand-in, one command a line on standard input (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using CZCANSRVLib;
using log4net;
using log4net.Config;

namespace ZENLELIO.MTB.Simulation
{
    /// <summary>
    /// Loads a simulation configuration, starts its devices and sends them the commands typed in.
    /// </summary>
    public static class SimulationHost
    {
        #region Fields

        /// <summary>CAN address the host sends from.</summary>
        private const short HostAddress = 0x10;
        /// <summary>
        /// Process id the host connects each of its ports with and sends with every message.
        /// </summary>
        private const short HostProcID = 1;

        /// <summary>
        /// Host ports keyed "portType:portNumber". Connect creates each one on first use and reuses
        /// it afterwards, so every device and command on one line shares a port and its answer
        /// handler.
        /// </summary>
        private static readonly Dictionary<string, CZComPort> m_Ports = new Dictionary<string, CZComPort>();
        /// <summary>
        /// Count of answers printed. Print raises it with Interlocked, and Execute compares it
        /// before and after a send.
        /// </summary>
        private static int m_Received;

        #endregion

        #region Methods

        /// <summary>
        /// Starts the devices of the configuration args[0] (by default Simulation.xml beside the program),
        /// then reads commands until the end of input.
        /// </summary>
        public static int Main(string[] args)
        {
            // Sets up log4net's basic console configuration for the entry assembly's repository.
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()));
            string path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "Simulation.xml");
            XmlDocument config = new XmlDocument();
            config.Load(path);

            List<IMTBSimDevice> devices = new List<IMTBSimDevice>();
            foreach (XmlNode deviceNode in config.DocumentElement.SelectNodes("Device"))
            {
                // Each Device element under the root is started from its Simulation child, which
                // carries the class and port attributes.
                devices.Add(StartDevice(deviceNode.SelectSingleNode("Simulation")));
            }

            string line;
            // ReadLine returns null at the end of input. Blank lines are skipped, and each command
            // is trimmed first.
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                {
                    Execute(line.Trim());
                }
            }

            // Devices are stopped and disposed in the order they were started, and only after
            // input ends.
            foreach (IMTBSimDevice device in devices)
            {
                device.StopSimulation();
                device.Dispose();
            }
            return 0;
        }

        private static IMTBSimDevice StartDevice(XmlNode node)
        {
            string className = node.Attributes["Class"].Value;
            // Enum.Parse needs the exact, case-sensitive member name. An unknown name throws
            // ArgumentException.
            CZCom_PortType portType = (CZCom_PortType)Enum.Parse(typeof(CZCom_PortType), node.Attributes["PortType"].Value);
            int portNumber = Number(node.Attributes["PortNumber"].Value);
            // The class is looked up in MTBRTSimBase's assembly under the simulation namespace.
            // With throwOnError true, an unknown name throws instead of returning null.
            Type type = typeof(MTBRTSimBase).Assembly.GetType("ZENLELIO.MTB.Simulation." + className, true);
            // The constructor is matched to these eight arguments in order. Missing attributes
            // default to 9600 baud, no handshake, an empty address, 8 data bits, parity 0 and 1
            // stop bit. Handshake is on only for the exact text "true".
            IMTBSimDevice device = (IMTBSimDevice)Activator.CreateInstance(type, portType, portNumber,
                Number(Attribute(node, "BaudRate", "9600")), Attribute(node, "Handshake", "false") == "true", Attribute(node, "IPAddr", ""),
                Number(Attribute(node, "DataBits", "8")), Number(Attribute(node, "Parity", "0")), Number(Attribute(node, "StopBits", "1")));
            device.InitFromXML(node);
            device.StartSimulation();
            // The host opens its own port on the device's line so that the device's answers reach
            // Print.
            Connect(portType, portNumber);

            // Only CAN29 devices have an address to show.
            MTBSimBaseCan29 can29Device = device as MTBSimBaseCan29;
            Console.WriteLine("started {0} on {1} {2}{3}", className, node.Attributes["PortType"].Value, portNumber,
                can29Device == null ? "" : ", address " + can29Device.SimPort.SimAddress);
            return device;
        }

        private static void Execute(string line)
        {
            // Words of a CAN line are port, destination, class, number, subnumber, then data
            // bytes. "can 1 0x20 0x18 0x53 2 5" sends class 0x18, command 0x53, subcommand 2 with
            // data {5} to address 0x20 on CAN port 1.
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int before = m_Received;
            bool sending = false;
            try
            {
                if (words[0] == "can" && words.Length >= 6)
                {
                    byte[] data = new byte[words.Length - 6];
                    for (int i = 0; i < data.Length; i++)
                    {
                        // A checked cast turns a byte above 255 or below 0 into OverflowException,
                        // which is reported as "can't read".
                        data[i] = checked((byte)Number(words[6 + i]));
                    }
                    CZComPort port = Connect(CZCom_PortType.CZCOM_PORT_CAN, Number(words[1]));
                    short destAddr = checked((short)Number(words[2])), cmdClass = checked((short)Number(words[3])), cmdNr = checked((short)Number(words[4])), cmdSubNr = checked((short)Number(words[5]));
                    sending = true;
                    port.SendMsg(destAddr, cmdClass, cmdNr, cmdSubNr, HostProcID, 0, data);
                }
                else if (words[0] == "str" && words.Length >= 3)
                {
                    // Splitting into at most three parts keeps the spaces inside the text. "str 2
                    // GET POS" sends "GET POS".
                    string text = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries)[2];
                    CZComPort port = Connect(CZCom_PortType.CZCom_PortType_RS232, Number(words[1]));
                    sending = true;
                    // A newline is appended as the line terminator, and all header fields are
                    // zero.
                    port.SendMsg(0, 0, 0, 0, HostProcID, 0, Encoding.ASCII.GetBytes(text + "\n"));
                }
                else
                {
                    Console.WriteLine("can't read: {0}", line);
                    return;
                }
            }
            catch (Exception ex) when (!sending && (ex is FormatException || ex is OverflowException))
            {
                Console.WriteLine("can't read: {0}", line);
                return;
            }
            catch (Exception ex)
            {
                Console.WriteLine("the device failed: {0}", ex.Message);
                return;
            }

            // An answer that arrives after this check is still printed, but this line then reports
            // "no answer".
            if (m_Received == before)
            {
                Console.WriteLine("no answer");
            }
        }

        private static CZComPort Connect(CZCom_PortType portType, int portNumber)
        {
            string key = portType + ":" + portNumber;
            CZComPort port;
            if (!m_Ports.TryGetValue(key, out port))
            {
                port = new CZComPort();
                port.SimAddress = HostAddress;
                // Every port type other than CAN is treated as text.
                bool isText = portType != CZCom_PortType.CZCOM_PORT_CAN;
                port.ReceivedMsg += (type, dest, source, cmdClass, cmdNr, cmdSubNr, procId, errorCode, data) =>
                    Print(isText, source, cmdClass, cmdNr, cmdSubNr, procId, errorCode, Convert.IsDBNull(data) ? new byte[0] : (byte[])data);
                // Unlike the devices, the host passes null instead of a baud rate or address.
                port.ConnectSync(HostProcID, portType, portNumber, null);
                m_Ports.Add(key, port);
            }
            return port;
        }

        private static void Print(bool isText, short source, short cmdClass, short cmdNr, short cmdSubNr, short procId, short errorCode, byte[] data)
        {
            Interlocked.Increment(ref m_Received);
            if (isText)
            {
                // Trailing newlines are trimmed, and carriage returns are shown as a visible \r.
                Console.WriteLine("answer: {0}", Encoding.ASCII.GetString(data).TrimEnd('\n').Replace("\r", "\\r"));
            }
            else
            {
                // Data bytes print as spaced hex pairs, so {0x01, 0xAB} becomes "01 AB".
                Console.WriteLine("from {0}: class {1} number {2} subnumber {3} proc {4} error {5} data {6}",
                    source, cmdClass, cmdNr, cmdSubNr, procId, errorCode, BitConverter.ToString(data).Replace('-', ' '));
            }
        }

        private static string Attribute(XmlNode node, string name, string defaultValue)
        {
            XmlAttribute attribute = node.Attributes[name];
            return attribute == null ? defaultValue : attribute.Value;
        }

        private static int Number(string text)
        {
            // A "0x" or "0X" prefix means hex: "0x1F" gives 31, and "0xFFFFFFFF" gives -1. Any
            // other text is parsed as invariant-culture decimal and throws FormatException if it
            // isn't a number.
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? int.Parse(text.Substring(2), NumberStyles.AllowHexSpecifier)
                : int.Parse(text, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
