using System;

namespace IOManager
{
    /// <summary>
    /// Enum defining the connection status
    /// </summary>    

    public enum CONNECTIONSTATUS
    {
        /// <summary>
        /// CONNECTION_INVALID_INPUT sits after the values shared with CNXNAPI_STATUS, so the first
        /// six map one-to-one by number.
        /// </summary>
        CONNECTION_SUCCESS = 0x00,
        CONNECTION_FAILED,
        CONNECTION_TIMEOUT,
        CONNECTION_NOT_CONNECTED,
        CONNECTION_INVALID_INSTANCE,
        CONNECTION_UNSUPPORTED_FUNCTION,
        CONNECTION_INVALID_INPUT
    }


    /// <summary>
    /// Enum defining the Microchip device types
    /// </summary>    
    public enum DEVICETYPE
    {
        QDD = 0x00,
        OSFP,
        ML4064_TR,
        ML4064_112,
        SFP_DD,
        QSFP,
        ML4062_TR,
        DSFP,
        /// <summary>
        /// Explicit values put ML4062_CNT at 9 and OSFP_XD at 8; implicit DSFP is 7, so no value is
        /// duplicated.
        /// </summary>
        ML4062_CNT = 0x09,
        OSFP_XD = 0x08
    }
    /// <summary>
    /// Enum defining the connection type
    /// </summary>    
    public enum CONNECTIONTYPE
    {
        /// <summary>
        /// Ethernet and USB share their numbers with CNXNAPI_CONNECTIONTYPE.
        /// </summary>
        ETHERNET_CONNECTION = 0x00,   
        USB_CONNECTION,
        SERIAL_CONNECTION,
        VISA_CONNECTION,
        INTERCONNECT_CONNECTION
    };

    public enum DETECTIONTYPE
    {
        ONLINE = 0,
        OFFLINE,
    }
}
