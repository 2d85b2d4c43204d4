// Stand-in for the Facebook SDK for Unity's IAppRequestResult (sign-in service replaced by a local stand-in).
namespace Facebook.Unity
{
    public interface IAppRequestResult : IResult
    {
    }
}
