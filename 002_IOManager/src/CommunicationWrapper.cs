/*
 * Wraps a native communication library through P/Invoke, pairing each cdecl export with a managed
 * method that forwards its arguments and returns the native status code unchanged. The constructor
 * gets a native handle from the library's factory export and stores it. Every handle-based wrapper
 * passes that handle as the first argument, so DestroyInstance belongs at the end of an object's
 * use. APIVersion and the static GetAllUsbDevices need no handle. Most wrappers carry AddToLog,
 * while UpdateFirmware and ExtractHexData write their results to the console instead.
 */
using System;
using System.Runtime.InteropServices;

namespace IOManager
{
    public class CommunicationWrapper
    {
        /// <summary>
        /// A bare file name, so the DLL is found through the normal Windows library search order;
        /// every DllImport in the class uses this constant.
        /// </summary>
        public const string DLLPATH = "CommunicationManager.dll";

        /// <summary>
        /// EntryPoint maps this managed name onto the export's different spelling, while the other
        /// imports rely on their managed names matching the exported symbols exactly.
        /// </summary>
        [DllImport(DLLPATH, EntryPoint = "mlcommunication_api_version", CallingConvention = CallingConvention.Cdecl)]
        public static extern mlconnection_api_version mlcommunication_APIVersion();

        /// <summary>
        /// Although this is an instance method, it ignores the stored handle and returns the
        /// version struct by value from the native call.
        /// </summary>
        [AddToLog]
        public mlconnection_api_version APIVersion()
        {
            return mlcommunication_APIVersion();
        }

        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr mlcommunication_createInstance(CNXNAPI_COMMUNICATIONTYPE comType, CNXNAPI_CONNECTIONTYPE conType);

        [AddToLog]
        public CommunicationWrapper(CNXNAPI_COMMUNICATIONTYPE comType, CNXNAPI_CONNECTIONTYPE conType)
        {
            // The returned pointer is kept in the readonly field for the object's lifetime and
            // passed as the first argument by each handle-based wrapper.
            instance = mlcommunication_createInstance(comType, conType);
        }

        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern void mlcommunication_destroyInstance(IntPtr mlcommunicationapi);

        [AddToLog]
        public void DestroyInstance()
        {
            // Releases the native instance, but the readonly field keeps its value after this
            // call.
            mlcommunication_destroyInstance(this.instance);
        }

        /// <summary>
        /// CharSet.Ansi marshals the IP string as a null-terminated single-byte char pointer.
        /// </summary>
        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern CNXNAPI_STATUS mlcommunication_openConnection(IntPtr instance, string IP);

        [AddToLog]
        public CNXNAPI_STATUS OpenConnection(string IP)
        {
            return mlcommunication_openConnection(this.instance, IP);
        }

        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern CNXNAPI_STATUS mlcommunication_closeConnection(IntPtr instance);

        [AddToLog]
        public CNXNAPI_STATUS CloseConnection()
        {
            return mlcommunication_closeConnection(this.instance);
        }

        /// <summary>
        /// RegisterInfo goes by value, while t_data is passed by reference so the native side can
        /// read or write it, depending on the access kind in t_rw.
        /// </summary>
        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern CNXNAPI_STATUS mlcommunication_accessRegister(IntPtr instance, CNXNAPI_REGISTERACCESS t_rw, RegisterInfo t_info, ref ushort t_data);

        [AddToLog]
        public CNXNAPI_STATUS AccessRegister(CNXNAPI_REGISTERACCESS t_rw, RegisterInfo t_info, ref ushort t_data)
        {
            return mlcommunication_accessRegister(instance, t_rw, t_info, ref t_data);
        }

        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern CNXNAPI_STATUS mlcommunication_readBoardID(IntPtr instance, ref ushort bid);

        [AddToLog]
        public CNXNAPI_STATUS ReadBoardID(ref ushort bid)
        {
            return mlcommunication_readBoardID(instance, ref bid);
        }

        /// <summary>
        /// Both arrays are passed as pointers to their first elements, and numOfBlocks tells the
        /// native side how many BlockInfo entries to walk. req is passed by reference, so the
        /// native side can update it.
        /// </summary>
        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern CNXNAPI_STATUS mlcommunication_blockWrite(IntPtr instance, int numOfBlocks, BlockInfo[] info, byte[] data, ref int req);

        [AddToLog]
        public CNXNAPI_STATUS BlockWrite(int numOfBlocks, BlockInfo[] info, byte[] data, ref int req)
        {
            return mlcommunication_blockWrite(this.instance, numOfBlocks, info, data, ref req);
        }

        /// <summary>
        /// rcvData must be allocated by the caller at a size that fits the requested blocks. A byte
        /// array is blittable and is pinned for the call, so native writes land directly in it.
        /// </summary>
        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern CNXNAPI_STATUS mlcommunication_blockRead(IntPtr instance, int numOfBlocks, BlockInfo[] info, byte[] rcvData, ref int req);

        [AddToLog]
        public CNXNAPI_STATUS BlockRead(int numOfBlocks, BlockInfo[] info, byte[] rcvData, ref int req)
        {
            return mlcommunication_blockRead(this.instance, numOfBlocks, info, rcvData, ref req);
        }

        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern CNXNAPI_STATUS mlcommunication_accessDaughterCardRegister(IntPtr instance, UInt16 Read_Write, UInt16 DC_I2C_add, UInt16 DC_I2C_data, UInt16 Reg, ref UInt16 Data);

        [AddToLog]
        public CNXNAPI_STATUS AccessDaughterCardRegister(UInt16 Read_Write, UInt16 DC_I2C_add, UInt16 DC_I2C_data, UInt16 Reg, ref UInt16 Data)
        {
            return mlcommunication_accessDaughterCardRegister(this.instance, Read_Write, DC_I2C_add, DC_I2C_data, Reg, ref Data);
        }

        /// <summary>
        /// Both the extern and the wrapper default receiveTO to -1, so callers that omit it pass -1
        /// through to the native side.
        /// </summary>
        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern CNXNAPI_STATUS mlcommunication_executeHWFunction(IntPtr instance, CNXNAPI_FUNCTIONTYPE functionType, CNXNAPI_FUNCTIONID functionID, byte[] data, int dataSize, ref int req, int receiveTO = -1);

        [AddToLog]
        public CNXNAPI_STATUS ExecuteHWFunction(CNXNAPI_FUNCTIONTYPE functionType, CNXNAPI_FUNCTIONID functionID, byte[] data, int dataSize, ref int req, int receiveTO = -1)
        {
            return mlcommunication_executeHWFunction(this.instance, functionType, functionID, data, dataSize, ref req, receiveTO);
        }

        /// <summary>
        /// info is passed by reference so the native side can fill the caller's struct. The setter
        /// below sends its struct by value instead.
        /// </summary>
        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern CNXNAPI_STATUS mlcommunication_getEthernetInfo(IntPtr instance, ref EthernetInfo info);

        [AddToLog]
        public CNXNAPI_STATUS GetEthernetInfo(ref EthernetInfo info)
        {
            return mlcommunication_getEthernetInfo(this.instance, ref info);
        }

        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern CNXNAPI_STATUS mlcommunication_setEthernetInfo(IntPtr instance, EthernetInfo info);

        [AddToLog]
        public CNXNAPI_STATUS SetEthernetInfo(EthernetInfo info)
        {
            return mlcommunication_setEthernetInfo(this.instance, info);
        }

        // get board info
        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern CNXNAPI_STATUS mlcommunication_getBoardInfo(IntPtr instance, ref BoardInfo info);

        [AddToLog]
        public CNXNAPI_STATUS GetBoardInfo(ref BoardInfo info)
        {
            return mlcommunication_getBoardInfo(this.instance, ref info);
        }

        // set DHCP mode on/off
        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern CNXNAPI_STATUS mlcommunication_setDHCPMode(IntPtr instance, bool isOn);

        /// <summary>
        /// With default marshaling, bool crosses as a 4-byte Win32 BOOL, both here and in
        /// GetDHCPMode's by-reference argument.
        /// </summary>
        [AddToLog]
        public CNXNAPI_STATUS SetDHCPMode(bool isOn)
        {
            return mlcommunication_setDHCPMode(this.instance, isOn);
        }

        // get DHCP mode on/off
        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern CNXNAPI_STATUS mlcommunication_getDHCPMode(IntPtr instance, ref bool isOn);

        [AddToLog]
        public CNXNAPI_STATUS GetDHCPMode(ref bool isOn)
        {
            return mlcommunication_getDHCPMode(this.instance, ref isOn);
        }

        /// <summary>
        /// [Out] makes the marshaler copy the native-filled elements back into the caller's array.
        /// The caller sizes that array, and nDevices travels by reference.
        /// </summary>
        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern CNXNAPI_STATUS mlcommunication_getAllUsbDevices([Out] UsbDevieInfo[] devices, ref int nDevices);

        /// <summary>
        /// Static, because enumeration needs no native instance, so it can run before any wrapper
        /// is constructed.
        /// </summary>
        [AddToLog]
        public static CNXNAPI_STATUS GetAllUsbDevices(UsbDevieInfo[] mlDevices, ref int nDevices)
        {
            return mlcommunication_getAllUsbDevices(mlDevices, ref nDevices);
        }

        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern CNXNAPI_STATUS mlcommunication_send(IntPtr instance, byte[] data, int dataLength, int timeout);

        [AddToLog]
        public CNXNAPI_STATUS Send(byte[] data, int dataLength, int timeout)
        {
            return mlcommunication_send(instance, data, dataLength, timeout);
        }

        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern CNXNAPI_STATUS mlcommunication_receive(IntPtr instance, byte[] data, int dataLength, int timeout, ref int receiveLength);

        /// <summary>
        /// dataLength gives the buffer capacity, and the native side reports the count it actually
        /// received through receiveLength.
        /// </summary>
        [AddToLog]
        public CNXNAPI_STATUS Receive(byte[] data, int dataLength, int timeout, ref int receiveLength)
        {
            return mlcommunication_receive(instance, data, dataLength, timeout, ref receiveLength);
        }

        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern CNXNAPI_STATUS mlcommunication_sendBinaryData(IntPtr instance, byte[] data, int length, int rcvTimeout, string IP, ref CNXNAPI_DATATRANSFERSTATUS status);

        [AddToLog]
        public CNXNAPI_STATUS SendBinaryData(byte[] data, int length, int rcvTimeout, string IP, ref CNXNAPI_DATATRANSFERSTATUS status)
        {
            return mlcommunication_sendBinaryData(instance, data, length, rcvTimeout, IP, ref status);
        }

        // Firmware upload
        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern CNXNAPI_STATUS mlcommunication_startBootloader(IntPtr instance);

        [AddToLog]
        public CNXNAPI_STATUS StartBootloader()
        {
            return mlcommunication_startBootloader(this.instance);
        }

        /// <summary>
        /// Private, so firmware updates only go through UpdateFirmware, which fixes the length and
        /// timeout arguments.
        /// </summary>
        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern CNXNAPI_STATUS mlcommunication_updateFirmware(IntPtr instance, byte[] data, int length, int rcvTimeout, string IP);


        public CNXNAPI_STATUS UpdateFirmware(byte[] firmware, string ip)
        {
            // The length comes from the array itself, and the timeout is fixed at 60. For example,
            // a 4096-byte image is sent with length 4096 and rcvTimeout 60.
            var result = mlcommunication_updateFirmware(this.instance, firmware, firmware.Length, 60, ip);
            Console.WriteLine("UpdateFirmware result: " + result.ToString());
            return result;
        }


        /// <summary>
        /// The native side returns a pointer to a buffer it filled and reports that buffer's byte
        /// count in fileLen.
        /// </summary>
        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern CNXNAPI_STATUS mlcommunication_ExtractHexData(
        IntPtr instance,
        [MarshalAs(UnmanagedType.LPStr)] string filepath,
        out IntPtr outData,
        out uint fileLen);

        public byte[] ExtractHexData(string filePath, out uint fileLen)
        {
            fileLen = 0;
            IntPtr dataPtr;
            var status = mlcommunication_ExtractHexData(this.instance, filePath, out dataPtr, out fileLen);

            Console.WriteLine($"ExtractHexData result: {status}, fileLen={fileLen}");
            // On a failing status or a zero length, this returns a shared empty array rather than
            // null. Callers then see an empty result whether the call failed or the data was
            // empty.
            if (status != CNXNAPI_STATUS.CNXNAPI_SUCCESS || fileLen == 0)
                return Array.Empty<byte>();

            // The array is sized from the native length, and the copy needs an int count. For
            // example, fileLen 1024 gives a 1024-byte array filled by copying 1024 bytes from
            // dataPtr.
            byte[] managedArray = new byte[fileLen];
            Marshal.Copy(dataPtr, managedArray, 0, (int)fileLen);
            // The free comes after the copy, so the returned array no longer depends on native
            // memory. Freeing first would leave Marshal.Copy reading released memory.
            Marshal.FreeHGlobal(dataPtr); // free memory
            return managedArray;
        }


        /// <summary>
        /// Set once in the constructor and never reassigned, it is the handle that handle-based
        /// wrappers pass to the native side.
        /// </summary>
        private readonly IntPtr instance;
    }
}
