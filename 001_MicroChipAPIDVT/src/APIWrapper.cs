/*
 * Wraps a native bootloader library through P/Invoke so managed code can find devices, open a USB
 * or Ethernet connection, send bootloader commands, load, encrypt, decrypt or dump hex images, and
 * ping a host. Each constructor asks the native side for an instance handle and stores it in
 * apiInstance. Every instance method passes that handle straight to its native entry point and
 * returns the native success flag. Dispose or the finalizer releases the handle. EnumerateDevices
 * and Ping never touch the handle.
 */
using System;
using System.Runtime.InteropServices;

namespace MicroChipAPI_DVT
{
    /// <summary>
    /// Passed by value to native code, so each member's integer is its declaration position
    /// starting at 0; inserting or reordering members changes what the library receives.
    /// </summary>
    public enum DEVICETYPE
    {
        MLDEVICEUNKNOWN,
        MLBERT,
        ML4054,
        MLDSO,
        SFP,
        TDA,
        AT4039E,
        ML4003BX,
        TDR,
        OPTICAL_SWITCH,
        CFP_CFP2,
        CFP4,
        CFP8,
        QSFP,
        SFPDD,
        UQSFP,
        QSFPDD,
        ML4062,
        OSFP,
        ODVT,
        ANALYSER_QSFP,
        ANALYSER_SFP,
	    HE_QDD,
        HE_QSFP,
        HE_SFP,
        ANALYSER_QDD,
        ANALYSER_OSFP,
	    OSFPTR
    };

    /// <summary>
    /// SendCommand takes a char rather than this enum, so passing one of these needs a cast, e.g.
    /// ERASE_FLASH becomes char 2.
    /// </summary>
    public enum T_COMMANDS
    {
        READ_BOOT_INFO = 1,  // command to read boot info from boot loader
        ERASE_FLASH = 2,  // erase flash command
        PROGRAM_FLASH = 3,  // program AND verify flash Command
        READ_CRC = 4,  // read crc command. if disabled error 
        JMP_TO_APP = 5     // jump to application
    } ;
    /// <summary>
    /// NULL is the value Ping sets before the native call, which then overwrites it through the ref
    /// parameter.
    /// </summary>
    public enum PINGRESULT
    {
        REQUESTTIMEOUT,
        RECEIVEDECHOREPLY,
        NULL
    }
    /// <summary>
    /// Thrown without a message by Ping when the native ping call reports failure.
    /// </summary>
    public class PingException : Exception
    {
        public PingException() { }
        public PingException(string message) : base(message) { }
    }
    public class APIWrapper : IDisposable
    {

        /// <summary>
        /// Native instance handle; 0 means none is held, both after the parameterless constructor
        /// and after Dispose.
        /// </summary>
        nint apiInstance;
        const string DLLPath = @"MicroChipAPILib.dll";

        /// <summary>
        /// The native side writes instance numbers into the caller's array and returns how many it
        /// wrote.
        /// </summary>
        [DllImport(DLLPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "mlblapi_enumerateDevices")]
        static extern int apiEnumerateDevices(DEVICETYPE type, UInt16[] Instances);

        [DllImport(DLLPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "mlblapi_createUSBInstance")]
        static extern nint apiCreateUSBBootLoader(DEVICETYPE type, UInt16 instanceNum);

        [DllImport(DLLPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "mlblapi_createEthInstance")]
        static extern nint apiCreateEthBootLoader(string IP);

        [DllImport(DLLPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "mlblapi_destroyInstance")]
        static extern nint apiDestroyInstance(nint Instance);

        /// <summary>
        /// I1 makes the marshaller read a one-byte bool; the default would read a four-byte Win32
        /// BOOL.
        /// </summary>
        [DllImport(DLLPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "mlblapi_openPort")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool apiOpenUSBPort(nint Instance);

        [DllImport(DLLPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "mlblapi_closePort")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool apiClosePort(nint Instance);

        [DllImport(DLLPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "mlblapi_connectBootloader")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool apiConnectBootloader(nint Instance);

        [DllImport(DLLPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "mlblapi_resetMCUBoot")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool apiResetMCUBoot(nint Instance);

        /// <summary>
        /// With the default DllImport character set, char and string arguments in these imports are
        /// marshalled as single-byte ANSI.
        /// </summary>
        [DllImport(DLLPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "mlblapi_sendCommand")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool apiSendCommand(nint Instance, char Command, uint Retries, uint retryDelayInMs);

        [DllImport(DLLPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "mlblapi_loadHex")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool apiLoadHex(nint Instance, string filePath, bool isEncrypted);

        [DllImport(DLLPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "mlblapi_encryptHex")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool apiEncryptHex(nint Instance, string filePath, string enc_filePath);

        [DllImport(DLLPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "mlblapi_decryptHex")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool apiDecryptHex(nint Instance, string enc_filePath, string filePath);

        [DllImport(DLLPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "mlblapi_dumpMemory")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool apiDumpMemory(nint Instance, bool reconstruct, bool encrypt, string filePath);

        /// <summary>
        /// Takes no instance handle, so Ping works on any wrapper, including one built with the
        /// parameterless constructor.
        /// </summary>
        [DllImport(DLLPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "mlblapi_ping")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool apiPing(string hostIP, ref PINGRESULT pingSuccess);

        //Due to the way the backend is implemented, calls cannot be made in parallel
        //These may be called from different threads so they will need to use a thread lock to prevent undefined behaviour.
        public Object apiLock = new object();

        /// <summary>
        /// Holds no native instance, so Dispose has nothing to destroy.
        /// </summary>
        public APIWrapper()
        {
            apiInstance = 0;
        }

        public APIWrapper(DEVICETYPE type)
        {
            // Uses instance number 0 for the given device type.
            apiInstance = apiCreateUSBBootLoader(type, 0);
        }

        public APIWrapper(DEVICETYPE type, UInt16 instanceNum)
        {
            apiInstance = apiCreateUSBBootLoader(type, instanceNum);
        }

        public APIWrapper(string IPAdd)
        {
            apiInstance = apiCreateEthBootLoader(IPAdd);
        }

        ~APIWrapper()
        {
            // Lets a wrapper that was never disposed explicitly still release its native handle
            // when collected.
            Dispose();
        }

        public static UInt16[] EnumerateDevices(DEVICETYPE type)
        {
            int numDevices = 0;
            // Fixed 32-slot buffer that the native call fills; only the first numDevices slots are
            // copied out.
            UInt16[] tmpInstances = new UInt16[32];
            numDevices = apiEnumerateDevices(type, tmpInstances);
            // Trims the result to the reported count, e.g. a return of 3 gives a three-element
            // array, and 0 gives an empty one.
            UInt16[] Instances = new UInt16[numDevices];

            for (int i = 0; i < numDevices; i++)
            {
                Instances[i] = tmpInstances[i];
            }

            return Instances;
        }

        public bool Connect()
        {
            return apiOpenUSBPort(apiInstance);
        }

        public bool Disconnect()
        {
            return apiClosePort(apiInstance);
        }

        public bool ConnectBootloader()
        {
            return apiConnectBootloader(apiInstance);
        }

        public bool Reset_MCU_Boot()
        {
            return apiResetMCUBoot(apiInstance);
        }

        public bool SendCommand(char command, uint Retries, uint retryDelayInMs)
        {
            return apiSendCommand(apiInstance, command, Retries, retryDelayInMs);
        }

        public bool LoadHexFile(string filePath, bool isEncrypted)
        {
            return apiLoadHex(apiInstance, filePath, isEncrypted);
        }

        public bool EncryptFile(string filePath, string enc_filePath)
        {
            return apiEncryptHex(apiInstance, filePath, enc_filePath);
        }

        public bool DecryptFile(string filePath, string enc_filePath)
        {
            // The public signature lists the plain file first, but the native call takes the
            // encrypted file first, so the arguments are swapped here.
            return apiDecryptHex(apiInstance, enc_filePath, filePath);
        }

        public bool DumpMemory(bool reconstruct, bool encrypt, string filePath)
        {
            return apiDumpMemory(apiInstance, reconstruct, encrypt, filePath);
        }

        public PINGRESULT Ping(string hostIP)
        {
            PINGRESULT pingResult = PINGRESULT.NULL;

            // A false return means the ping call itself failed, which becomes an exception. A true
            // return still yields whatever result the native side wrote, such as REQUESTTIMEOUT.
            if(!apiPing(hostIP, ref pingResult))
            {
                throw new PingException();
            }

            return pingResult;
        }

        public void Dispose()
        {
            // The handle is zeroed after destruction, so a later call, e.g. from the finalizer
            // after an explicit Dispose, does nothing.
            if (apiInstance != 0)
            {
                apiDestroyInstance(apiInstance);
                apiInstance = 0;
            }
        }
    }
}
