using UnityEngine;

namespace DrabeNex
{
    /// <summary>
    /// Same fields as the global PoolObject, kept in the DrabeNex namespace so both can coexist.
    /// </summary>
    public class PoolObject : MonoBehaviour
    {
        public string poolName;
        public bool isPooled;
    }
}
