namespace IOManager
{
    /// <summary>
    /// The link to an interconnect module: a connection of the interconnect kind, opened for a
    /// device type at a USB instance.
    /// </summary>
    public class CMISAPIWrapper
    {
        private ConnectionWrapper connection;

        [AddToLog]
        public bool Connect(DEVICETYPE deviceType, ushort instance)
        {
            if (connection == null)
                connection = new ConnectionWrapper(CONNECTIONTYPE.INTERCONNECT_CONNECTION);
            return connection.OpenConnection(deviceType.ToString(), instance) == CONNECTIONSTATUS.CONNECTION_SUCCESS;
        }

        /// <summary>
        /// Closes the connection; destroyInstance also releases the native instance, which the
        /// next Connect then creates again.
        /// </summary>
        [AddToLog]
        public void Disconnect(bool destroyInstance)
        {
            if (connection == null)
                return;
            connection.CloseConnection();
            if (destroyInstance)
            {
                connection.DestroyInstance();
                connection = null;
            }
        }
    }
}
