/*
 * Enumerations for the data path: data bus sources, receiver modules, signal routing, test ROM
 * patterns, loopback lengths, packet buffer read modes and packet network endpoints.
 */
namespace HADS
{
    public enum DataBusSources
    {
        DataReceiver,
        SimpleArb,
        DataReceiverViaMemory,
        SimpleArbViaMemory,
    }

    public enum DataReceiverModules
    {
        Main,
        Port0,
        Port1,
    }

    public enum Dif40SignalPathRouting
    {
        Off,
        Passthrough,
        FortyMHzPath,
    }

    public enum SimpleArbRomType
    {
        PRBS,
        Ramp14Bit,
        Ramp15Bit,
        AllZeros,
        AllZerosXor1,
        AllOnes,
        AllOnesXor0,
    }

    public enum LoopbackRequestDataLength
    {
        /// <summary>
        /// These values are codes, not byte counts: EightByte is 4.
        /// </summary>
        OneByte = 1,
        TwoByte = 2,
        FourByte = 3,
        EightByte = 4,
    }

    public enum PacketBufferReadModes
    {
        Read_Next_Packet = 1,
        Read_Current_Packet = 2,
        Read_Buffer = 3,
        Read_Frame_Pointers = 4,
        Reset_Last_Packet_Pointer = 255,
    }

    public enum PacketNetworkEndpoints
    {
        /// <summary>
        /// Endpoints run from 1 to 9; Broadcast is 15, the largest four-bit value.
        /// </summary>
        LAN = 1,
        PSoCD = 2,
        PSoCA = 3,
        ILB = 4,
        USB = 5,
        V6 = 6,
        WBDIF = 7,
        PSoCMA = 8,
        PSoCMD = 9,
        Broadcast = 15,
    }
}
