// Stand-in for the Facebook SDK for Unity's IGraphResult (sign-in service replaced by a local stand-in).
using UnityEngine;

namespace Facebook.Unity
{
    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }
}
