/*
 * Randomly decides whether crop effects play, and grows newly spawned crop models into view.
 * CropAnimatorManager keeps a shared count of registered state-3 crops. CropGrow scales a model's
 * children up once, on start.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// 作物生长管理器
/// </summary>
public class CropAnimatorManager
{
    public const float interval = 0.5f;
    public const int percent = 10;

    public static int state3 = 0;

    public static void Register(int state)
    {
        if (state == 3)
        {
            ++state3;
        }
    }

    public static void Deregister(int state)
    {
        if (state == 3)
        {
            --state3;
        }
    }

    public static bool Bounce()
    {
        // Hits when the roll falls under 0.7 in a range of at least 10. With 4 state-3 crops the
        // chance is 0.07; with 20 it drops to 0.035.
        return UnityEngine.Random.Range(0f, (float)Mathf.Max(percent, state3)) < 0.7f;
    }

    public static bool Particle()
    {
        return UnityEngine.Random.Range(0f, (float)Mathf.Max(percent, state3)) < 0.7f;
    }
}

/// <summary>
/// 作物生长动画
/// </summary>
public class CropGrow : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        for (int i = 0; i < this.transform.childCount; i++)
        {
            var child = this.transform.GetChild(i);
            child.localScale = Vector3.zero;
            child.DOScale(Vector3.one, 2);
        }
        // Removes only this component once the tweens have started, so the grow runs a single
        // time.
        Destroy(this);
    }
}
