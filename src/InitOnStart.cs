/*
 * Fills the required LoopScrollRect's cells once, when the object starts.
 */
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(LoopScrollRect))]
[DisallowMultipleComponent]
public class InitOnStart : MonoBehaviour {
	void Start ()
	{
		GetComponent<LoopScrollRect> ().RefillCells ();
	}
}
