/*
 * Stores the canvas scale factor in a static field readable without a canvas reference.
 */
using UnityEngine;

public class MainCanvas : MonoBehaviour
{
	public static float Scale;

    private void Awake ()
    {
        Scale = GetComponent<Canvas>().scaleFactor;
    }

    void Start()
    {
        Scale = GetComponent<Canvas>().scaleFactor;
    }

	void Update () {
	
	}
}
