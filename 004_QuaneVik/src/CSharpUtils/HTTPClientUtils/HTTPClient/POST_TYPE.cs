/*
 * Body formats for POST and PUT, numbered from 1, so the default value 0 matches no member.
 */
namespace CSharpUtils.HTTPClientUtils.HTTPClient
{
    public enum POST_TYPE
    {
        URL_ENCODED = 1,
        JSON = 2,
        PLAINTEXT = 3,
        MULTIPART_FORMDATA = 4,
        FILE_UPLOAD = 5,
    }
}
