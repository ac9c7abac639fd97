/*
 * Internal value type pairing response text with a status code; its default has a null response
 * and status 0.
 */
namespace CSharpUtils.HTTPClientUtils.HTTPClient
{
    internal struct HttpResponse
    {
        public string response;
        public int statusCode;
    }
}
