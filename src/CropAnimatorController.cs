/*
 * Plays a field's ripe-crop effects once a second while its state is 3: the shared manager's
 * Bounce decides on a jump effect and Particle decides on a "chengshu" particle burst. The field's
 * state is registered on Start and deregistered on destroy, and Update stops the particle once the
 * state leaves 3.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(FieldController))]
public class CropAnimatorController : MonoBehaviour
{
    private ParticleSystem _particle;
    private FieldController _fieldController;
    private float _pTime = 0;
    void Start()
    {
        _fieldController = GetComponent<FieldController>();
        // FindChild searches direct children only; without that child, _particle stays null and
        // particle steps are skipped.
        var p = transform.FindChild("chengshu");
        if (p != null)
        {
            _particle = p.GetComponent<ParticleSystem>();
            _particle.Stop();
        }
        // Register the field's state with the shared crop animator manager
        CropAnimatorManager.Register(_fieldController.State);
        StartCoroutine(AnimationChange());
    }

    void Update()
    {
        if (_fieldController.State != 3 && _particle != null && _particle.isPlaying)
        {
            _particle.Stop();
        }
    }

    void OnDestroy()
    {
        // Unregister the field's state from the shared crop animator manager
        CropAnimatorManager.Deregister(_fieldController.State);
    }

    IEnumerator AnimationChange()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);

            // Skipping here also freezes the _pTime countdown.
            if (_fieldController.State != 3) continue;
            if (CropAnimatorManager.Bounce())
            {
                GetComponent<BuildingProperty>().PlayBuildingJumpEffects();
            }

            if (_pTime <= 0)
            {
                if (CropAnimatorManager.Particle())
                {
                    if (_particle != null) _particle.Play();
                    _pTime = 3f;
                }
            }
            // Example: set to 3, this drops it to 2, later ticks reach 1 then 0 and stop the
            // particle, about two seconds after Play.
            _pTime -= 1f;
            if (_pTime <= 0 && _particle != null)
            {
                _particle.Stop();
            }
        }
    }
}
