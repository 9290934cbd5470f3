/*
 * Bundles device type, connection choice, instance number, IP and update file path.
 */
namespace IOManager
{
    public struct MaintenanceParams
    {
        /// <summary>
        /// Uses MicroChipAPI_DVT.DEVICETYPE, a different enum from the DEVICETYPE declared in this
        /// namespace.
        /// </summary>
        public MicroChipAPI_DVT.DEVICETYPE deviceType;  
        public bool isEthernet;
        public short instanceNum;
        public string IP;
        public string updateFilePath;
    }
}
