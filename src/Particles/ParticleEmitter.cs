using System;
using Microsoft.Xna.Framework;

namespace Particles
{
	/// <summary>
	/// Converts positions into a steady flow of particles.
	/// </summary>
	public class ParticleEmitter
	{
		ParticleSystem particleSystem;
		float timeBetweenParticles;
		Vector3 previousPosition;
		float timeLeftOver;


		/// <summary>
		/// Constructs a new ParticleEmitter.
        /// </summary>
		/// <param name="particleSystem"> Where the particles go when emitted. </param>
		/// <param name="particlesPerSecond"> Rate of emission. </param>
		/// <param name="initialPosition"></param>
        public ParticleEmitter(ParticleSystem particleSystem,
			float particlesPerSecond, Vector3 initialPosition)
		{
			this.particleSystem = particleSystem;
			// At 50 particles per second this is 0.02 s; a rate of zero gives infinity, and the
			// loop then never emits.
			this.timeBetweenParticles = 1 / particlesPerSecond;
			this.previousPosition = initialPosition;
		}


        /// <summary>
		/// Updates the emitter
		/// </summary>
		/// <param name="gameTime"> Used to calc velocity for the particle </param>
		/// <param name="newPosition"> This is where the particles emit from (at rate `particlesPerSecond`) </param>
		public void Update(GameTime gameTime, Vector3 newPosition)
		{
			if (gameTime == null)
			{
				throw new ArgumentNullException("gameTime");
			}

			float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

			// A zero-length update, such as a paused game, would divide by zero in velocity and
			// mu, so it emits nothing; the position is still stored below.
			if (elapsedTime > 0)
			{
				// Work out how fast we are moving.
				Vector3 velocity = (newPosition - this.previousPosition) / elapsedTime;

				float timeToSpend = this.timeLeftOver + elapsedTime;
				// Starting at minus the leftover places the first particle one interval after the
				// previous one. With spacing 0.02 s, leftover 0.01 s and a 0.016 s frame, one
				// particle is emitted at 0.01 s (mu 0.625) and 0.006 s carries over.
				float currentTime = -this.timeLeftOver;

				// If we had any time left over that we didn't use during the
				// previous update, use that as the starting point for emitting
				// new particles during this update.

				// Counting up in fixed increment steps, we emit new particles for
				// as long as we have enough time to reach the next particle emit point.
				while (timeToSpend > this.timeBetweenParticles)
				{
					currentTime += this.timeBetweenParticles;
					timeToSpend -= this.timeBetweenParticles;

					// Work out the optimal position for this particle. This will produce
					// evenly spaced particles regardless of the object speed, particle
					// creation frequency, or game update rate.
					float mu = currentTime / elapsedTime;

					Vector3 position = Vector3.Lerp(this.previousPosition, newPosition, mu);

					// Create the particle
					this.particleSystem.AddParticle(position, velocity);
				}

                // Store any time we didn't use, so it can be part of the next update.
                this.timeLeftOver = timeToSpend;
			}

			this.previousPosition = newPosition;
		}
	}
}
