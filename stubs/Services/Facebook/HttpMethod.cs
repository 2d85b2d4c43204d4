// Stand-in for the Facebook SDK for Unity's HttpMethod (sign-in service replaced by a local stand-in).
namespace Facebook.Unity
{
    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }
}
