// Stand-in for Unity's DisallowMultipleComponent attribute (engine replaced by a plain .NET stand-in).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }
}
