/*
 * Holds a pool name and a pooled flag, and is hidden from the Add Component menu.
 */
using UnityEngine;

[DisallowMultipleComponent]
[AddComponentMenu("")]
public class PoolObject : MonoBehaviour {
    public string poolName;
    public bool isPooled;
}
