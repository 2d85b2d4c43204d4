/*
 * Serializable pairing of a prefab with a weight; the one-argument constructor keeps the default
 * weight of 0.1.
 */
using UnityEngine;

[System.Serializable]
public class qb_PrefabObject {

    public Object prefab;
    public float weight = 0.1f;

    public qb_PrefabObject(Object prefab) {
        this.prefab = prefab;
    }

    public qb_PrefabObject(Object prefab, float weight) {
        this.prefab = prefab;
        this.weight = weight;
    }
}
