namespace CSharpUtils.HTTPClientUtils.HTTPClient
{
    /// <summary>
    /// Type of client to be used.
    /// </summary>
    public enum ClientType { DIRECT, PROXY };

    /// <summary>
    /// Type of HTTP Method to be used.
    /// </summary>
    public enum HTTP_METHODS { HTTP_GET = 1, HTTP_POST = 2, HTTP_PUT = 3, DOWNLOAD = 4 };
}
