using System;
using System.Collections.Generic;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Conversion of values to and from the bytes of a CAN29 message (big-endian).
    /// </summary>
    public static class MTBTool
    {
        #region Types

        /// <summary>
        /// Type byte that precedes a descriptor entry's value.
        /// </summary>
        public enum Descriptor_Type
        {
            /// <summary>ASCII text.</summary>
            STRING = 1,
            /// <summary>One byte.</summary>
            BYTE = 3,
            /// <summary>Two bytes.</summary>
            INT = 5,
            /// <summary>Four bytes.</summary>
            DATE = 7
        }

        #endregion

        #region Methods

        /// <summary>
        /// A type byte followed by the bytes of the values.
        /// </summary>
        public static byte[] ConvertCan29Data(byte type, params object[] data)
        {
            return ConvertCan29Data(new object[] { type, data });
        }

        /// <summary>
        /// The bytes of the values: a byte as one, short and ushort as two, int and uint as four,
        /// a byte[] as it is and an object[] element by element.
        /// </summary>
        public static byte[] ConvertCan29Data(params object[] data)
        {
            List<byte> bytes = new List<byte>();
            foreach (object value in data)
            {
                Append(bytes, value);
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// The unsigned 16-bit value at offset.
        /// </summary>
        public static ushort ConvertCan29UShort(byte[] data, int offset)
        {
            return (ushort)((data[offset] << 8) | data[offset + 1]);
        }

        /// <summary>
        /// The signed 16-bit value at offset.
        /// </summary>
        public static short ConvertCan29Short(byte[] data, int offset)
        {
            return (short)ConvertCan29UShort(data, offset);
        }

        /// <summary>
        /// The unsigned 32-bit value at offset.
        /// </summary>
        public static uint ConvertCan29ULong(byte[] data, int offset)
        {
            return ((uint)ConvertCan29UShort(data, offset) << 16) | ConvertCan29UShort(data, offset + 2);
        }

        private static void Append(List<byte> bytes, object value)
        {
            if (value is byte[])
            {
                bytes.AddRange((byte[])value);
            }
            else if (value is object[])
            {
                foreach (object element in (object[])value)
                {
                    Append(bytes, element);
                }
            }
            else if (value is byte)
            {
                bytes.Add((byte)value);
            }
            else if (value is short || value is ushort)
            {
                int number = Convert.ToInt32(value);
                bytes.Add((byte)(number >> 8));
                bytes.Add((byte)number);
            }
            else if (value is int || value is uint)
            {
                long number = Convert.ToInt64(value);
                bytes.Add((byte)(number >> 24));
                bytes.Add((byte)(number >> 16));
                bytes.Add((byte)(number >> 8));
                bytes.Add((byte)number);
            }
            else
            {
                throw new ArgumentException("No CAN29 conversion for " + value);
            }
        }

        #endregion
    }
}
