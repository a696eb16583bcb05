// Stand-in for XNA Framework 3.1: effects. An effect answers for any parameter or technique name;
// parameters accept any value, passes draw nothing.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public class EffectParameter
    {
        public void SetValue(object value)
        {
        }
    }

    public class EffectParameterCollection
    {
        readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

        public EffectParameter this[string name]
        {
            get
            {
                EffectParameter parameter;
                if (!parameters.TryGetValue(name, out parameter)) {
                    parameter = new EffectParameter();
                    parameters.Add(name, parameter);
                }
                return parameter;
            }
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

        internal EffectTechnique()
        {
            Passes = new EffectPass[] { new EffectPass() };
        }
    }

    public class EffectTechniqueCollection
    {
        readonly Dictionary<string, EffectTechnique> techniques = new Dictionary<string, EffectTechnique>();

        public EffectTechnique this[string name]
        {
            get
            {
                EffectTechnique technique;
                if (!techniques.TryGetValue(name, out technique)) {
                    technique = new EffectTechnique();
                    techniques.Add(name, technique);
                }
                return technique;
            }
        }
    }

    public class Effect
    {
        public GraphicsDevice GraphicsDevice { get; private set; }
        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechniqueCollection Techniques { get; private set; }
        public EffectTechnique CurrentTechnique { get; set; }

        internal Effect(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice;
            Parameters = new EffectParameterCollection();
            Techniques = new EffectTechniqueCollection();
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
