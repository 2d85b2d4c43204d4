// Stand-in for the Facebook SDK for Unity's ILoginResult (sign-in service replaced by a local stand-in).
namespace Facebook.Unity
{
    public interface ILoginResult : IResult
    {
    }
}
