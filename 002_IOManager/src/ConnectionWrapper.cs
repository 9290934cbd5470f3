/*
 * Wraps the native CommunicationManager library so the rest of the program can open, use and close
 * a device connection through a managed object. The constructor obtains a native instance handle,
 * and every instance method passes that handle into the matching cdecl entry point. OpenConnection
 * may replace the stored timeout, which Send and Receive then pass on each call. The two static
 * methods list serial or USB devices without needing an instance.
 */
using System;
using System.Runtime.InteropServices;

namespace IOManager
{
    /// <summary>
    /// Wrapper class to communicate with CommunicationManager.dll
    /// </summary>
    public class ConnectionWrapper
    {
        private const string DLLPATH = "CommunicationManager.dll";
        /// <summary>
        /// Native handle returned by ml_cnxn_createInstance; every instance call depends on it, so
        /// it must be set before any other method runs.
        /// </summary>
        private IntPtr instance;
        public IntPtr Instance
        {
            get { return instance; }
            set { instance = value; }
        }
        /// <summary>
        /// Timeout handed to every native send and receive; starts at 5000 and changes only in
        /// OpenConnection.
        /// </summary>
        int timeout;

        #region DLL Connection calls
        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ml_cnxn_createInstance(CONNECTIONTYPE conType);

        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern void ml_cnxn_destroyInstance(IntPtr instance);

        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern CONNECTIONSTATUS ml_cnxn_openConnection(IntPtr instance, string param, int port);

        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern CONNECTIONSTATUS ml_cnxn_closeConnection(IntPtr instance);

        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern CONNECTIONSTATUS ml_cnxn_send(IntPtr instance, Byte[] data, int dataLength, int timeout);

        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern CONNECTIONSTATUS ml_cnxn_receive(
           IntPtr instance, Byte[] data, int dataLength, int timeout, ref int receiveLength);

        /// <summary>
        /// [Out] copies the native-filled structs back into the caller's array after the call
        /// returns.
        /// </summary>
        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern CONNECTIONSTATUS ml_cnxn_get_all_devices_SRL(
            [Out] CNX_SerialDevieInfo[] devices, ref int nDevices);

        [DllImport(DLLPATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern CONNECTIONSTATUS ml_cnxn_get_all_devices_USB(
            [Out] CNX_UsbDevieInfo[] devices, ref int nDevices);
        #endregion

        [AddToLog]
        public ConnectionWrapper(CONNECTIONTYPE conType)
        {
            timeout = 5000;
            instance = ml_cnxn_createInstance(conType);
        }

        [AddToLog]
        public void DestroyInstance()
        {
            ml_cnxn_destroyInstance(instance);
        }

        [AddToLog]
        public CONNECTIONSTATUS OpenConnection(string param, int port)
        {
            // A comma-separated param carries the timeout in its third field, for example
            // "a,b,2000" sets timeout to 2000. Fewer than three fields throws
            // IndexOutOfRangeException, and a non-numeric field throws FormatException, both
            // before the native open runs.
            if (param.Contains(","))
            {
                timeout = Convert.ToInt32(param.Split(',')[2]);
            }

            return ml_cnxn_openConnection(instance, param, port);
        }

        [AddToLog]
        public CONNECTIONSTATUS CloseConnection()
        {
            CONNECTIONSTATUS status;
            // Any exception from the native close is caught and reported as CONNECTION_FAILED, so
            // callers only need to check the status.
            try
            {
                status = ml_cnxn_closeConnection(instance);
            }
            catch (Exception)
            {
                status = CONNECTIONSTATUS.CONNECTION_FAILED;
            }
            
            return status;
            
        }
        [AddToLog]
        public CONNECTIONSTATUS Send(Byte[] data, int dataLength)
        {
            return ml_cnxn_send(instance, data, dataLength, timeout);
        }
        [AddToLog]
        public CONNECTIONSTATUS Receive(Byte[] data, int dataLength, ref int receiveLength)
        {
            return ml_cnxn_receive(instance, data, dataLength, timeout, ref receiveLength);
        }
        [AddToLog]
        public static CONNECTIONSTATUS Get_all_devices_SRL(CNX_SerialDevieInfo[] mldevices, ref int nDevices)
        {
            return ml_cnxn_get_all_devices_SRL(mldevices, ref nDevices);
        }
        [AddToLog]
        public static CONNECTIONSTATUS Get_all_devices_USB(CNX_UsbDevieInfo[] mldevices, ref int nDevices)
        {
            return ml_cnxn_get_all_devices_USB(mldevices, ref nDevices);
        }
    }
}
