// Stand-in for the Facebook SDK for Unity's callback delegates (sign-in service replaced by a local stand-in).
namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate<T>(T result) where T : IResult;
}
