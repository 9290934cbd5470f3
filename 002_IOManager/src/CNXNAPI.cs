using System;
using System.Runtime.InteropServices;


namespace IOManager
{
    public enum CNXNAPI_STATUS
    {   
        /// <summary>
        /// Values are implicit and sequential from 0, so new codes must be appended at the end to
        /// keep existing numbers stable across the native boundary.
        /// </summary>
        CNXNAPI_SUCCESS = 0,
        CNXNAPI_FAILED,
        CNXNAPI_TIMEOUT,
        CNXNAPI_NOT_CONNECTED,
        CNXNAPI_INVALID_INSTANCE,
        CNXNAPI_UNSUPPORTED_FUNCTION
    }
   
    public enum CNXNAPI_CONNECTIONTYPE
    {
        /// <summary>
        /// The numeric value is what crosses to native code, so the order of members must not
        /// change.
        /// </summary>
        CNXNAPI_ETHERNET_CONNECTION = 0x00,    //Ethernet connection
        CNXNAPI_USB_CONNECTION,                //USB connection

    };
    public enum CNXNAPI_COMMUNICATIONTYPE
    {
        CNXNAPI_RTOS_FPGA = 0x00,              //RTOS FPGA
        CNXNAPI_RTOS_MICRO,                    //RTOS Microcontroller
        CNXNAPI_LEG_FPGA,                      //Legacy FPGA
        CNXNAPI_LEG_MICRO                      //Legacy Microcontroller
    }  
    /// <summary>
    /// Success is not zero here: TRANSFER_STATUS_SUCCESS falls at 4, so checks must compare against
    /// it by name rather than treat 0 as success.
    /// </summary>
    public enum CNXNAPI_DATATRANSFERSTATUS
    {
        /** \brief Send failed. Data was not sent */
        TRANSFER_STATUS_SENDFAILED = 0x00,

        /** \brief Receive timeout. A response was not received in the defined timeout period */
        TRANSFER_STATUS_RCVTIMEOUT,

        /** \brief Invalid response. A response was received but it was invalid */
        TRANSFER_STATUS_INVALIDRSP,

        TRANSFER_STATUS_BINSEND_ERROR,

        /** \brief The requested data transfer was successful*/
        TRANSFER_STATUS_SUCCESS,
        TRANSFER_STATUS_CONNECTERROR,



        /// <summary>
        /// These follow the connect error and take values 6 to 11; inserting a member above them
        /// shifts every one of them.
        /// </summary>
        TRANSFER_STATUS_DDR_CRC_ERR,
        TRANSFER_STATUS_FLASH_INIT_ERR,
        TRANSFER_STATUS_FLASH_READ_ERR,
        TRANSFER_STATUS_FLASH_ERASE_ERR,
        TRANSFER_STATUS_FLASH_WRITE_ERR,
        TRANSFER_STATUS_FLASH_CRC_ERR
    }

    /// <summary>
    /// Function IDs supported for USB and Ethernet connections
    /// </summary>
    public enum CNXNAPI_FUNCTIONID
    {
        /// <summary>
        /// Explicit values are sent as function IDs; keep them fixed when adding new entries.
        /// </summary>
        CNXNAPI_ENABLEAWG = 0x1A,
        CNXNAPI_SETCLKMODE = 0x1B,
        CNXNAPI_LOADFW = 0x1C,
        CNXNAPI_UPDATESILAB = 0x1D,
        CNXNAPI_SETATTENUATION = 0x1E,
    }

    /// <summary>
    /// Function types
    /// </summary>
    public enum CNXNAPI_FUNCTIONTYPE
    {
        /// <summary>
        /// Explicit values identify the function type; changing one changes what is sent.
        /// </summary>
        CNXNAPI_STREAMFUNC = 0xF1,
        CNXNAPI_AWGFUNC = 0xF2,
    }

    /// <summary>
    /// Type of register access 
    /// </summary>
    public enum CNXNAPI_REGISTERACCESS
    {
        CNXNAPI_READ,
        CNXNAPI_WRITE
    }

    /// <summary>
    ///Parameters for EEProm Read
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CNXNAPI_EEPromParam
    {
        /// <summary>
        /// U8 marshals each address as a 64-bit unsigned value, so the native side must use 64-bit
        /// fields in the same order.
        /// </summary>
        [MarshalAs(UnmanagedType.U8)]
        public UInt64 startAddress;      //start address for read/write
        [MarshalAs(UnmanagedType.U8)]
        public UInt64 endAddress;      //end address for read/write
        [MarshalAs(UnmanagedType.U8)]
        public UInt64 MainHeaderStartingAddress;      //start address for the main header, used for header-based modes
        /// <summary>
        /// The remaining fields are 32-bit signed; sequential layout means field order here must
        /// match the native struct exactly.
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public Int32 packetSize;        //Packet size
        [MarshalAs(UnmanagedType.I4)]
        public Int32 headerInfoSize;    //Header size of every block
        [MarshalAs(UnmanagedType.I4)]
        public Int32 PacketHeaderIdx;  //Header index of the packet header 
        [MarshalAs(UnmanagedType.I4)]
        public Int32 IsArrayBit;  //Header index of the IsArray index
        [MarshalAs(UnmanagedType.I4)]
        public Int32 NbrOfVariablesIdx;  //Header index of the NbrOfVariables
        [MarshalAs(UnmanagedType.I4)]
        public Int32 SizeIndex;  //Header index of the Size
        [MarshalAs(UnmanagedType.I4)]
        public Int32 ArrayHeaderSize; //Header size of each Array Variable
        [MarshalAs(UnmanagedType.I4)]
        public Int32 SingleDataHeaderSize; //Header size of each Single Variable
    }
 
    /// <summary>
    /// Board Info Structure
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BoardInfo
    {
        /// <summary>
        /// The native struct lays out a 16-bit ID followed by inline fixed-size character arrays.
        /// </summary>
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 boardID;                        //Board ID
        /// <summary>
        /// ByValTStr with SizeConst reserves an inline buffer including the terminator, so at most
        /// 7 characters of revision text come back.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string HWRev;                          //Returns the Hardware Revision
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
        public string FWRev;                          //Returns the Firmware Revision
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
        public string FPGARev;                         //Returns the FPGA Revision
        /// <summary>
        /// 21 characters inline, leaving 20 usable for the serial number after the terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)]
        public string SN;                            //Returns the Serial number of the Board
    };

    /// <summary>
    /// USB Device Info Structure
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct UsbDevieInfo
    {
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 v_id;                           //Returns the Vendor ID of the USB connection
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 p_id;                           //Returns the Product ID of the USB connection
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 port;                           //Returns the port ID of the USB connection
        /// <summary>
        /// Inline 20-character buffer; longer names are cut to fit with its terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string deviceName;                     //Returns character string of device name
    } 
    /// <summary>
    /// Ethernet Device Info Structure
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct EthernetInfo
    {
        /// <summary>
        /// IP Adrress of the Ethernet device
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string IPAddress;
        /// <summary>
        /// Subnet Mask of the Ethernet device
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string mask;
        /// <summary>
        /// 16 characters holds a dotted IPv4 address of up to 15 characters plus the terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string gateway;
        /// <summary>
        /// 18 characters holds a colon-separated MAC of 17 characters plus the terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 18)]
        public string MAC;
    }

    /// <summary>
    /// FW Information structure
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FWInfo
    {
        /// <summary>
        /// ID of the firmware
        /// </summary>
        public Int32 FWDeviceID;
        /// <summary>
        /// Firmware version
        /// </summary>
        public Int32 FWRev;
        /// <summary>
        /// Date and the firmware was built
        /// </summary>
        public string DateAndTime;
    }

    /// <summary>
    /// register information
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RegisterInfo
    {
        /// <summary>
        /// Both fields are 16-bit unsigned, giving a 4-byte struct.
        /// </summary>
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 index;                           
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 address;
    }
    
    /// <summary>
    /// enum for I2CRate 
    /// </summary>
    public enum I2CRate
    {
        /// <summary>
        /// The numeric values do not follow rate order; 100K is 0 and 400K is 1, so map by name,
        /// not by comparing values.
        /// </summary>
        I2C_100K = 0,
        I2C_400K,
        I2C_10K,
        I2C_50K,
        I2C_200K,
        I2C_300K
    }

    /// <summary>
    /// structure for I2CBlockInfo 
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BlockInfo
    {
        [MarshalAs(UnmanagedType.U4)]
        public uint startingAddress;
        [MarshalAs(UnmanagedType.I4)]
        public int length;
    }

    /// <summary>
    /// Serial Device Info structure
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CNX_SerialDevieInfo
    {
        /// <summary>
        /// Each name is an inline 100-character buffer, so the struct holds 300 characters in
        /// total.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
        public string CNX_PortName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
        public string CNX_PortDescr;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
        public string CNX_PortType;

    }

    /// <summary>
    /// USB Device Info structure
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CNX_UsbDevieInfo
    {
        /// <summary>
        /// Same layout as UsbDevieInfo; the two must stay field-for-field identical if values are
        /// copied between them.
        /// </summary>
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 CNX_v_id;                           //Returns the Vendor ID of the USB connection
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 CNX_p_id;                           //Returns the Product ID of the USB connection
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 CNX_port;                           //Returns the port ID of the USB connection
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string CNX_deviceName;                     //Returns character string of device name
    }


    [StructLayout(LayoutKind.Sequential)]
    public struct mlconnection_api_version
    {
        /// <summary>
        /// Three 32-bit ints in order major, minor, revision, matching the native version struct.
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public int major;
        [MarshalAs(UnmanagedType.I4)]
        public int minor;
        [MarshalAs(UnmanagedType.I4)]
        public int revision;
    }
}
