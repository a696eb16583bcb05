/*
 * Turns total game time into animation matrices for the board and the sky model. Update samples
 * sine oscillators for the board's rotation and offset, plus a steady sky spin. GetTransform then
 * hands those matrices out by bone name. StartQuake records the current time, so the next
 * quakeDuration seconds of Updates add a fading shake to the board's z offset.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PipelineObjects;

namespace solitaire
{
    /// <summary> Animates the board and sky model </summary>
    class BoardAnimator : IAnimator
    {
        // Current animation frame
        double t;

        Matrix boardTransform, skyTransform;

        #region Oscillators

        // Frequency and amplitude for oscillators moving the board
        static double[,] oscillators = {
                                { 15, 0.8 },
                                { 20, 0 },
                                { 12, 0 }, 
                                { 10, 4 }, 
                                { 11, 5 },
                                { 15, 7 },
                                { 0.05, 10 }   // shake after collision
                            };

        static double skySpinPeriod = 450;
        static double quakeDuration = 0.5;

        /// <summary>
        /// Begins one full duration in the past, so at t = 0 shakeAge equals quakeDuration and no
        /// shake plays before StartQuake.
        /// </summary>
        double quakeStart = -quakeDuration;


        public void StartQuake() { quakeStart = t; }

        #endregion

        public bool enabled = true;



        public BoardAnimator()
        {
            // A default GameTime has zero total time, so both matrices hold their t = 0 poses
            // before the first real Update.
            Update(new GameTime());
        }

        static double degs2rads(double degs) { return degs / 180 * System.Math.PI; }
        // oscillator values for oscillators[oscIndex]
        float value(int oscIndex)
            { return value(oscIndex, this.t); }
        // given t is a parameter
        float value(int oscIndex, double t)
        {
            double period = oscillators[oscIndex, 0];
            double amplitude = oscillators[oscIndex, 1];

            // Rows 0 to 3 are read as degrees and converted; later rows are used as given.
            if (oscIndex < 4)
            {
                // rotation
                amplitude = degs2rads(amplitude);
            }
            // Example: row 0 at t = 3.75 s gives sin(π/2), the full 0.8° amplitude in radians.
            return (float)(amplitude * System.Math.Sin(t * 2 * System.Math.PI / period));
        }



        /// <summary> Update the animation </summary>
        public void Update(GameTime gameTime)
        {
            t = gameTime.TotalGameTime.TotalSeconds;

            if (enabled)
                {
                // main board
                float yaw = value(0);
                float pitch = value(1);
                float roll = value(2);
                float x = value(3);
                float y = value(4);
                float z = value(5);

                double shakeAge = t - quakeStart;
                if (shakeAge < quakeDuration) {
                    // A 0.05 s period gives ten swings over a 0.5 s quake, scaled down linearly:
                    // at shakeAge 0.25 the factor is 0.5.
                    z -= value(6, shakeAge) * ((float)(1 - shakeAge / quakeDuration));
                }

                this.boardTransform = Matrix.CreateFromYawPitchRoll(pitch, roll, yaw) *
                                            Matrix.CreateTranslation(x, y, z);

                // Sky spin
                float skyYaw = (float)((t / skySpinPeriod) % 1) * MathHelper.TwoPi;
                // One full turn every skySpinPeriod seconds; the modulo keeps the angle within one
                // turn.
                this.skyTransform = Matrix.CreateFromYawPitchRoll(0, 0, skyYaw);
            }
        }

        /// <summary> Get animated transforms </summary>
        public Matrix GetTransform(ModelBone bone)
            {
            if (enabled)
                {
                // Any other bone, and every bone while disabled, gets identity.
                if (bone.Name == "board-root") 
                    { return this.boardTransform; }
                else if (bone.Name == "sky-root") 
                    { return this.skyTransform; }
                }
            return Matrix.Identity;
        }
    }
}
