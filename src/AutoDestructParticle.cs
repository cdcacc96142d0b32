using System.Collections;
using UnityEngine;

/// <summary>
/// Removes a particle effect once it has finished playing: it is deactivated when isDeactivate is
/// set (so it can be played again), else destroyed.
/// </summary>
public class AutoDestructParticle : MonoBehaviour
{
    public bool isDeactivate;

    private void OnEnable()
    {
        StartCoroutine(CheckIfAlive());
    }

    private IEnumerator CheckIfAlive()
    {
        ParticleSystem particle = GetComponent<ParticleSystem>();

        while (particle != null && particle.IsAlive(true))
        {
            yield return new WaitForSeconds(0.5f);
        }

        if (isDeactivate)
            gameObject.SetActive(false);
        else
            Destroy(gameObject);
    }
}
