using System;

using Agilent.Physics;
using Agilent.Physics.Logging;

namespace HADS
{
    /// <summary>
    /// Handles the conversion and byte swapping/reversing between double or float variable values
    /// and EEPROM data
    /// </summary>
    public static class EepromConverter
    {
        public enum EepromDataType
        {
            /// <summary>
            /// The names give the raw EEPROM word width: 64 bits holds a double, 32 bits holds a
            /// float.
            /// </summary>
            UInt64, // double
            UInt32  // float
        }

        /// <summary>
        /// Converts a double or float cal constant to EEPROM data
        /// </summary>
        /// <param name="value">double or float to be converted</param>
        /// <param name="toType">EEPROM data type the value is to be converted to (Uint64 or Uint32)</param>
        /// <returns>byte converted double</returns>
        static public object ConvertCalDataToEepromData(double value,
                                                        EepromDataType toType = EepromDataType.UInt64)
        {
            object returnValue = null;

            switch (toType)
            {
                case EepromDataType.UInt64:
                    {
                        LogicalMeasHW.DoubleToInt64 doubleToInt64 = new LogicalMeasHW.DoubleToInt64();
                        LogicalMeasHW.Int64ToUInt64 int64ToUint64 = new LogicalMeasHW.Int64ToUInt64();
                        
                        doubleToInt64.DoubleField = value;
                        // The IEEE bits are reinterpreted through LogicalMeasHW helper types and
                        // stored big-endian. On a little-endian host, 1.0 (0x3FF0000000000000)
                        // becomes 0x000000000000F03F.
                        int64ToUint64.Int64Field = System.Net.IPAddress.HostToNetworkOrder(doubleToInt64.Int64Field);
                        
                        returnValue = int64ToUint64.UInt64Field;
                        break;
                    }
                   
                case EepromDataType.UInt32:
                    {
                        LogicalMeasHW.FloatToInt32 floatToInt32 = new LogicalMeasHW.FloatToInt32();
                        LogicalMeasHW.Int32ToUInt32 int32Touint32 = new LogicalMeasHW.Int32ToUInt32();

                        // Narrowing to float may lose precision before the bits are stored.
                        floatToInt32.FloatField = (float)value;
                        int32Touint32.Int32Field = System.Net.IPAddress.HostToNetworkOrder(floatToInt32.Int32Field);

                        returnValue = int32Touint32.UInt32Field;
                        break;
                    }
            }
            // The result is boxed as UInt64 or UInt32 according to toType. Callers must unbox to
            // the matching type.
            return returnValue;
        }

        /// <summary>
        /// Converts EEPROM data to a double cal constant
        /// </summary>
        /// <param name="value">unsigned 64 bit EEPROM data value</param>
        /// <returns>double calibration constant</returns>
        static public double ConvertEepromDataToCalData(UInt64 value)
        {
            LogicalMeasHW.DoubleToInt64 doubleToInt64 = new LogicalMeasHW.DoubleToInt64();
            LogicalMeasHW.Int64ToUInt64 int64ToUint64 = new LogicalMeasHW.Int64ToUInt64();

            int64ToUint64.UInt64Field = value;
            // Exact inverse of the UInt64 path: swap back to host order, then reinterpret the bits
            // as a double.
            doubleToInt64.Int64Field = System.Net.IPAddress.NetworkToHostOrder(int64ToUint64.Int64Field);

            return doubleToInt64.DoubleField;
        }

        /// <summary>
        /// Converts EEPROM data to a float cal constant
        /// </summary>
        /// <param name="value">unsigned 32 bit EEPROM data value</param>
        /// <returns>float calibration constant</returns>
        static public float ConvertEepromDataToCalData(UInt32 value)
        {
            LogicalMeasHW.FloatToInt32 floatToInt32 = new LogicalMeasHW.FloatToInt32();
            LogicalMeasHW.Int32ToUInt32 int32ToUint32 = new LogicalMeasHW.Int32ToUInt32();

            int32ToUint32.UInt32Field = value; 
            // Exact inverse of the UInt32 path.
            floatToInt32.Int32Field = System.Net.IPAddress.NetworkToHostOrder(int32ToUint32.Int32Field);
            
            return floatToInt32.FloatField;
        }
    }
}
