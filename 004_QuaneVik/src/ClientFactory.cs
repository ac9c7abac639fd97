/*
 * Builds an IClient for the requested type: DIRECT and any unrecognised value give a direct
 * client, while PROXY gives a proxy client built from host, port and credentials.
 */
namespace CSharpUtils.HTTPClientUtils.HTTPClient
{
	#region Factory

	internal class ClientFactory
	{
		//Create Client
		public IClient CreateClient(ClientType clientType, string hostName, int port, string uName, string pwd)
		{
			IClient client = null;
			switch (clientType)
			{
				case ClientType.DIRECT:
					client = new directClient();
					break;

				case ClientType.PROXY:
					client = new proxyClient(hostName, port, uName, pwd);
					break;

				default:
					client = new directClient();
					break;
			}
			return client;
		}
	}
	#endregion
}
