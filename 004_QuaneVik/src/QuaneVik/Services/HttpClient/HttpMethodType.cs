/*
 * HTTP method kinds numbered 0 to 3, from Get to Download.
 */
namespace QuaneVik.Services.HttpClient
{
    public enum HttpMethodType
    {
        Get,
        Post,
        Put,
        Download
    }
}
