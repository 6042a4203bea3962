/*
 * Each frame, pulls this particle system's particles horizontally toward Dir.thrower's x position.
 * Particles more than 0.5 to the left gain 1 of x velocity, and those more than 0.5 to the right
 * lose 1. Inside that band, x velocity is damped and z velocity is zeroed. The whole particle
 * array is read with GetParticles, edited and written back with SetParticles.
 */
using ElriNex;
using UnityEngine;

public class SuperSkillParticleController : MonoBehaviour
{
    ParticleSystem.Particle[] particles;
    ParticleSystem _particleSys;

    ParticleSystem ParticleSys
    {
        get { 
            if (_particleSys==null)
                _particleSys = GetComponent<ParticleSystem>();
            return _particleSys;
        }
    }

    void OnEnable()
    {
        // A fresh 100-slot buffer is allocated on each enable.
        particles = new ParticleSystem.Particle[100];
    }

	void Update ()
    {
        if (Dir.thrower == null) return;
	    ParticleSys.GetParticles(particles);

	    for (int i = 0; i < ParticleSys.particleCount; i++) {
	        ParticleSystem.Particle particle = particles[i];

            float deltaX = Dir.thrower.transform.position.x - particle.position.x;

	        if (particle.position.x < Dir.thrower.transform.position.x - 0.5f)
	        {
	            // The limit is checked before adding, so x velocity can pass 25 by up to 1; for
	            // example, 24.5 becomes 25.5.
	            if (particle.velocity.x < 25)
	                particle.velocity = particle.velocity.AddX(1);
	        }
	        else if (particle.position.x > Dir.thrower.transform.position.x + 0.5f)
	        {
	            if (particle.velocity.x > -25)
	                particle.velocity = particle.velocity.AddX(-1);
	        }
	        else
	        {
	            // Damps x velocity each frame, for example 11 to 10, and zeroes z.
	            particle.velocity = new Vector3(particle.velocity.x/1.1f, particle.velocity.y, 0);
	        }

	        particles[i] = particle;
	    }

	    ParticleSys.SetParticles(particles, GetComponent<ParticleSystem>().particleCount);
	}
}
