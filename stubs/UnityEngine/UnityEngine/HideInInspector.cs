// Stand-in for Unity's HideInInspector attribute (engine replaced by a plain .NET stand-in).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class HideInInspector : Attribute
    {
    }
}
