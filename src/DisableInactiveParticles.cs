/*
 * Hides the particle renderer until its system has a live particle, checking every late update, in
 * edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DisableInactiveParticles : MonoBehaviour {

    ParticleSystem.Particle[] unused = new ParticleSystem.Particle[1];


    void Awake()
    {
        GetComponent<ParticleSystemRenderer>().enabled = false;
    }

    void LateUpdate()
    {
        GetComponent<ParticleSystemRenderer>().enabled = GetComponent<ParticleSystem>().GetParticles(unused) > 0;
    }
}
