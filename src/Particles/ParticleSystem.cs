/*
 * Particles live in a fixed ring of vertices. AddParticle stamps a new one with the running clock
 * at the free end. Update advances that clock and retires particles older than the settings'
 * duration from the active end. Draw renders the live span as points, in two calls when it wraps
 * past the array's end. SetCamera sets the view and projection that Draw uses, and
 * RestoreRenderStates undoes the blend and depth-write changes that Draw leaves behind.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Particles
{
    /// <summary> How many particles a system holds, and how long each one lives. </summary>
    public class ParticleSettings
    {
        public int MaxParticles;
        public TimeSpan Duration;
    }

    /// <summary>
    /// Particles kept in a ring of vertices: added at the free end, retired from the active end
    /// once they are older than the settings' duration, and drawn as points through the device.
    /// </summary>
    public class ParticleSystem
    {
        readonly GraphicsDevice device;
        readonly ParticleSettings settings;
        readonly Effect effect;
        readonly VertexDeclaration vertexDeclaration;
        readonly ParticleVertex[] particles;
        readonly Random random = new Random();
        int firstActive, firstFree;
        float currentTime;

        public ParticleSystem(GraphicsDevice device, ContentManager content, string settingsName)
        {
            this.device = device;
            settings = content.Load<ParticleSettings>(settingsName);
            effect = content.Load<Effect>(@"shaders\ParticleEffect");
            vertexDeclaration = new VertexDeclaration(device, ParticleVertex.VertexElements);
            // The ring has one slot more than MaxParticles, so that a full ring (next free slot
            // equals firstActive) differs from an empty one (firstActive equals firstFree);
            // MaxParticles 3 gives 4 slots holding at most 3 particles.
            particles = new ParticleVertex[settings.MaxParticles + 1];
        }

        /// <summary> How many particles are alive. </summary>
        internal int ActiveCount
        {
            // Adding the length keeps the difference non-negative before the modulo; with 4 slots,
            // firstActive 3 and firstFree 1 give (1 - 3 + 4) % 4 = 2.
            get { return (firstFree - firstActive + particles.Length) % particles.Length; }
        }

        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            int nextFree = (firstFree + 1) % particles.Length;
            if (nextFree == firstActive)
                return; // full: the particle is dropped

            particles[firstFree].Position = position;
            particles[firstFree].Velocity = velocity;
            particles[firstFree].Random = new Color((byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256));
            // The birth time is what Update compares against Duration, and CurrentTime is sent to
            // the effect alongside it.
            particles[firstFree].Time = currentTime;
            firstFree = nextFree;
        }

        public void Update(GameTime gameTime)
        {
            currentTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            float duration = (float)settings.Duration.TotalSeconds;
            // Births are stamped in ring order with a clock that never runs backwards, so retiring
            // stops at the first particle that is still young.
            while (firstActive != firstFree && currentTime - particles[firstActive].Time >= duration) {
                firstActive = (firstActive + 1) % particles.Length;
            }
        }

        public void SetCamera(Matrix view, Matrix projection)
        {
            effect.Parameters["View"].SetValue(view);
            effect.Parameters["Projection"].SetValue(projection);
        }

        public void Draw()
        {
            if (firstActive == firstFree)
                return;

            effect.Parameters["CurrentTime"].SetValue(currentTime);
            effect.Parameters["Duration"].SetValue((float)settings.Duration.TotalSeconds);
            // These states stay set after Draw returns until RestoreRenderStates resets them.
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.DepthBufferWriteEnable = false;
            device.VertexDeclaration = vertexDeclaration;

            effect.Begin();
            effect.CurrentTechnique.Passes[0].Begin();
            if (firstActive < firstFree) {
                device.DrawUserPrimitives(PrimitiveType.PointList, particles, firstActive, firstFree - firstActive);
            } else {
                device.DrawUserPrimitives(PrimitiveType.PointList, particles, firstActive, particles.Length - firstActive);
                if (firstFree > 0)
                    device.DrawUserPrimitives(PrimitiveType.PointList, particles, 0, firstFree);
            }
            effect.CurrentTechnique.Passes[0].End();
            effect.End();
        }

        public static void RestoreRenderStates(RenderState renderState)
        {
            renderState.AlphaBlendEnable = false;
            renderState.DepthBufferWriteEnable = true;
        }
    }
}
