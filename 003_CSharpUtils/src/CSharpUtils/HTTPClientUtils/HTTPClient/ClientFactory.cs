/*
 * Maps a ClientType to a concrete IClient: PROXY builds a proxyClient from the host, port and
 * credentials, and DIRECT or any other value yields a directClient.
 */
namespace CSharpUtils.HTTPClientUtils.HTTPClient
{
    internal class ClientFactory
    {
        public IClient CreateClient(ClientType clientType, string hostName, int port, string uName, string pwd)
        {
            return clientType switch
            {
                ClientType.DIRECT => new directClient(),
                ClientType.PROXY => new proxyClient(hostName, port, uName, pwd),
                _ => new directClient()
            };
        }
    }
}
