/*
 * Serializable enum of common shader texture property names plus an Other member.
 */
using UnityEngine;

namespace GARRITIX
{
    [System.Serializable]
    public enum CommonShaderProperties
    {
        _MainTex,
        _BumpMap,
        _Cube,
        _DecalTex,
        _Detail,
        _ParallaxMap,
        Other
    }
}
