// Stand-in for Unity's SerializeField attribute (engine replaced by a plain .NET stand-in).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
