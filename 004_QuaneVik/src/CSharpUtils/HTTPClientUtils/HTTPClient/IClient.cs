/*
 * Internal interface that hands out a System.Net.Http.HttpClient to callers through getClient.
 */
namespace CSharpUtils.HTTPClientUtils.HTTPClient
{
    using System.Net.Http;
    interface IClient
    {
        HttpClient getClient();
    }
}
