using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using HumCalibration;
using ModbusLib;
using NModbus;
using NModbus.Data;

namespace FA450_ModBusLib
{
    /// <summary>
    /// FA450 ModBusRTU driver. 
    /// Provies support for ModBusRTU Master driver and a higher level interface for typical FA450 Operations.
    /// </summary> 
    public class FA450_ModBus : CS_Modbus
    {
        public FA450_ModBus()
        {
        }

        /// <summary>
        /// Create modbus object.
        /// </summary>    
        public FA450_ModBus(IModbusMaster mMaster) : base(mMaster, 0)
        {
        }
 
        public const int MB_RTU_WRITE_TO = 1000;
        public const int MB_RTU_READ_TO =  1000;
  

     

/// <summary>
/// FA450 Registers and constants
/// </summary>

#region FA450Registers
        public const ushort MOD_ADR_ACTUAL_DATA =      1000; //To many Registers, blocksize is 28
        public const ushort MOD_ADR_TEMP_C =           1000;
        public const ushort MOD_ADR_TEMP_F =           1002;
        public const ushort MOD_ADR_RELHUM =           1004;
        public const ushort MOD_ADR_FP =               1006;
        /// <summary>
        /// DP and FP share a single register, so getDewP and getFrostP return the same value.
        /// </summary>
        public const ushort MOD_ADR_DP =               1006;
        public const ushort MOD_ADR_DEVSTAT =          1100;  //Not functional right now

        public const ushort MOD_ADR_MODBUS_SETTING =   2000;
        public const ushort MOD_ADR_MODBUS_WORDORDER = 2004;
        public const ushort MOD_ADR_ANA_SET =          2006;
        public const ushort MOD_ADR_SYS_PRES_SET =     2012;
        public const ushort MOD_ADR_ONEPC_VAL =        2018;
        public const ushort MOD_ADR_ONEPC_DAT =        2020; //Not implemented in PSW   
        public const ushort MOD_ADR_LOCATION =         2024; //Max 16 Bytes 
        public const ushort MOD_ADR_NEXTCAL_DATE =     2032;
        public const ushort MOD_ADR_NEXTCAL_RT =       2034;
        public const ushort MOD_ADR_INTERNAL_PRES = 	   2036; 
        public const ushort MOD_ADR_DISPSET =          2060;
        public const ushort MOD_ADR_LANGUAGE =         2064;
        public const ushort MOD_ADR_ALARMSET  =        2070;
        public const ushort MOD_ADR_UNITSET   =        2080;
        public const ushort MOD_ADR_REMOTE_CONNECTION_MODE = 2090;  // e.g.  MBT Check3
        public const ushort MOD_ADR_RESET_FACTORY   =  2112; //Loads the factory settings.
        public const ushort MOD_ADR_ONEPC_DATE =       2450;
        public const ushort MOD_ADR_ONEPC_DATE1 =      2452;
        public const ushort MOD_ADR_MODBUS_MBWORDSWAPACT = 2499;
        public const ushort MOD_ADR_MBUS_DAT =         3000; //BlockSize is 10 
        public const ushort MOD_ADR_MBUS_VAL =         3010;
        public const ushort MOD_ADR_ETH_DHCP =         3200;
        public const ushort MOD_ADR_ETH_Mac_0  =       3202;  //Lower UI of MAc is write protected
        public const ushort MOD_ADR_ETH_Mac_1  =       3204;  //Used for Mac setting
        public const ushort MOD_ADR_ETH_Mac_0_wr=      60040;  
        public const ushort MOD_ADR_ETH_Mac_1_wr=      60044;  
        public const ushort MOD_ADR_ETH_IP    =        3206;
        public const ushort MOD_ADR_ETH_Mask  =        3208;
        public const ushort MOD_ADR_ETH_Gateway =      3210;
        public const ushort MOD_ADR_ETH_Dns   =        3212;
        public const ushort MOD_ADR_ETH_HostName =     3214;//Blocksize 16 
        public const ushort MOD_ADR_ETH_MBTCPUI =      3222;
        public const ushort MOD_ADR_ETH_MBTCPPort =    3224;
        public const ushort MOD_ADR_ETH_MBTCORDER =    3226;  //Wordorder: 0xABAB or 0xBABA
        public const ushort MOD_ADR_ETH_MBTCPTIMEOUT = 3228;
        public const ushort MOD_ADR_ETH_STORE =        3298; //0xFF00 Reload last settings, 0xFFFF load factory defaults, 0xFFEE Reload stored settings, 0xFF80 Apply loades settings after ip reset.
        public const ushort MOD_ADR_ACTUAL_IP_SETTINGS = 3300;
        public const ushort MOD_ADR_ETH_IP_ACTUAL =    3306;
        public const ushort MOD_ADR_PROFI_DAT =        3400;
        public const ushort MOD_ADR_PROFI_VAL =        3402;
     /// Production Settings
        public const ushort MOD_ADR_CAL_DATE =         10;    // D-Day of calibration.
        public const ushort MOD_ADR_CAL_DATE_PROD =    60020; // D-Day of calibration Production.
		
        public const ushort MOD_ADR_PART_NUM =         12;    // Partnumber of device. eg 3020-154-g12
        public const ushort MOD_ADR_PART_NUM_PROD =    60024; // Partnumber of device Production.
            
        public const ushort MOD_ADR_RTCOUNT =          14;    // Runtime of device
        public const ushort MOD_ADR_RTCOUNT_PROD =     60028; // Runtime of device Production
        public const ushort MOD_ADR_CODESIG_APP_PROD = 60032; // Code Signature Application Production
     
        public const ushort MOD_ADR_ATEXNUM =          18;    // Optional ATEX approval No. eg. Zulassungsstelle
        public const ushort MOD_ADR_ATEXNUM_PROD =     60036; // Optional ATEX approval No. Production.
  
   
        public const ushort MOD_ADR_OPTIONBOARD =      28;      

///  Analog Output Registers

        public const ushort MOD_ADR_AnalogState =                60500;
        public const ushort MOD_ADR_AnalogCurrentTest =          60504;
        public const ushort MOD_ADR_AnalogCalLowVal =            60508;
        public const ushort MOD_ADR_AnalogCalHighVal =           60512;
        public const ushort MOD_ADR_AnalogCalLowValCh2 =         60516;
        public const ushort MOD_ADR_AnalogCalHighValCh2 =         60518;
        public const ushort MOD_ADR_MB_TIMEOUT =                 60514;

        public const ushort MOD_ADR_AnalogCalibration =          62100;
        public const ushort MOD_ADR_AnalogTest  =                62102;
        public const ushort MOD_ADR_AnalogQuit  =                62104;
        public const ushort MOD_ADR_AnalogTimeOut =              62106;
        public const ushort MOD_ADR_AnalogSetCalVal  =           62108;

/// Basic Calibration Registers

        public const ushort MOD_ADR_RAW_ACTUAL_DATA =          61000;
        public const ushort MOD_ADR_CNTR =                     61000;
        public const ushort MOD_ADR_FREQR     =                61002;
        public const ushort MOD_ADR_CNTS      =                61004;
        public const ushort MOD_ADR_FREQS=                     61006;
        public const ushort MOD_ADR_CNTM=                      61008;
        public const ushort MOD_ADR_ACTAUTOCALOFFSET =         61022;
        public const ushort MOD_ADR_CAPRAT =                   61024;
        public const ushort MOD_ADR_TEMP_RAW =                 61026;
        public const ushort MOD_ADR_ACTAUTOCALTEMERATURE =     61030;
        public const ushort MOD_ADR_PRESSURE_RAW =             61036;
   


        public const ushort MOD_ADR_CALVAL =                   62000; //Blocksize 21
        public const ushort MOD_ADR_CALTEMPVAL =               62004; //Blocksize 14
        public const ushort MOD_ADR_BOUNDARY =                 62006; //Blocksize 16
        public const ushort MOD_ADR_STDOFFSET =                62008; //Blocksize  9
        public const ushort MOD_ADR_AMBTEMPOFFSET =            62010; //Blocksize  2
        public const ushort MOD_ADR_LINEAR_COEF =              62012; 
        public const ushort MOD_ADR_ONEPOINTCALIB =            62014; //Blocksize 11
        public const ushort MOD_ADR_BOUNDARY_EXT =             62016; //Blocksize  2
        public const ushort MOD_ADR_AUTOCALOFFSET =            62018; //Blocksize  4 
        public const ushort MOD_ADR_AUTOTEMPCOMP =             62020; //Blocksize  9
        public const ushort MOD_ADR_AUTOTEMPCOMPSTABILITY =    62022; //Blocksize  4
        public const ushort MOD_ADR_INPUTFILTERGRADE =         62500; //Blocksize 12
        public const ushort MOD_ADR_RELAIS =                   62700;
        public const ushort MOD_ADR_RELAIS_CK =                62701;
        public const ushort MOD_ADR_DISP_TEST =                62710;
        public const ushort MOD_ADR_Touch =                    62711;
        

        public const ushort MOD_ADR_IOL_VENDORID =             59000; /* R   unsigned int Bytes: 4 */
        public const ushort MOD_ADR_IOL_DEVICEID =             59002; /* R   unsigned int Bytes: 4 */
        public const ushort MOD_ADR_IOL_VENDORNAME =           59004; /* R/W ASCII string (NULL terminated) Bytes: 64 */
        public const ushort MOD_ADR_IOL_VENDORNAMESIZE =       32;
        public const ushort MOD_ADR_IOL_VENDORTEXT =           59036; /* R/W ASCII string (NULL terminated) Bytes: 64  & defaults: ""*/
        public const ushort MOD_ADR_IOL_VENDORTEXTSIZE =       32;
        public const ushort MOD_ADR_IOL_PRODUCTNAME =          59068; /* R/W ASCII string (NULL terminated) Bytes: 64  & defaults: "Humidity Master"*/
        public const ushort MOD_ADR_IOL_PRODUCTNAMESIZE =      32;
        public const ushort MOD_ADR_IOL_PRODUCTID =            59100; /* R/W ASCII string (NULL terminated) Bytes: 64 */
        public const ushort MOD_ADR_IOL_PRODUCTIDSIZE =        32;
        public const ushort MOD_ADR_IOL_PRODUCTTEXT =          59132; /* R/W ASCII string (NULL terminated) Bytes: 64  & defaults: "Humidity transmitter"*/
        public const ushort MOD_ADR_IOL_PRODUCTTEXTSIZE =      32;
        public const ushort MOD_ADR_IOL_PRODUCTURI =           59164; /* R/W ASCII string (NULL terminated) Bytes: 100 */
        public const ushort MOD_ADR_IOL_PRODUCTURISIZE =       50;
        public const ushort MOD_ADR_IOL_DEFAULTS =             59214; /* R/W Load default settings for IO-Link Paraeters Bytes: 2  & defaults: FF00 */
        #endregion FA450Registers
        #region FA450Functions
    ///<summary>
    /// Read string from holding registers with index  MOD_ADR_PART_NUM;
    /// </summary>
    public string getPartNum()
    {
      // The part number is stored as a U32 and shown zero-padded to 8 digits, so 1234 reads as
      // "00001234".
      return getU32(MOD_ADR_PART_NUM).ToString("D8");
    } 
    ///<summary>
    /// Write string to holding registers with index  MOD_ADR_PART_NUM;
    /// </summary>
     public void setPartNum(string pnum)  
     {
      // The string must parse as an Int32, otherwise Convert.ToInt32 throws. The value is written
      // to the production register, not to MOD_ADR_PART_NUM.
      writeSecureRegister(MOD_ADR_PART_NUM_PROD,(ulong)Convert.ToInt32(pnum));

     }
    ///<summary>
    /// Read string from holding registers with index  MOD_ADR_ATEXNUM;
    /// </summary> 
    public uint getAtexNum()
    {
      return getU32(MOD_ADR_ATEXNUM );
     
    } 
    ///<summary>
    /// Write string to holding registers with index  MOD_ADR_ATEXNUM;
    /// </summary> 
    public void setAtexNum(uint  pnum)  
    {
      writeSecureRegister(MOD_ADR_ATEXNUM_PROD, pnum);

    }
    ///<summary>
    /// Sets the last calibration target date with index  MOD_ADR_CAL_DATE;
    /// </summary>
    /// <param name="date">DateTime</param>
    public void setCalDate(DateTime date)
    {   
        // The write goes to the production register, while getCalDate reads MOD_ADR_CAL_DATE.
        writeSecureRegister(MOD_ADR_CAL_DATE_PROD, ToUnixtime(date));
    }

    ///<summary>
    /// Read the last calibration date with index  MOD_ADR_CAL_DATE;
    /// </summary>
    public DateTime getCalDate()
    {
      return ToCSharpTime(getU32(MOD_ADR_CAL_DATE));
    }

    ///<summary>
    /// Sets the the next due calibration date with index  MOD_ADR_NEXTCAL_DATE;
    /// </summary>
    /// <param name="date">DateTime</param>
    public void setNextCalDate(DateTime date)
    {
      
      // Dates are stored on the device as a 32-bit Unix time.
      this.setU32(MOD_ADR_NEXTCAL_DATE, (uint)ToUnixtime(date)); 
    }
    ///<summary>
    /// Read next due calibration date with index  MOD_ADR_NEXTCAL_DATE;
    /// </summary>
    public DateTime getNextCalDate() 
    {
      return ToCSharpTime(getU32(MOD_ADR_NEXTCAL_DATE));
    }
    ///<summary>
    /// Sets the the next due calibration runtime with index  MOD_ADR_NEXTCAL_RT;
    /// </summary>
    /// <param name="NextDate">DateTime</param>
    public void setNextCalDateRT(DateTime NextDate,DateTime now)
    {
      TimeSpan diff = NextDate-now;
      UInt64 rtc;
      rtc=getRTCountRaw();
      // The next-calibration runtime is the current runtime counter plus the seconds from now
      // until NextDate. If NextDate is earlier than now, the negative seconds value makes
      // Convert.ToUInt64 throw.
      rtc=rtc+Convert.ToUInt64(diff.TotalSeconds);
      this.setU32(MOD_ADR_NEXTCAL_RT, (uint)rtc); 
    }
    ///<summary>
    /// Read Option Registers;
    /// </summary>
     public uint getOption()
     {
      return getU32(MOD_ADR_OPTIONBOARD);
     }
    ///<summary>
    /// Read Temperature value
    /// MOD_ADR_TEMP_C;MOD_ADR_TEMP_F
    ///</summary>
    public float getTemp() 
    {
      return getFloat(MOD_ADR_TEMP_C);

      } 
   ///<summary>
    /// Capacitor Ratio
    /// MOD_ADR_CAPRAT;
    ///</summary>
    public float getCapRatio() 
    {
      return getFloat(MOD_ADR_CAPRAT);
    }      
    ///<summary>
    /// Humidity Value
    /// MOD_ADR_RELHUM;
    ///</summary>
    public float getRelHum() 
    {
      return getFloat(MOD_ADR_RELHUM);
    }      
    ///<summary>
    /// Dewpoint Value in degC MOD_ADR_DP;
    ///</summary>
    public float getDewP() 
    {
      return getFloat(MOD_ADR_DP);
    }  
    ///<summary>
    /// Frostpoint Value in degC MOD_ADR_FP;
    ///</summary>
    public float getFrostP() 
    {
      return getFloat(MOD_ADR_FP);
    }  
    ///<summary>
    /// Actual Autocal Offset
    /// MOD_ADR_ACTAUTOCALOFFSET;MOD_ADR_ACTAUTOCALTEMERATURE
    ///</summary>
    public AutoCal getActAutoCalOffset() 
    {
        AutoCal autocal = new AutoCal();

       autocal.Offset = getFloat(MOD_ADR_ACTAUTOCALOFFSET);
       autocal.Temperature = getFloat(MOD_ADR_ACTAUTOCALTEMERATURE);      
        
       return autocal;
    }
    ///<summary>
    /// Sets the the AUTO Calibration Offset with index MOD_ADR_AUTOCALOFFSET;
    /// <param name="dat">struct AutoCal</param>
    ///</summary>

    public void setAutcalOffset(AutoCal dat) 
    {
        
        int idx=0;
        ushort[] b=new ushort[4];
        WrFloat(ref b,ref idx,dat.Temperature);
        WrFloat(ref b,ref idx,dat.Offset);
        WriteMultipleRegisters(MOD_ADR_AUTOCALOFFSET, b);
    }
    ///<summary>
    /// Reads actual Data
    /// MOD_ADR_ACTUAL_DATA
    ///</summary>
    public ActualData getActualData()
    {
      int idx=0;
      ActualData actdat=new ActualData(); 
      // 28 registers hold 14 floats, two registers each, in the order listed below.
      ushort[] buffer=ReadHoldingRegisters(MOD_ADR_ACTUAL_DATA, 28);//0-27

      
      actdat.Temp =RdFloat(buffer, ref idx);//0
      actdat.TempFahren = RdFloat(buffer, ref idx);//2
      actdat.RelHum = RdFloat(buffer, ref idx);//4
      actdat.DewPoint = RdFloat(buffer, ref idx);//6 
      actdat.DewPointFahren = RdFloat(buffer, ref idx);//8
      actdat.AbsHum = RdFloat(buffer, ref idx);//10
      actdat.AbsHumMg = RdFloat(buffer, ref idx);//12
      actdat.HumGrade = RdFloat(buffer, ref idx);//14
      actdat.VapRatio = RdFloat(buffer, ref idx);//16
      actdat.SatPres = RdFloat(buffer, ref idx);//18
      actdat.PartPres = RdFloat(buffer, ref idx);//20
      actdat.AtmDP = RdFloat(buffer, ref idx);//22
      actdat.AtmDpFahren = RdFloat(buffer, ref idx);//24
      actdat.Pressure = RdFloat(buffer, ref idx);//26
     
      return actdat;
    }
  ///<summary>
    /// Runtime counter MOD_ADR_RTCOUNT;
    ///</summary>
    public string getRTCount()
    {
      ulong rtc;     
      rtc= getU32(MOD_ADR_RTCOUNT);
      // Formats runtime seconds as days, hours, minutes and seconds. For example, 90061 s gives
      // "1d 1h 1m 1s".
      return ((int)(rtc/86400)).ToString()+"d "+ ((int)((rtc/3600)%24)).ToString()+"h " + ((int)((rtc/60)%60)).ToString()+"m " + ((int)(rtc%60)).ToString()+"s"; 
    } 
    ///<summary>
    /// Runtime counter MOD_ADR_RTCOUNT;
    ///</summary>
    public uint getRTCountRaw()
    {
      return getU32(MOD_ADR_RTCOUNT);
    } 
    /// <summary>
    /// Reset the Runtime counter
    /// </summary>
    /// <returns></returns>
    public void ResetRTCount()
    {
        writeSecureRegister(MOD_ADR_RTCOUNT_PROD, 0);
    } 
     /// <summary>
     /// Reads out device status. This function is not functional.
     /// needs to be fixed in the firmware.
     /// </summary>
     /// <returns></returns>
     public uint getDeviceState()
    {
   
      return getU32(MOD_ADR_DEVSTAT);      
    } 
     
     
    /// <summary>
    /// Reads raw MOD_ADR_TEMPRAW
    /// </summary>
    /// <returns></returns>
    public float getTempRaw() 
    {
      
      return getFloat(MOD_ADR_TEMP_RAW);// 61026
      
    } 
    /// <summary>
    /// Reads raw MOD_ADR_CNTS
    /// </summary>
    /// <returns></returns>
    public uint getCntS() 
    {
         
      return getU32(MOD_ADR_CNTS);      
    } 
    /// <summary>
    /// Reads raw MOD_ADR_CNTR
    /// </summary>
    /// <returns></returns>
    public uint getCntR() 
    {
      return getU32(MOD_ADR_CNTR);
    }
    /// <summary>
    /// Reads raw MOD_ADR_CNTS
    /// </summary>
    /// <returns></returns>
    public CntRs getCntRS()
    {
      CntRs cnt;
      cnt = new CntRs();
      int idx=0;
      // Six registers cover CntR, FreqR and CntS. The idx += 2 below skips the FreqR float.
      ushort[] buffer= ReadHoldingRegisters(MOD_ADR_CNTR, 6);
      cnt.CntR = RdU32(buffer,ref idx);
      idx += 2;
      cnt.CntS = RdU32(buffer,ref idx);
      return cnt;
    }
    /// <summary>
    /// Reads raw MOD_ADR_CNTM
    /// </summary>
    /// <returns></returns>
    public uint getCntM() 
    {
      return getU32(MOD_ADR_CNTM);
    }  
    /// <summary>
    /// Reads all the Raw registers from MOD_ADR_RAW_ACTUAL_DATA
    /// </summary>
    /// <returns></returns>
    public RawActualData getRawActualData()
    {
      int idx=0;
        RawActualData rdat = new RawActualData();
      // 28 registers: six U32 counters and eight floats, read in device order.
      ushort[] buffer= ReadHoldingRegisters(MOD_ADR_RAW_ACTUAL_DATA, 28); //0-27
      
      
      rdat.CntR= RdU32(buffer,ref idx);     //0
      rdat.FreqR = RdFloat(buffer, ref idx);//2
      rdat.CntS= RdU32(buffer,ref idx);     //4
      rdat.FreqS = RdFloat(buffer, ref idx);//6
      rdat.CntM = RdU32(buffer, ref idx);   //8
      rdat.CntRFilter = RdU32(buffer,ref idx);  //10
      rdat.CntSFilter = RdU32(buffer, ref idx); //12
      rdat.CntMFilter = RdU32(buffer, ref idx); //14
      rdat.RelHumRaw = RdFloat(buffer, ref idx);//16
      rdat.DpRaw = RdFloat(buffer, ref idx);    //18
      rdat.PartPresRaw = RdFloat(buffer, ref idx);//20
      rdat.AutoCalOffsetAct = RdFloat(buffer, ref idx);  //22
      rdat.CapRatio = RdFloat(buffer, ref idx); //24
      rdat.RawTemp = RdFloat(buffer, ref idx); //26


     
      return rdat;
    }
    public  Pressure getPressureRaw()
     {
      
        int idx=0;
       Pressure pres = new Pressure();
       ushort[] buffer= ReadHoldingRegisters(MOD_ADR_PRESSURE_RAW, 6);//0-5
       pres.SystemAbsolute = RdFloat(buffer, ref idx);
       pres.AmbientAbsolute = RdFloat(buffer, ref idx);
       pres.AmbientTemperature = RdFloat(buffer, ref idx);

     
      return pres;
    }
    /// <summary>
    /// Sets Standard offset
    /// </summary>
    /// <param name="odat"></param>
    /// <returns></returns>
    public void setStdOffset(Offset odat)
    {
       // Register 0 holds the count as a plain ushort, and the four floats follow from register 1.
       // That makes 1 + 8 = 9 registers.
       int idx=1; 
               ushort[] b=new ushort[9];
       b[0]=odat.Cnt;
       WrFloat(ref b,ref idx,odat.Temp);
       WrFloat(ref b,ref idx,odat.SensorDp);
       WrFloat(ref b,ref idx,odat.RefDp);
       WrFloat(ref b,ref idx,odat.RelHumOffset);
       WriteMultipleRegisters(MOD_ADR_STDOFFSET, b);
    }
    /// <summary>
    /// Reads the Standard Offset
    /// </summary>
    /// <returns></returns>
    public Offset getStdOffset()
    {
      
      int idx=1;
      Offset odat = new Offset();
      ushort[] buffer =  ReadHoldingRegisters(MOD_ADR_STDOFFSET, 9);

      odat.Cnt=buffer[0];
      odat.Temp=RdFloat(buffer, ref idx);
      odat.SensorDp=RdFloat(buffer, ref idx);
      odat.RefDp=RdFloat(buffer, ref idx);
      odat.RelHumOffset=RdFloat(buffer, ref idx);
     
      return odat;
    }
     /// <summary>
    /// Sets the Modbus Settings.
    /// </summary>
    /// <param name="set"></param>
    public void setRs485(Rs485Setting  set)
    {
     
      ushort[] b=new ushort[6];
      b[0]= set.ID;
      b[1]= set.Baud;
      b[2]= set.Par;
      b[3]= set.Stop;
      b[4]= set.WordOrder;
      if (set.Enable)
      {

        // Enable is written as 0xff. On read, any nonzero value in the low byte counts as enabled.
        b[5]=0xff;

      } else
      {
        b[5]=0x00;

      }
      WriteMultipleRegisters(MOD_ADR_MODBUS_SETTING, b);

    }
  /// <summary>
    /// Reads the Modbus Settings.
    /// </summary>
    /// <returns></returns>
    public Rs485Setting getRs485() 
    {
      
      Rs485Setting set = new Rs485Setting();
      ushort[] buffer =  ReadHoldingRegisters(MOD_ADR_MODBUS_SETTING, 6);

      set.ID=(byte)buffer[0];
      // The masks limit each value to its field width: baud to 3 bits, parity to 2 bits and stop
      // to 1 bit.
      set.Baud=(byte)(buffer[1]&0x07);
      set.Par=(byte)(buffer[2]&0x03);
      set.Stop=(byte)(buffer[3]&0x01);
      set.WordOrder=buffer[4];

      if ((buffer[5]&0xff) != 0) 
      {
      set.Enable=true;     
      }
      else
      {
      set.Enable=false; 

      }
      
      
      return set;
    }
    ///<summary>
    /// Sets the measurement Location
    /// <param name="dat">Data string converted in 16 Bit unsigned registers MOD_ADR_LOCATION</param>
    ///</summary>
    public void SetLocation(string dat)
    {
      WriteMultipleRegisters(MOD_ADR_LOCATION, StringToRegister(dat));
    }
    ///<summary>
    /// Gets the measurement Location
    /// returns Data string converted in 16 Bit unsigned registers MOD_ADR_LOCATION
    ///</summary>
    public string GetLocation() 
    {
      // Reads 8 registers, 16 bytes, which matches the location length limit.
      ushort[] buffer =  ReadHoldingRegisters(MOD_ADR_LOCATION, 8);
       return  RegisterToString(buffer);
    }
    /// <summary>
    /// One Point offset callibration
    /// </summary>
    /// <param name="date">DateTime</param>
    public void setOnePointCalibDate(DateTime date)
    {
      setU32(MOD_ADR_ONEPC_DATE, (uint)ToUnixtime(date)); 
    }

    /// <summary>
    /// Reads the onepoint calibration date.
    /// </summary>
    /// <returns></returns>
    public DateTime getOnePointCalibDate()
    {
      return ToCSharpTime(getU32(MOD_ADR_ONEPC_DATE));
    }

    /// <summary>
    /// Performs the the One Point Calibration
    /// </summary>
    /// <param name="val"></param>
    public void setOnePointCalib(float val)
    {
        int idx = 0;
        ushort[] b=new ushort[2];

        WrFloat(ref b,ref idx,val); 
        WriteMultipleRegisters(MOD_ADR_ONEPC_VAL, b);
    }
    /// <summary>
    /// Read Offset for one point calibration.
    /// </summary>
    public OnePointCalibration getOnePointCalib()
    {
       int idx = 0;
       OnePointCalibration val = new OnePointCalibration();
       ushort[] buffer =  ReadHoldingRegisters(MOD_ADR_ONEPC_DAT, 4);

       idx = 0;
       val.relHumOffset = RdFloat(buffer, ref idx);
       val.cnt = (int)RdU32(buffer, ref idx);
       return val;

    }
    /// <summary>
    /// Resets the One point calibration offset
    /// </summary>
    public void resetOnePointCalib()
    {
        int idx = 0;
        ushort[] b=new ushort[2];

        // Writing NaN as the one-point value clears the one-point offset.
        WrFloat(ref b,ref idx,Single.NaN); 
        WriteMultipleRegisters(MOD_ADR_ONEPC_VAL, b);
    }
    /// <summary>
    /// Set the System Absolute Pressure value
    /// </summary>
    /// <param name="dat"></param>
    public void setSysPresSet(PresSet dat)
    {
       int idx = 0;

       ushort[] b=new ushort[6];
       
       if (dat.SysPresExtEnable) 
       {
      
        // Register 0–1 holds the external-enable flag as a U32 (1 or 0), followed by the SysPres
        // and RefPres floats.
        WrU32(ref b,ref idx,1);
        
       } else 
       {
         WrU32(ref b,ref idx,0);  

       }
       WrFloat(ref b,ref idx,dat.SysPres); 
       WrFloat(ref b,ref idx,dat.RefPres); 
       WriteMultipleRegisters(MOD_ADR_SYS_PRES_SET, b);

    }
    /// <summary>
    /// Get system absolute pressure
    /// </summary>

    public PresSet getSysPresSet()
    {
      PresSet res=new PresSet();
       int idx=0;
      ushort[] buffer =  ReadHoldingRegisters(MOD_ADR_SYS_PRES_SET, 6);
      if (RdU32(buffer,ref idx) != 0)
      {
        res.SysPresExtEnable=true;
      } else
      {
         res.SysPresExtEnable=false;

      }
       res.SysPres = RdFloat(buffer,ref idx);
       res.RefPres = RdFloat(buffer, ref idx);
      return res;
    }

    public InternalPressure getInternalPressureSettings()
    {
      var res=new InternalPressure();
       int idx=0;
      ushort[] buffer =  ReadHoldingRegisters(MOD_ADR_INTERNAL_PRES, 4);
      // A nonzero U32 means absolute pressure and zero means relative.
      if (RdU32(buffer,ref idx) != 0)
      {
        res.Type=InternalPressure.ePressureType.Absolute;
      } else
      {
         res.Type=InternalPressure.ePressureType.Relative;

      }
       res.Offset = RdFloat(buffer,ref idx);
      return res;

    }
    /// <summary>
    /// Set the internal pressure conveter settings.  Pressure in m bar or hPa
    /// </summary>
    /// <param name="dat"></param>
    public void setInternalPressureSettings(InternalPressure dat)
    {
        int idx=0;
       ushort[] b=new ushort[4];
       WrU32(ref b,ref idx,(uint)dat.Type); 
       WrFloat(ref b,ref idx,dat.Offset);
       WriteMultipleRegisters(MOD_ADR_INTERNAL_PRES, b); 
    }
    /// <summary>
    /// Reads the touch register MOD_ADR_Touch.
    /// </summary>
    public UInt32 getTouch()
    {
      
      return getU16(MOD_ADR_Touch);
      
      
    }

    /// <summary>
    /// Analog output setting:
    /// Index: (measurement type to be displayed)
    /// 0 Temperature  degC/degF
    /// 1 Humidity %RH
    /// 2 Frostpoint  degC/degF
    /// 3 Dewpoint  degC/degF
    /// 4 Abs Humidity  1000mg/m³|grains/ft³
    /// 5 Humadity grade  gr/kg
    /// 6 Vap Ratio %
    /// 7 Partial Pressure mbar/psi
    /// 8 Saturation Vapor Pressure mbar/psi
    /// ScaleLow in units as indexed, used for lower temperature orientation point of the 4..20mA scale.
    /// ScaleHigh in units as indexed, used for upper temperature orientation point of the 4..20mA scale.
    /// ErrorIndex, the actual value show in error mode
    /// 0 4.0 mA
    /// 1 2.0 mA
    /// 2 22.0 mA 
    /// </summary>
    public void setAnaSettings(eAnalogChannel ch,AnaSetDat data)
    {
    
       // Registers 0 and 1 hold the index and error index as plain ushorts, so the floats start at
       // index 2.
       int idx=2;
       ushort[] b=new ushort[6];
       ushort modadr = MOD_ADR_ANA_SET;
       // Channel 2 uses base register 2106. Channel 1 uses MOD_ADR_ANA_SET (2006).
       if (eAnalogChannel.Ch2 == ch) modadr = 2106;
       b[0]=(ushort)data.Index;
       b[1]=(ushort)data.ErrorIndex;
       WrFloat(ref b,ref idx,data.ScaleLow);
       WrFloat(ref b,ref idx,data.ScaleHigh);
       WriteMultipleRegisters(modadr, b);
    }

    public AnaSetDat getAnaSettings(eAnalogChannel ch)
    {
        var idx = 2;
        
        ushort modadr = MOD_ADR_ANA_SET;
        if (eAnalogChannel.Ch2 == ch) modadr = 2106;
        var res = new AnaSetDat();
        ushort[] b=ReadHoldingRegisters(modadr, 6);
        // Only the low 4 bits of the index and error index are kept.
        res.Index = (b[0]& 0x0f);
        res.ErrorIndex=b[1]& 0x0f;
        res.ScaleLow = RdFloat(b, ref idx);
        res.ScaleHigh = RdFloat(b,ref idx);
        return res;

    } 
    /// <summary>
    /// (De-) Activates remote mode. Modbus Connected.
    /// </summary>
    /// <param name="state">key locked, true=enabled aka Modbus connected</param>
    public void setRemoteConnectionMode(bool state)
    {
        if (state)
        {
            setU32(MOD_ADR_REMOTE_CONNECTION_MODE, 0x0001); // de-active key and display

        }
        else
        {
            setU32(MOD_ADR_REMOTE_CONNECTION_MODE, 0x0000);  //active key and display

        }
    }
   /// <summary>
   /// Factory reset
   /// </summary>
    public void ResetToFactorySettings()
   {
   // Register 0 is read and its value is written back as the reset key, so the reset command
   // depends on this device's own value.
   uint model;
   model= getU32(MOD_ADR_CODESIG);
   var to = _mMaster.Transport.ReadTimeout;
   // The read timeout is cut to 100 ms because the device restarts without answering. The expected
   // InvalidOperationException or TimeoutException is swallowed, and the finally block always
   // restores the caller's timeout.
   _mMaster.Transport.ReadTimeout = 100;
    try
    {

      setU32(MOD_ADR_RESET_FACTORY, model );
      
    

    }
    catch (InvalidOperationException)
    {
    //The device resets without a proper answer, so the write is expected to fail.
    }
    catch (TimeoutException)
    {

    }
    finally
    {
      _mMaster.Transport.ReadTimeout = to;
    }
  //after the factory setting this application has to reconnect.
 }
  /// <summary>
  /// Set the moving average digital filter grade.
  /// </summary>
   /// <param name="set"></param>
   public void SetInputFilterGrade(FilterSet set)
   {
      // Two leading grade registers are followed by two stages, each with a grade register and two
      // floats (5 registers). That gives 2 + 2·5 = 12.
      int idx = 2;
      
      ushort[] buffer=new ushort[12];
      buffer[0]=Convert.ToUInt16(set.InputFilterGrade);
      buffer[1]=Convert.ToUInt16(set.Filter2StageGrade);
      for (int i=0;i<2;i++) {
      buffer[idx++]=Convert.ToUInt16(set.Filter2Stage[i].FilterGrade);
      WrFloat(ref buffer, ref idx, set.Filter2Stage[i].Boundary); 
      WrFloat(ref buffer, ref idx, set.Filter2Stage[i].Hysteresis);
      
      }
     WriteMultipleRegisters(MOD_ADR_INPUTFILTERGRADE, buffer);
   }
  /// <summary>
  /// Get the moving average digital filter grade.
  /// </summary>
   public FilterSet GetInputFilterGrade()
   {
      FilterSet set =new FilterSet();
      int idx = 0;
      
      ushort[] buffer=ReadHoldingRegisters(MOD_ADR_INPUTFILTERGRADE,12);
      set.InputFilterGrade=buffer[idx++];
      set.Filter2StageGrade=buffer[idx++];
      for (int i=0;i<2;i++) {
        // Filter2Stage must already hold two entries in a new FilterSet, because it is indexed
        // directly here.
        set.Filter2Stage[i].FilterGrade =buffer[idx++];
        set.Filter2Stage[i].Boundary = RdFloat(buffer,ref idx);
        set.Filter2Stage[i].Hysteresis = RdFloat(buffer, ref idx);
      
      }
     return set;
   }
   /// <summary>
   /// Sets the settings for auto calibration mode and capacitor ratio boundaries
   /// </summary>
   /// <param name="set"></param>
   public   void setBoundary(BoundarySet set)
   {
      int idx = 0;
      ushort[] b=new ushort[16];
      if (set.AutoCalEnable )
      {
        // Register 0 packs AutoCalEnable in the low byte and BoundaryEnable in the high byte.
        // Register 1 holds AutoCalReloadEnable, and seven floats follow, for 16 registers in
        // total.
        b[idx]=0x01;
      } else
      {
        b[idx]=0x00;
      } 
      if (set.BoundaryEnable )
      {
        b[idx]|=(0x01<<8);
      } else
      {
        b[idx]|= 0x0000;
      } 
      idx++;
      if (set.AutoCalReloadEnable )
      {
        b[idx]=0x01;
      } else
      {
        b[idx]=0x00;
      } 
       idx++;
       WrFloat(ref b,ref idx,set.UpperBoundary);
       WrFloat(ref b,ref idx,set.LowerBoundary);
       WrFloat(ref b,ref idx,set.AutoCalOffset); 
       WrFloat(ref b,ref idx,set.AutoCalResetVal);
       WrFloat(ref b,ref idx,set.BoundaryRandomOffset);
       WrFloat(ref b,ref idx,set.AutoCalBndLow);
       WrFloat(ref b,ref idx,set.BoundaryRandomDeviation);
       WriteMultipleRegisters(MOD_ADR_BOUNDARY, b); 
   }
/// <summary>
/// Gets the settings of the capacitor ratio boundaries
/// </summary>
     public   BoundarySet getBoundary()
     {
         BoundarySet set = new BoundarySet();
         int idx = 0;

         ushort[] buffer=ReadHoldingRegisters(MOD_ADR_BOUNDARY,16);

         if ((buffer[idx] & 0xff)>0)
         {
          set.AutoCalEnable=true;
         } else 
         {
          set.AutoCalEnable=false;
         }

         if ((buffer[idx] & 0xff00)>0)
         {
          set.BoundaryEnable=true;

         } else 
         {
          set.BoundaryEnable=false;
         }
          idx++;
          if ((buffer[idx] & 0xff)>0)
          {
          set.AutoCalReloadEnable=true;

          } else 
          {
          set.AutoCalReloadEnable=false;
          }
         idx++;
         set.UpperBoundary = RdFloat(buffer, ref idx);
         set.LowerBoundary = RdFloat(buffer, ref idx);
         set.AutoCalOffset = RdFloat(buffer, ref idx);
         set.AutoCalResetVal = RdFloat(buffer, ref idx);
         set.BoundaryRandomOffset = RdFloat(buffer, ref idx);
         set.AutoCalBndLow = RdFloat(buffer, ref idx);
         set.BoundaryRandomDeviation = RdFloat(buffer, ref idx);
         return set ;
     }
	/// <summary>
       /// Sets the settings for auto calibration mode and capacitor ratio boundaries
       /// </summary>
       /// <param name="set"></param>
       public   void setBoundaryExtended(BoundaryExtendedSet set)
       {
          int idx = 0;
          ushort[] b=new ushort[2];

           WrU32(ref b,ref idx,set.AutoCalDelay); 
           WriteMultipleRegisters(MOD_ADR_BOUNDARY_EXT, b); 
       }
       /// <summary>
       /// Gets the settings of the capacitor ratio boundaries
       /// </summary>
        public  BoundaryExtendedSet getBoundaryExtended()
        {
            int idx = 0;
            BoundaryExtendedSet set= new BoundaryExtendedSet();
            ushort[] buffer=ReadHoldingRegisters(MOD_ADR_BOUNDARY_EXT,2);

             set.AutoCalDelay = RdU32(buffer, ref idx);


            return set;
        }
        public void setOnePointCalibration(Offset odat)
        {
           int idx=1; 
           ushort[] b=new ushort[9];

           b[0]=odat.Cnt;
           WrFloat(ref b,ref idx,odat.Temp);
           WrFloat(ref b,ref idx,odat.SensorDp);
           WrFloat(ref b,ref idx,odat.RefDp);
           WrFloat(ref b,ref idx,odat.RelHumOffset);
           WriteMultipleRegisters(MOD_ADR_ONEPOINTCALIB, b);
        }
        /// <summary>
        /// Gets the one point calibration.
        /// </summary>
        /// <returns></returns>
        public Offset getOnePointCalibration()
        {
          
          int idx=1;
          Offset odat = new Offset();
          ushort[] buffer =  ReadHoldingRegisters(MOD_ADR_ONEPOINTCALIB, 9);

          odat.Cnt =  buffer[0];
          odat.Temp = RdFloat(buffer, ref idx);
          odat.SensorDp = RdFloat(buffer, ref idx);
          odat.RefDp = RdFloat(buffer, ref idx);
          odat.RelHumOffset =  RdFloat(buffer, ref idx);
         
          return odat;
        }
        /// <summary>
        /// Sets the auto calibration temperature compensation.
        /// </summary>
        /// <param name="set"></param>
        public void setAutoCalTempComp(AutoCalTempComp set)
        {
           int idx=1; 
           ushort[] b=new ushort[9];
           // Register 0 holds the enable flag, followed by four floats, for 9 registers in total.
           b[0]  =BoolToUshort(set.Enable);
           WrFloat(ref b,ref idx,set.TempLow);
           WrFloat(ref b,ref idx,set.FactorLow);
           WrFloat(ref b,ref idx,set.TempHigh);
           WrFloat(ref b,ref idx,set.FactorHigh);
           WriteMultipleRegisters(MOD_ADR_AUTOTEMPCOMP, b);
        }
        /// <summary>
        /// Gets the auto calibration temperature compensation.
        /// </summary>
        /// <returns></returns>
        public AutoCalTempComp getAutoCalTempComp()
        {
          
          int idx=1;
          AutoCalTempComp set = new AutoCalTempComp();
          ushort[] buffer =  ReadHoldingRegisters(MOD_ADR_AUTOTEMPCOMP, 9);
          set.Enable = UshortToBool(buffer[0]);
          set.TempLow = RdFloat(buffer, ref idx);
          set.FactorLow = RdFloat(buffer, ref idx);
          set.TempHigh =  RdFloat(buffer, ref idx);
          set.FactorHigh =  RdFloat(buffer, ref idx);       
          return set;
        }
        /// <summary>
        /// Sets the auto calibration stability settings.
        /// </summary>
        /// <param name="set"></param>
        public void setAutoCalStability(AutoCalStability set)
        {
           int idx=2; 
           ushort[] b=new ushort[4];
           // Register 0 holds the enable flag and register 1 the prescaler, so the deviation float
           // starts at index 2.
           b[0] =BoolToUshort(set.Enable);
           b[1] = set.Prescaler;  
           WrFloat(ref b,ref idx,set.TemperatureDeviation);          
           WriteMultipleRegisters(MOD_ADR_AUTOTEMPCOMPSTABILITY, b);
        }
        /// <summary>
        /// Gets the auto calibration stability settings.
        /// </summary>
        /// <returns></returns>
        public AutoCalStability getAutoCalStability () 
        { 
          int idx=2;
           AutoCalStability set = new AutoCalStability();
          ushort[] buffer =  ReadHoldingRegisters(MOD_ADR_AUTOTEMPCOMPSTABILITY, 4);
          set.Enable = UshortToBool(buffer[0]);
          set.Prescaler =buffer[1];
          set.TemperatureDeviation = RdFloat(buffer, ref idx);
          return set;
        }

     public eMbWordOrder getMbWordOrderAct()
     {
     eMbWordOrder ret=eMbWordOrder.BADC; //BADC, ABCD
        ushort[] b= ReadHoldingRegisters(MOD_ADR_MODBUS_MBWORDSWAPACT,1);
        // Any value other than the two known word orders falls back to BADC.
        if ((b[0]==eMbWordOrderUShort.BADC)||(b[0]==eMbWordOrderUShort.ABCD))
        {
        ret=(eMbWordOrder)(b[0]);
        }
        return ret;

     }

     public eMbWordOrder getMbWordOrder()
     {  
        // wordOrder detection for FA450 & FA610
     eMbWordOrder ret=eMbWordOrder.BADC; //BADC, ABCD
        ushort[] b= ReadHoldingRegisters(MOD_ADR_MODBUS_WORDORDER,1);
        if ((b[0]==eMbWordOrderUShort.BADC)||(b[0]==eMbWordOrderUShort.ABCD))
        {
        ret=(eMbWordOrder)(b[0]);
        }
        return ret;
     }

    /// <summary>
     /// Write Connection made to Analyser.
     /// Blindly writes an identification string with a custom function code.
     /// </summary>
     /// Used as custom function to communicate to device.
    public void setConnectionMode(byte address)
    {
       // Sends a fixed ASCII identification string as a custom Modbus message with function code
       // 100 to the given address. A NotImplementedException from the master is swallowed, so the
       // call never reports that the message was not handled.
       byte[] identification = System.Text.Encoding.ASCII.GetBytes("Contoso-Devices");
    
       ModbusCustomMes mod= new ModbusCustomMes(100, address, 0xfffc, new RegisterCollection(identification));
       try
       {
         _mMaster.ExecuteCustomMessage<ModbusCustomMes>(mod);
     
       }
       catch (NotImplementedException)
       {

       }
    }



    /// <summary>
    /// Sets the humidity calibration
    /// </summary>
    /// <param name="calPointList"></param>
    public void setCalVal(System.Collections.Generic.List<CalibrationPoint> calPointList)
     {
        int idx=0;
        int to;
        // Points are sorted by ascending frost point before packing. The caller's list is left
        // unsorted, because a new list is assigned to the parameter.
        calPointList=calPointList.OrderBy(x => x.FrostP).ToList(); 
        // The buffer holds one count register followed by 12 registers per point: Temp, CntR,
        // CntS, CntM, FrostP and RelHum, each two registers wide. With 3 points that is 1 + 36 =
        // 37 registers.
        ushort[] buffer=new ushort[1+calPointList.Count*6*2]; //Count*(6 values * 2 registers)
        buffer[idx++]=(ushort)(calPointList.Count);
        foreach (var pt in calPointList)
        {
        WrFloat(ref buffer,ref idx,pt.Temp);
        WrU32(ref buffer,ref idx,pt.CntR);
        WrU32(ref buffer,ref idx,pt.CntS);
        WrU32(ref buffer,ref idx,pt.CntM);

        WrFloat(ref buffer, ref idx, pt.FrostP);
        WrFloat(ref buffer, ref idx, (float)pt.RelHum);

        }
       
       // The read timeout is raised to 3000 ms for this large block write. The finally block
       // restores the previous value even when the write throws.
       to=_mMaster.Transport.ReadTimeout;  
       _mMaster.Transport.ReadTimeout =3000;
       try
       {
        WriteMultipleRegisters(MOD_ADR_CALVAL, buffer);
       }
       catch(Exception ex)
       {
        // Rethrowing with "throw ex" resets the stack trace to this line.
        throw ex;
       }
       finally
       {
        _mMaster.Transport.ReadTimeout=to;
 
       }

     }
    /// <summary>
    /// Gets the humidity calibration
    /// </summary>
    /// <returns></returns>
    public System.Collections.Generic.List<CalibrationPoint> getCalVal()
    {
      
     int idx=0;
     
     int point_count;
     float temp;
     uint cntR, cntS, cntM;
     float frostP, relHum;
     int to;
     System.Collections.Generic.List<CalibrationPoint> calPointList=new System.Collections.Generic.List<CalibrationPoint>();
       to=_mMaster.Transport.ReadTimeout;  
       _mMaster.Transport.ReadTimeout =3000;
       try
       {
        
        // Reads a fixed 121 registers. That is enough only for the count register plus 20 points
        // of 6 registers each, which is less than the 12 registers per point that each loop
        // iteration actually consumes.
        ushort[] buffer = ReadHoldingRegisters(MOD_ADR_CALVAL, 20 * 6 + 1);
        point_count = buffer[idx++];
        for (int i = 0; i < point_count; i++)
        {
            temp = RdFloat(buffer, ref idx);
            cntR = RdU32(buffer, ref idx);
            cntS = RdU32(buffer, ref idx);
            cntM = RdU32(buffer, ref idx);
            frostP = RdFloat(buffer, ref idx);
            relHum = RdFloat(buffer, ref idx);
   
            // The constructor argument order differs from the order on the wire. Temp, FrostP,
            // CntM, CntR, CntS and RelHum are passed in that sequence.
            calPointList.Add(new CalibrationPoint(temp, frostP, cntM, cntR, cntS, relHum));
        }
       }

       catch(Exception ex)
       {

        throw ex;

       }
       finally
       {
        _mMaster.Transport.ReadTimeout=to;
 
       }
      
       
      return calPointList;
    }
     public void setTempCompVal(CalibrationPoint dat,bool enabled)
     {
       uint flag = 0;
        int idx=0;
        if (enabled)
        {
          flag=1;

        }
       // 14 registers hold the enable flag (U32), Temp, CntR, CntS, CntM, FrostP and RelHum, at
       // two registers each.
       ushort[] buffer=new ushort[14];//(float32*1 &uint32  *2)*3+1
       WrU32(ref buffer,ref idx,flag);
       WrFloat(ref buffer,ref idx,dat.Temp);
       WrU32(ref buffer,ref idx,dat.CntR);
       WrU32(ref buffer,ref idx,dat.CntS);
       WrU32(ref buffer,ref idx,dat.CntM);      
       WrFloat(ref buffer, ref idx, dat.FrostP);
       WrFloat(ref buffer, ref idx, (float)dat.RelHum);
       WriteMultipleRegisters(MOD_ADR_CALTEMPVAL, buffer);

     }
    /// <summary>
    /// Gets the temperature compensation.
    /// </summary>
    /// <param name="dat"></param>
    /// <returns></returns>
     public bool getTempCompVal(ref CalibrationPoint dat)
     {

       bool enabled=false;
       int idx=0;
      ushort[] buffer =  ReadHoldingRegisters(MOD_ADR_CALTEMPVAL, 14);
       if (RdU32(buffer, ref idx) > 0)
       {
         enabled=true;

       }
       dat.Temp = RdFloat(buffer, ref idx);
       dat.CntR = RdU32(buffer, ref idx);
       dat.CntS = RdU32(buffer, ref idx);
       dat.CntM = RdU32(buffer, ref idx);
       dat.FrostP = RdFloat(buffer, ref idx);
       dat.RelHum = RdFloat(buffer, ref idx);
       return enabled;
     }



   ///<summary>
   /// Sets the factory AmbientTempOffset with index MOD_ADR_AMBTEMPOFFSET;
   ///</summary>
    public void setAmbientTempOffset(float val)
    {       
        int idx=0;
        ushort[] b=new ushort[2];
        WrFloat(ref b,ref idx,val);        
        WriteMultipleRegisters(MOD_ADR_AMBTEMPOFFSET, b);
    }
   ///<summary>
    /// Gets the factory AmbientTempOffset with index MOD_ADR_AMBTEMPOFFSET;
    ///</summary>
    public float getAmbientTempOffset()
    {       
        int idx=0;
      ushort[] buffer =  ReadHoldingRegisters(MOD_ADR_AMBTEMPOFFSET, 2);

        return RdFloat(buffer, ref idx);
    }
    /// <summary>
    /// AnalogOut Functions
    /// </summary>

    public  void AnalogCalSet(AnalogCalState stat)
    {
      writeSecureRegister(MOD_ADR_AnalogState, (ulong)stat);
     
      
    }
    public  float AnalogCalValLowGet(eAnalogChannel ch)
    {
        if (eAnalogChannel.Ch1 == ch)return (getFloat(MOD_ADR_AnalogCalLowVal));
        return getFloat(MOD_ADR_AnalogCalLowValCh2);
    }
    public bool AnalogCalibrationIsNew()
    {
        // A low calibration value of 0 or 0xFFFF is taken to mean the channel was never
        // calibrated.
        UInt32 calLow = getU32(MOD_ADR_AnalogCalLowVal);
        if (calLow == 0) return true;
        if (calLow == 0xFFFF) return true;
        return false;
    }
    public float AnalogCalValHighGet(eAnalogChannel ch)
    {
        if (eAnalogChannel.Ch1 == ch) return (getFloat(MOD_ADR_AnalogCalHighVal));
        return getFloat(MOD_ADR_AnalogCalHighValCh2);
    }
    public  void AnalogCalValLowSet(eAnalogChannel ch,float current)
    {
        // Any channel other than Ch2 writes the Ch1 register.
        if (eAnalogChannel.Ch2 != ch) setSecureFloat(MOD_ADR_AnalogCalLowVal, current);
        else setSecureFloat(MOD_ADR_AnalogCalLowValCh2, current);
    }
    public  void AnalogCalValHighSet(eAnalogChannel ch, float current)
    {
        if (eAnalogChannel.Ch1 == ch) setSecureFloat(MOD_ADR_AnalogCalHighVal, current);
        else setSecureFloat(MOD_ADR_AnalogCalHighValCh2, current);
    }
    public void AnalogTest(float current)
    {
        setSecureFloat(MOD_ADR_AnalogCurrentTest, current);
    }
    public void AnalogMbTimeout(UInt16 time)
    {

      // Any exception from this write is swallowed.
      try { 
        writeSecureRegister(MOD_ADR_MB_TIMEOUT, time);
            }
      catch {}
    }
    /// <summary>
    /// Set the Analog Cal Values 
    /// </summary>
    /// <param name="ch"></param>
    /// <param name="current"></param>
    public void SetAnalogCalCurrent(eAnalogChannel ch, float current)
    {
        ushort modadr = MOD_ADR_AnalogCalibration;
        // The Ch2 command registers sit 100 above the Ch1 ones.
        if (eAnalogChannel.Ch2 == ch) modadr += 100;
        setFloat(modadr, current);
    }
    public void SetAnalogTestCurrent(eAnalogChannel ch, float current)
    {
        ushort modadr = MOD_ADR_AnalogTest;
        if (eAnalogChannel.Ch2 == ch) modadr += 100;
        setFloat(modadr, current);
    }
    public void QuitAnalog(eAnalogChannel ch)
    {
        ushort modadr = MOD_ADR_AnalogQuit;
        if (eAnalogChannel.Ch2 == ch) modadr += 100;
        setU32(modadr, 0);
    }
  /// <summary>
  /// Writes the analog 4..20mA calibration values of a channel.
  /// </summary>
  /// <param name="ch"></param>
  /// <param name="set"></param>
    public void SetAnalogCalVal(eAnalogChannel ch, Analog4_20Calibration set)
    {
        // Eight registers hold four floats: the nominal and measured 4 mA values, then the nominal
        // and measured 20 mA values.
        ushort[] b = new ushort[8];
        ushort modadr = MOD_ADR_AnalogSetCalVal;
        int idx=0;
        if (eAnalogChannel.Ch2 == ch) modadr += 100;
        WrFloat(ref b, ref idx, set.CurrentLow);
        WrFloat(ref b, ref idx, set.CurrentLowIs);
        WrFloat(ref b, ref idx, set.CurrentHigh);
        WrFloat(ref b, ref idx, set.CurrentHighIs);
        
        WriteMultipleRegisters(modadr, b);

    }
    public Analog4_20Calibration GetAnalogCalVal(eAnalogChannel ch)
    {
        ushort modadr = MOD_ADR_AnalogSetCalVal;
        int idx = 0;
        if (eAnalogChannel.Ch2 == ch) modadr += 100;
        ushort[] buffer = ReadHoldingRegisters(modadr, 8);

        // The arguments are evaluated left to right, so idx advances through the four floats in
        // constructor order.
        return new Analog4_20Calibration(RdFloat(buffer, ref idx), RdFloat(buffer, ref idx),
                        RdFloat(buffer, ref idx), RdFloat(buffer, ref idx));
    }

    public enum AnalogCalState 
    {

        ANRESET = 0 , 
        ANACALLOW = 1 ,
        ANACALHIGH  =2 ,
    }

    public class Analog4_20Calibration
    {
        public float CurrentLow;    //Analog output current: 4mA
        public float CurrentLowIs;  //Analog output current measured: 4mA
        public float CurrentHigh;   //Analog output current: 20mA
        public float CurrentHighIs; //Analog output current measured: 20mA

        public Analog4_20Calibration()
        {

        }
        public Analog4_20Calibration(float currentLow, float currentLowIs, float currentHigh, float currentHighIs)
        {
            this.CurrentLow = currentLow;
            this.CurrentLowIs = currentLowIs;
            this.CurrentHigh = currentHigh;
            this.CurrentHighIs = currentHighIs;
        }
    }
   #endregion FA450Functions
   #region NFA611_ModBusLib  
   public void SetDispTestView(bool stat)
    {
        this.setU16(MOD_ADR_DISP_TEST, (ushort)((stat ? 1: 0)));
	
    }
        public void ShowTestScreen(bool show)
        {
        UInt32 uistate;
        // The value of register 0 shows the test screen, and its bitwise complement hides it. Both
        // values are written to the same secure register.
        uistate=getU32(MOD_ADR_CODESIG);
        if (show == false) uistate = ~uistate;       
         writeSecureRegister(64456, uistate);

        }

     public DisplaySet GetDispSet()
        {
            DisplaySet set = new DisplaySet();
            ushort[] buffer =  ReadHoldingRegisters(MOD_ADR_DISPSET, 4);
            if (buffer[0] != 0) set.Rotate = true; else set.Rotate = false;
            set.BlValue = buffer[1];
            if (buffer[2] != 0) set.DimEnable = true; else set.DimEnable = false;
            set.DimTimeout = buffer[3];
            return set;
        }
        public void SetDispSet(DisplaySet dat)
        {
            ushort[] b = new ushort[4];
            b[0] = 0;
            if (dat.Rotate == true) b[0] = 1;
            b[1] = dat.BlValue;
            b[2] = 0;
            if (dat.DimEnable == true) b[2] = 1; 
            b[3] = dat.DimTimeout;
            WriteMultipleRegisters(MOD_ADR_DISPSET, b);
        }

        public void setLanguage(uint value)
        {
            ushort[] b = new ushort[1];
            b[0] = (ushort)value;   
            WriteMultipleRegisters(MOD_ADR_LANGUAGE, b);
        }

    public AlarmSet GetAlarmSet(eAlarmChannel ch = eAlarmChannel.Ch1)
    {
     int idx=0;
     AlarmSet res=new AlarmSet();
     ushort modadr = MOD_ADR_ALARMSET;
     // Alarm channel 2 registers sit 100 above channel 1.
     if (eAlarmChannel.Ch1 != ch) modadr += 100;
     // Seven registers hold Enable, ValIdx, the Value float, the Hyst float and Lim.
     ushort[] buffer=ReadHoldingRegisters(modadr, 7);
     if (buffer[idx] != 0) {res.Enable=true;}  else {  res.Enable = false; } idx++;
     res.ValIdx = buffer[idx++];
     res.Value = RdFloat(buffer, ref idx);
     res.Hyst = RdFloat(buffer, ref idx);
     res.Lim =  buffer[idx++];
     return res;
    }
    
    public void SetAlarmSet(AlarmSet dat,eAlarmChannel ch = eAlarmChannel.Ch1)
    {
     int idx=0;
     ushort[] b=new ushort[7];
     
     ushort modadr = MOD_ADR_ALARMSET;
     if (eAlarmChannel.Ch1 != ch) modadr += 100;

     if (dat.Enable == true) b[idx++]=1; else b[idx++]= 0;
                 b[idx++]=dat.ValIdx;
     WrFloat(ref b, ref idx, dat.Value);
     WrFloat(ref b, ref idx, dat.Hyst);
     b[idx++]=dat.Lim;
     WriteMultipleRegisters(modadr, b);

    }

     public void setRelaisCk(bool enable)
        {
            ushort[] b = new ushort[1];
           if (enable) b[0] = 1;
 
           WriteMultipleRegisters(MOD_ADR_RELAIS_CK, b);
        }


/// <summary>
/// RelaisState.close->Relaise is closed (Alarm active if phisical function o.k.) 
/// RelaisState.open->Relaise is open 
/// </summary>
/// <param name="state">RelaisSate</param>
public  void SetRelaisState(RelaisState state)
{
ushort[] b = new ushort[1];
// Only close writes 1. Note that the enum maps close to 0 and open to 1.
if (state == RelaisState.close) b[0] = 1;
 
 WriteMultipleRegisters(MOD_ADR_RELAIS, b);

}
public enum RelaisState
{
open = 1,
close = 0
}

public enum eAlarmChannel
{
Ch1 = 0,
Ch2 = 1
}

public enum eAnalogChannel
{
Ch1 = 0,
Ch2 = 1
}

       ///<summary>
        /// Returns true if dhcp is enabled. If dhcp is disabled ip settings are static.
        ///</summary>
        ///<returns>Enable dhcp is true, disable is false.</returns>
        public  bool GetEthernetDHCP()
        {
            return (getU32(MOD_ADR_ETH_DHCP) !=0);
        }
        /// <summary>
        /// Set to true to enable dhcp. Set to false to disable dhcp and obtain fixxed ip settings.
        /// </summary>  
        public void SetEthernetDHCP(bool dhcp)
        {  
            uint dh=0;
            if (dhcp == true) dh = 0x00000001;
            setU32(MOD_ADR_ETH_DHCP, dh);
        }

        /// <summary>
        /// Get the 8 byte device Mac Id.
        /// </summary>
        /// <returns>the 48 bit mac address as eight bytes.</returns>
        public PhysicalAddress GetMacAddress()
        { 
          return  MacU64ToPhysicalAddress(GetMac64(GetMac()));
        }

        /// <summary>
        /// Keeps the low six bytes of the little-endian ulong and reverses them so the most
        /// significant MAC byte comes first. 0x001122334455 becomes 00-11-22-33-44-55.
        /// </summary>
        private PhysicalAddress MacU64ToPhysicalAddress(UInt64 mac)
        {

            var m64 = BitConverter.GetBytes(mac);
            var m48 = new Byte[6];
            Array.Copy(m64, m48, 6);
            Array.Reverse(m48, 0, m48.Length);
            return new PhysicalAddress(m48);
        }


      /// <summary>
        /// Set the 8 byte device Mac Id
        /// </summary>
        public void SetMacAddress(PhysicalAddress mac)
        {
            // Reverses the six address bytes into little-endian order and pads them to eight
            // bytes, so ToUInt64 yields the MAC in the low 48 bits. An address with fewer than six
            // bytes makes Array.Copy throw.
            byte[] m48 = mac.GetAddressBytes();
            Array.Reverse(m48, 0, m48.Length);

            var m64Bytes = new Byte[m48.Length + 2];

            Array.Copy(m48, m64Bytes, 6);

            var m64 = BitConverter.ToUInt64(m64Bytes, 0);

            uint[] m32 = new uint[2];

            // Splits the value into the same layout that GetMac64 reads back. The upper 32 bits of
            // the MAC go into the first word, and the low 16 bits are shifted into the upper half
            // of the second word.
            m32[0]=(uint)(m64 >> 16);
            m32[1] = (uint)(m64 << 16);  
            // The second word is written before the first. Both go to the secure write addresses,
            // because the normal MAC registers are write-protected.
            writeSecureRegister(MOD_ADR_ETH_Mac_1_wr, m32[1]);
            writeSecureRegister(MOD_ADR_ETH_Mac_0_wr, m32[0]); 
        }
        
        /// <summary>
        /// Get the 8 byte device Mac Id.
        /// </summary>
        /// <returns>the 48 bit mac address as two 32 bit register values.</returns>
       private uint[] GetMac()
        {
          return new uint[] {getU32(MOD_ADR_ETH_Mac_0),
                      getU32(MOD_ADR_ETH_Mac_1)};
        } 
        
        private UInt64 GetMac64(uint[] mac)
        {
          // Rebuilds the 48-bit MAC from two 32-bit registers: the whole first word becomes the
          // upper 32 bits and the upper 16 bits of the second word become the lowest 16 bits. For
          // example, 0x00112233 and 0x44550000 give 0x001122334455.
          return (((ulong)mac[0] << 16) + (mac[1] >> 16)); 
        } 

          /// <summary>
        /// Set the 8 byte device Mac Id
        /// </summary>
        public void SetMac(uint[] mac)
        { 

           writeSecureRegister(MOD_ADR_ETH_Mac_1_wr, mac[1]);
           writeSecureRegister(MOD_ADR_ETH_Mac_0_wr, mac[0]);
        }
      
        /// <summary>
        /// Converts an ip address to UInt32 format.
        /// </summary>
        private uint IpAddressToUInt32(IPAddress ip)
        {          
            return BitConverter.ToUInt32(ip.GetAddressBytes(), 0);
        } 
        /// <summary>
        /// Get the device ip address
        /// </summary>
        public  IPAddress GetIpAddress()
        {
         return new IPAddress(getU32(MOD_ADR_ETH_IP));            
        } 
        /// <summary>
        /// Get the actual used ip address config. These settings are changed with the reset signal MOD_ADR_ETH_STORE.
        /// </summary>
        public IPAddress GetIpAddressActual()
        {
         return new IPAddress(getU32(MOD_ADR_ETH_IP_ACTUAL));            
        } 
        /// <summary>
        /// set the device ip address
        /// </summary>
        /// <param name="ip"></param>
        public  void SetIpAddress(IPAddress ip)
        {
            setU32(MOD_ADR_ETH_IP, IpAddressToUInt32(ip));
        }

        /// <summary>
        /// get the device SubnetMask
        /// </summary>     
        ///  <returns>The device SubnetMask</returns>
        ///  
        public  IPAddress GetMask()
        {
         return new IPAddress(getU32(MOD_ADR_ETH_Mask));
        }
        /// <summary>
        /// set the device SubnetMask
        /// </summary> 
        /// <param name="mask">The device SubnetMask</param>
        public  void SetMask(IPAddress mask)
        {        
            setU32(MOD_ADR_ETH_Mask, IpAddressToUInt32(mask));
        }

        /// <summary>
        /// get the device Gateway
        /// </summary>
        ///  <returns>The device Gateway </returns>
        public IPAddress GetGateway()
        {
            return new IPAddress(getU32(MOD_ADR_ETH_Gateway));
        }
        /// <summary>
        /// set the device Gateway
        /// </summary> 
        /// <param name="gateway">The device Gateway</param>
        public void SetGateway(IPAddress gateway)
        {
            setU32(MOD_ADR_ETH_Gateway, IpAddressToUInt32(gateway));
        }

        /// <summary>
        /// get the device Dns server
        /// </summary>
        ///  <returns>The device Dns server</returns>
        public IPAddress GetDns()
        {
            return new IPAddress(getU32(MOD_ADR_ETH_Dns));
        }
        /// <summary>
        /// Set the device Dns server
        /// </summary>
        /// 
        /// <param name="dns"></param>
        public void SetDns(IPAddress dns)
        {
            setU32(MOD_ADR_ETH_Dns, IpAddressToUInt32(dns));
        }
        /// <summary>
        /// get Host Name
        /// </summary>
        /// <returns>The Hostname dring</returns>
        public string GetHostName()
        {
            ushort[] buffer = ReadHoldingRegisters(MOD_ADR_ETH_HostName, 8);
            return MBDataToString(buffer);
        }
        /// <summary>
        /// set Hostname
        /// </summary>
        /// <param name="hostName"></param>
        public void SetHostName(string hostName)
        {
            WriteMultipleRegisters(MOD_ADR_ETH_HostName, StringToMBData(hostName));
        }
        /// <summary>
        /// Get the modbus TCP unit id.
        /// </summary>
        /// <returns></returns>
        public UInt32 GetMBTCPUI()
        {
            return getU32(MOD_ADR_ETH_MBTCPUI);
        }
        /// <summary>
        /// Set the modbus TCP unit id.
        /// </summary>
        /// <param name="UI"></param>
        public void SetMBTCPUI(UInt32 UI)
        {
            setU32(MOD_ADR_ETH_MBTCPUI, UI);
        }
        /// <summary>
        /// Get the modbus TCP server port.
        /// </summary>
        /// <returns></returns>
        public UInt32 GetMBTCPPort()
        {
            return getU32(MOD_ADR_ETH_MBTCPPort);
        }
        /// <summary>
        /// Set the modbus TCP server port.
        /// </summary>
        /// <param name="port"></param>
        public void SetMBTCPPort(UInt32 port)
        {
            setU32(MOD_ADR_ETH_MBTCPPort, port);
        }
        /// <summary>
        ///  getMBTCWordOrder
        /// </summary>
        /// <returns>Wordorder 
        ///    Bit 12-15 =ABCD/BADC  1011ABCD/0100BADC         
        /// </returns>
        public ushort GetMBTCWordOrder()
        {
            return getU16(MOD_ADR_ETH_MBTCORDER);
        }
        /// <summary>
        ///    setMBTWordOrder
        /// </summary>
        /// <param name="WordOrder">
        /// Value--> Wordorder. 
        ///    Bit 12-15 =ABCD/BADC  1011ABCD/0100BADC         
        /// </param>
        public void SetMBTWordOrder(ushort WordOrder)
        {
            ushort[] buffer = new ushort[1];
            buffer[0] = WordOrder;
            WriteMultipleRegisters(MOD_ADR_ETH_MBTCORDER, buffer);
        }
        public UInt32 GetMBTC_SocketTimeout()
        {
           return getU32(MOD_ADR_ETH_MBTCPTIMEOUT);
        }

        public void SetMBTC_SocketTimeout(UInt32 timeout)
        {
           setU32(MOD_ADR_ETH_MBTCPTIMEOUT, timeout);
        }
      /// <summary>
      /// Get all the ip related settings in one go.
      /// </summary>
     public IpSettings GetIpSettings()
     {
       // 14 registers cover DHCP, the two MAC words and the IP, mask, gateway and DNS values, at
       // two registers each.
       ushort[] buffer = ReadHoldingRegisters(MOD_ADR_ETH_DHCP, 14);
       return ReadIpSettings(buffer);
     }
       
     public IpSettings GetIpSettingsActual()
     {
       ushort[] buffer = ReadHoldingRegisters(MOD_ADR_ACTUAL_IP_SETTINGS, 14);
       return ReadIpSettings(buffer);
     }
      private IpSettings ReadIpSettings(ushort[] settings)
      {
       IpSettings res;
       res=new IpSettings();       
       res.Dhcp=true;
       int idx = 0;

       if (RdU32(settings, ref idx)==0)
       { 
        res.Dhcp=false;
       }

     idx=2;
     var mac =new UInt32[2];
           mac[0]=RdU32(settings, ref idx);
           mac[1]= RdU32(settings, ref idx);
           
        res.MacAddress=MacU64ToPhysicalAddress(GetMac64(mac));
        res.IpAddress = new System.Net.IPAddress(RdU32(settings, ref idx));
        res.SubnetMask = new System.Net.IPAddress(RdU32(settings, ref idx));
        res.StdGateway = new System.Net.IPAddress(RdU32(settings, ref idx));
        res.DnsServer = new System.Net.IPAddress(RdU32(settings, ref idx));
        return res;
      }

      /// <summary>
      /// Set all ip related settings in one go.
      /// Use ReloadIpSettings(bool reload) to load them. 
      /// </summary>
      public void SetIpSettings(IpSettings set)
      {

       ushort[] buffer=new ushort[14];
       

       int idx=0;
       if (set.Dhcp) 
       {
        WrU32(ref buffer,ref idx,1);
       } else
       {
         WrU32(ref buffer,ref idx,0);
       }

       // Skips the MAC registers 2–5, which stay zero in this write.
       idx=6;
      
       WrU32(ref buffer,ref idx,IpAddressToUInt32(set.IpAddress));
       WrU32(ref buffer,ref idx,IpAddressToUInt32(set.SubnetMask));
       WrU32(ref buffer,ref idx,IpAddressToUInt32(set.StdGateway));
       WrU32(ref buffer,ref idx,IpAddressToUInt32(set.DnsServer));
      
       
        WriteMultipleRegisters(MOD_ADR_ETH_DHCP, buffer);
      }

      /// <summary>
      /// Get all the modbus TCP settings in one go.
      /// </summary>
     public ModbusTcpSettings GetModbusTcpSettings()
     {     
       int idx = 0;
       ModbusTcpSettings set= new ModbusTcpSettings();

       // If the 8-register read fails, a 5-register read without the socket timeout is tried, and
       // the timeout is reported as uint.MaxValue.
       try
       {
        ushort[] buffer = ReadHoldingRegisters(MOD_ADR_ETH_MBTCPUI, 8);
        set.Id=RdU32(buffer,ref idx);
        set.Port=RdU32(buffer,ref idx);
        set.WordOrder=eMbWordOrder.BADC; //BADC, ABCD
        if ((buffer[idx]==eMbWordOrderUShort.BADC)||(buffer[idx]==eMbWordOrderUShort.ABCD))
        {
        set.WordOrder=(eMbWordOrder)(buffer[idx]);
        }
        // Skips the two word-order registers.
        RdU32(buffer,ref idx);
        set.SocketTimeout=RdU32(buffer,ref idx);
       }
       catch
       {
        ushort[] buffer = ReadHoldingRegisters(MOD_ADR_ETH_MBTCPUI, 5);
        set.Id=RdU32(buffer,ref idx);
        set.Port=RdU32(buffer,ref idx);
        set.WordOrder=eMbWordOrder.BADC; //BADC, ABCD
        if ((buffer[idx]==eMbWordOrderUShort.BADC)||(buffer[idx]==eMbWordOrderUShort.ABCD))
        {
        set.WordOrder=(eMbWordOrder)(buffer[idx]);
        }
        set.SocketTimeout=uint.MaxValue;
       }
      
        return set;
     }
      /// <summary>
      /// Set all modbus TCP settings in one go.
      /// Use ReloadIpSettings(bool reload) to load them. 
      /// </summary>
      public void SetModbusTcpSettings(ModbusTcpSettings set)
      {

       ushort[] buffer=new ushort[8];
       

       int idx=0;
       WrU32(ref buffer,ref idx,set.Id);
       WrU32(ref buffer,ref idx,set.Port);
        // The word order occupies a single register, and the next register of its two-register
        // slot stays zero.
        buffer[idx]=(ushort)(set.WordOrder);
       idx=idx+2;
       WrU32(ref buffer,ref idx,set.SocketTimeout);
       WriteMultipleRegisters(MOD_ADR_ETH_MBTCPUI, buffer);
      }

      public void ReloadIpSettings(bool reset)
      {

          ushort inp = 0x00ff;
          // false writes 0x00ff and true writes 0xffff, which is the factory-defaults command.
          if (reset) inp = 0xffff;
          setU16(MOD_ADR_ETH_STORE, inp);
         
      }

      public void ApplyIpSettingsAfterReset()
      {         
          ushort[] buffer=new ushort[1];
          buffer[0]=0xff00;
          WriteMultipleRegisters(MOD_ADR_ETH_STORE, buffer);
       
      }

      public MBusDat GetMBusSet()
      {
      int idx=0;
      MBusDat set=new MBusDat();
      ushort[] buffer=ReadHoldingRegisters(MOD_ADR_MBUS_DAT,10);
      set.PrimAdr =(byte)RdU32(buffer, ref idx);
      set.Id =HexToHexString(RdU32(buffer, ref idx));
      set.Medium =(byte)RdU32(buffer, ref idx);
      set.Baudrate =(byte)RdU32(buffer, ref idx);
      set.Mfc =MfcToString((ushort)RdU32(buffer, ref idx));

      return set;
      }

      public void  SetMBusSet(MBusDat dat)
      {
      int idx=0;
      ushort[] b=new ushort[10];
      WrU32(ref b,ref idx,dat.PrimAdr); 
      WrU32(ref b,ref idx,HexStringToHex(dat.Id)); 
      WrU32(ref b,ref idx,dat.Medium); 
      WrU32(ref b,ref idx,dat.Baudrate);
      WrU32(ref b,ref idx,StringToMfc(dat.Mfc));            
      WriteMultipleRegisters(MOD_ADR_MBUS_DAT, b);
    
      }

      private UInt32 HexStringToHex(string str)
      {
        return UInt32.Parse(str,System.Globalization.NumberStyles.HexNumber);
      }

      private string HexToHexString(UInt32 h)
      {
      return  h.ToString("X8");
      }

     private ushort StringToMfc( string mfc)
     {
      char[] a=mfc.ToCharArray();
     // Packs three letters into five bits each, counted from '@' (0x40). "ABC" gives 1·1024 + 2·32
     // + 3 = 1091. The string must have at least three characters.
     return (ushort)( ((a[0]-0x40)*1024)+ ((a[1]-0x40)*32) + (a[2]-0x40) );
      
     }
     private string MfcToString(ushort mfc)
     {

       string str;
       char[] a=new char[3];
       // A value of 0 is reported as "Unknown" instead of being decoded.
       if(mfc != 0)
       {

         a[0]  = (char)((mfc/1024) +  0x40);
         
         a[1] = (char)((int)((mfc - ((a[0] -0x40)*1024)) / 32 + 0x40));
         
         a[2] = (char)( (int)(  mfc -  ((a[0] -0x40)*1024) - ((a[1]-0x40)*32) ) + (0x40)) ;    
         str=string.Format("{0}{1}{2}", a[0], a[1], a[2]);
        
       } else{      
        str="Unknown";
       }

       return str;
     }

    public List<MBusVal> GetMBusValSet()
    {
      int idx=0;
      int count;
      List<MBusVal> dat=new List<MBusVal>();

      // Reads 82 registers: a U32 count followed by up to 20 pairs of U32 values.
      ushort[] buffer=ReadHoldingRegisters(MOD_ADR_MBUS_VAL,82); 
      {
        count = (ushort)RdU32(buffer, ref idx);
       
        for (int i = 0; i < (count); i++)
        {
          dat.Add(new MBusVal(RdU32(buffer, ref idx), RdU32(buffer, ref idx)));

        }
      }

      return dat;
    }

    
    public void  SetMBusValSet(List<MBusVal> dat)
    {
     int idx=0;
     int i=0;
     // The buffer holds a U32 count followed by two U32 values per entry, so 3 entries need 2 + 12
     // = 14 registers.
     ushort[] b=new ushort[2+dat.Count*(4)];

     WrU32(ref b,ref idx,(uint)dat.Count);

     foreach(var v in dat)
     {

      WrU32(ref b,ref idx,dat[i].valueIdx);
      WrU32(ref b,ref idx,dat[i].unitIdx);

      i++;

     }            
     WriteMultipleRegisters(MOD_ADR_MBUS_VAL, b);
    
    }

    public ProfiDat GetProfiSet()
      {
      int idx=0;
      ProfiDat set=new ProfiDat();
      ushort[] buffer=ReadHoldingRegisters(MOD_ADR_PROFI_DAT,2);
      set.StatAddr =(byte)RdU32(buffer, ref idx);
      

      return set;
      }

      public void  SetProfiSet(ProfiDat dat)
      {
      int idx=0;
      ushort[] b=new ushort[2];
      WrU32(ref b,ref idx,dat.StatAddr); 
      
      WriteMultipleRegisters(MOD_ADR_PROFI_DAT, b);
    
      }

    public List<ProfiVal> GetProfiValSet()
    {
      int idx=0;
      int count;
      List<ProfiVal> dat=new List<ProfiVal>();

      ushort[] buffer=ReadHoldingRegisters(MOD_ADR_PROFI_VAL,82); 
      {
        count = (ushort)RdU32(buffer, ref idx);
       
        for (int i = 0; i < (count); i++)
        {
          dat.Add(new ProfiVal(RdU32(buffer, ref idx), RdU32(buffer, ref idx)));

        }
      }

      return dat;
    }

    
    public void  SetProfiValSet(List<ProfiVal> dat)
    {
     int idx=0;
     int i=0;
     ushort[] b=new ushort[2+dat.Count*(4)];

     WrU32(ref b,ref idx,(uint)dat.Count);

     foreach(var v in dat)
     {

      WrU32(ref b,ref idx,dat[i].valueIdx);
      WrU32(ref b,ref idx,dat[i].unitIdx);

      i++;

     }            
     WriteMultipleRegisters(MOD_ADR_PROFI_VAL, b);
    
    }

        /// <summary>
        /// Set all units in one go
        /// </summary>
        /// <param name="dat"></param>
        public void SetUnitSet(UnitSet dat)
        {
            int idx = 0;
            ushort[] b = new ushort[6];
            WrU32(ref b, ref idx, dat.Temp); 
            WrU32(ref b, ref idx, dat.Pres); 
            WrU32(ref b, ref idx, dat.AbsHum);
            WriteMultipleRegisters(MOD_ADR_UNITSET, b);
        }

    // Read all unit settings in one go
        public UnitSet GetUnitSet()
        {
            int idx = 0;
            UnitSet dat = new UnitSet();
            ushort[] buffer = ReadHoldingRegisters(MOD_ADR_UNITSET, 6);     
            dat.Temp = (ushort)RdU32(buffer, ref idx);
            dat.Pres = (ushort)RdU32(buffer, ref idx);
            dat.AbsHum = (ushort)RdU32(buffer, ref idx);
            return dat;
        }

        public void  SwitchToSdi() 
        {

         // Writes 0 to the same secure register that ShowTestScreen uses.
         writeSecureRegister(64456, 0);
        }

        /// <summary>
        /// IO-Link settings
        /// </summary>
        public uint GetIOLVendorID() {
            return getU32(MOD_ADR_IOL_VENDORID);
        }
        public void SetIOLVendorID(uint value) {
            setU32(MOD_ADR_IOL_VENDORID, value);
        }
        public uint GetIOLDeviceID() {
            return getU32(MOD_ADR_IOL_DEVICEID);
        }
        public void SetIOLDeviceID(uint value) {
            setU32(MOD_ADR_IOL_DEVICEID, value);
        }

        public string GetIOLVendorName() {
            ushort[] b = ReadHoldingRegisters(MOD_ADR_IOL_VENDORNAME, MOD_ADR_IOL_VENDORNAMESIZE);
            return RegisterToString(b);
        }
        public void SetIOLVendorName(string value) {
            WriteMultipleRegisters(MOD_ADR_IOL_VENDORNAME, StringToRegister(value));
        }
        public string GetIOLVendorText() {
            ushort[] b = ReadHoldingRegisters(MOD_ADR_IOL_VENDORTEXT, MOD_ADR_IOL_VENDORTEXTSIZE);
            return RegisterToString(b);
        }
        public void SetIOLVendorText(string value) {
            WriteMultipleRegisters(MOD_ADR_IOL_VENDORTEXT, StringToRegister(value));
        }

        public string GetIOLProductName() {
            ushort[] b = ReadHoldingRegisters(MOD_ADR_IOL_PRODUCTNAME, MOD_ADR_IOL_PRODUCTNAMESIZE);
            return RegisterToString(b);
        }
        public void SetIOLProductName(string value) {
            WriteMultipleRegisters(MOD_ADR_IOL_PRODUCTNAME,StringToRegister(value));
        }
        public string GetIOLProductID() {
            ushort[] b = ReadHoldingRegisters(MOD_ADR_IOL_PRODUCTID, MOD_ADR_IOL_PRODUCTIDSIZE);
            return RegisterToString(b);
        }
        public void SetIOLProductID(string value) {
            WriteMultipleRegisters(MOD_ADR_IOL_PRODUCTID, StringToRegister(value));
        }
        public string GetIOLProductText() {
            ushort[] b = ReadHoldingRegisters(MOD_ADR_IOL_PRODUCTTEXT, MOD_ADR_IOL_PRODUCTTEXTSIZE);
            return RegisterToString(b);
        }
        public void SetIOLProductText(string value) {
            WriteMultipleRegisters(MOD_ADR_IOL_PRODUCTTEXT, StringToRegister(value));
        }
        public string GetIOLProductURI() {
            ushort[] b = ReadHoldingRegisters(MOD_ADR_IOL_PRODUCTURI, MOD_ADR_IOL_PRODUCTURISIZE);
            return RegisterToString(b);
        }
        public void SetIOLProductURI(string value) {
            WriteMultipleRegisters(MOD_ADR_IOL_PRODUCTURI, StringToRegister(value));
        }
        public void RestoreIOLDefaults() {
            // The value writes 0xFF00 into both halves of the U32, matching the documented
            // default-load command.
            setU32(MOD_ADR_IOL_DEFAULTS, 0xFF00FF00);
        }

        /// <summary>
        /// Some members share values (Profibus and Relais are both 128, Direction and
        /// Additional_Alarm are both 64, Sdi and Opt_x are both 16). The flag value alone therefore
        /// cannot tell them apart.
        /// </summary>
        public enum eOption
        {
            None = 0,
            Analog = 1,
            Ethernet = 2,
            MBus = 4,
            Sdi = 16,
            Pressure = 32,
            Direction = 64,
            Profibus = 128,
            Relais = 128,
            Additional_Alarm = 64,
            HART = 256,
            ProfiNet = 512,
            Second_Cal_Curve = 1024,
            CondensHeater = 2048,
            Bluetooth = 4096,
            Temperature = 8192,
            IOLink = 16384,
            Opt_x = 16,
            /// <summary>
            /// Second analog output channel.
            /// </summary>
            AnalogOut2 = 32768,
        }
    #endregion 
    }
}
