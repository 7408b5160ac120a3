namespace PriraTor.Connectors.HPRecordsManager.Library.Remoting
{
	public static class RemotingConstants
	{
		public const string OBJECT_URI = "Client";

		public const string SERVER_PROCESS_NAME = "PriraTor Connector Service Host";

		public static string GetServiceAddress(int client_process_id)
		{
			return string.Format("net.pipe://localhost/PriraTor/ClientProcessId={0}/HPRecordsManager/", client_process_id);			
		}

		/// <summary>
		/// The endpoint is the service address plus OBJECT_URI, so the two must stay in step on
		/// client and host.
		/// </summary>
		public static string GetEndpointAddress(int client_process_id)
		{
			return GetServiceAddress(client_process_id) + OBJECT_URI;
		}

        /// <summary>
        /// Create a string which contains the --ClientProcessId argument that can be passed to the process executable.
        /// This is used to ensure client instances only communicate with the server hosted by their parent process
        /// </summary>
        public static string GetCommandLineArguments(int client_process_id)
        {
            // For process 1234 this yields "--ClientProcessId=1234".
            return string.Format("--ClientProcessId={0}", client_process_id);
        }
	}
}
