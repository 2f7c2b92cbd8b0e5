namespace ModbusLib
{
    /// <summary>
    /// How a 32-bit value lies in two registers: ABCD high word first, CDAB and BADC low word
    /// first (the device's swapped order has both markers). The values are the markers the device
    /// keeps in its word order registers.
    /// </summary>
    public enum eMbWordOrder
    {
        ABCD = 0xABCD,
        CDAB = 0xCDAB,
        BADC = 0xBADC
    }

    /// <summary>
    /// The word order markers as register values, for comparing with a register read.
    /// </summary>
    public static class eMbWordOrderUShort
    {
        public const ushort BADC = 0xBADC;
        public const ushort ABCD = 0xABCD;
    }
}
