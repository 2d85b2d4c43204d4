/*
 * Handles buttons inside a notice body prefab by showing a message box naming the clicked button.
 */
using JallaRio.Components;
using UnityEngine;
using UnityEngine.UI;
using UUNI.Utilities;

public class NoticeBodyController : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    public void OnClick(string btnName)
    {
        MessageBox.Show("Button OnClick:" + btnName);
    }
}
