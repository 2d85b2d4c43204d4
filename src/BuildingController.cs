/*
 * A MonoBehaviour whose Start and Update methods have empty bodies.
 */
using UnityEngine;
using JallaRio.Framework.Manager;
using JallaRio.Components;
using Language;
using UnityEngine.UI;
using DG.Tweening;

public class BuildingController : MonoBehaviour
{

    void Start()
    {
    }


    void Update()
    {

    }
}
