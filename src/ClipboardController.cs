/*
 * Declares a MonoBehaviour whose Start, Refresh and Update methods have empty bodies.
 */
using UnityEngine;

public class ClipboardController : MonoBehaviour
{
    private void Start()
    {
    }

    public void Refresh()
    {
    }

    private void Update()
    {
    }
}
