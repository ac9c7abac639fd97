/*
 * Content types numbered 0 to 4 in an order unlike POST_TYPE, so converting between them needs a
 * mapping, not a cast.
 */
namespace QuaneVik.Services.HttpClient
{
    public enum ContentType
    {
        PlainText,
        Json,
        URLEncoded,
        MultiPartFormData,
        FileUpload
    }
}
