using System;

namespace FA450_ModBusLib
{
    /// <summary>
    /// Communication between host and computer works with thread.
    /// To avoid a mix of the data we implemented a simple secure communication from both sides with sepamhore.
    /// </summary>
    public class FA450_Modbus_Secured : FA450_ModBus
    {
        #region private members

        /// <summary>
        /// This semaphore is shared with other users of the same master. Every register access of
        /// this class waits on it, so requests from different threads never interleave on the bus.
        /// </summary>
        System.Threading.Semaphore _semaphore;

        #endregion

        /// <summary>
        /// Open FA450 modbus Object
        /// </summary>
        /// <param name="mMaster">NModbus object that are used for communication</param>
        public FA450_Modbus_Secured(NModbus.IModbusMaster mMaster, System.Threading.Semaphore semaphore) : base(mMaster)
        {
            _semaphore = semaphore;
        }


        public override void WriteMultipleRegisters(ushort startAddress, ushort[] data)
        {
            try
            {
                // WaitOne is inside the try, so Release runs in the finally even if the Modbus
                // call throws.
                _semaphore.WaitOne();
                _mMaster.WriteMultipleRegisters(_slaveId, startAddress, data);
            }
            finally
            {
                _semaphore.Release();
            }
        }



        public override ushort[] ReadHoldingRegisters(ushort startAddress, ushort num)
        {
            try
            {
                _semaphore.WaitOne();
                // The returned array is taken before the finally releases the semaphore.
                return _mMaster.ReadHoldingRegisters(_slaveId, startAddress, num);
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
