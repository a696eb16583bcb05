// Stand-in for XNA Framework 3.1: effects. An effect answers for any parameter or technique name;
// parameters accept any value, passes draw nothing.
namespace Microsoft.Xna.Framework.Graphics
{
    public class EffectParameter
    {
        public void SetValue(object value)
        {
        }
    }

    /// <summary> Answers for any name. </summary>
    public class EffectCollection<T> where T : new()
    {
        /// <summary>
        /// Each lookup builds a new object, and an unknown name still gives one, unlike XNA, where
        /// the collection returns null for a name the effect lacks.
        /// </summary>
        public T this[string name]
        {
            get { return new T(); }
        }
    }

    public class EffectPass
    {
        public void Begin()
        {
        }

        public void End()
        {
        }
    }

    public class EffectTechnique
    {
        public EffectPass[] Passes { get; private set; }

        public EffectTechnique()
        {
            Passes = new EffectPass[] { new EffectPass() };
        }
    }

    public class Effect
    {
        public GraphicsDevice GraphicsDevice { get; private set; }
        public EffectCollection<EffectParameter> Parameters { get; private set; }
        public EffectCollection<EffectTechnique> Techniques { get; private set; }
        public EffectTechnique CurrentTechnique { get; set; }

        internal Effect(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice;
            Parameters = new EffectCollection<EffectParameter>();
            Techniques = new EffectCollection<EffectTechnique>();
            CurrentTechnique = Techniques[""];
        }

        internal Effect() : this(null)
        {
        }

        public Effect Clone(GraphicsDevice device)
        {
            return new Effect(device);
        }

        public void Begin()
        {
        }

        public void End()
        {
        }
    }
}
