/*
 * Holds serial-port settings as plain get/set properties; the constructor calls Init to fill in
 * the fixed defaults, and calling Init again later resets every property to those same values.
 */
namespace FA450_ModBusLib
{
    public class Rs485Setting
    {
        public byte ID { get; set; }
        public byte Baud { get; set; }
        public byte Stop { get; set; }
        public byte Par { get; set; }
        public bool Enable { get; set; }
        public ushort WordOrder { get; set; }
        public Rs485Setting()
        {
            Init();
        }

        public void Init()
        {
            ID = 1;
            Baud = 4;
            Stop = 0;
            Par = 1;
            Enable = true;
            WordOrder = ModbusLib.eMbWordOrderUShort.ABCD;
        }
    }
}
