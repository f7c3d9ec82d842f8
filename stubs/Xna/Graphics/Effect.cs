// Stand-in for XNA 4.0 Effect: plain replacement written for this project. It holds its parameters' values and techniques; applying a pass does nothing.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Effect holds parameters and techniques made from name lists, and each technique has a single
    /// pass at index 0. In XNA, these are read from compiled shader code.
    /// </summary>
    public class Effect : GraphicsResource
    {
        internal Effect(GraphicsDevice graphicsDevice, IList<string> parameterNames, IList<string> techniqueNames)
        {
            GraphicsDevice = graphicsDevice;
            Parameters = new EffectParameterCollection(parameterNames);
            Techniques = new EffectTechniqueCollection(techniqueNames);
        }

        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechniqueCollection Techniques { get; private set; }
    }

    public sealed class EffectParameterCollection
    {
        private List<EffectParameter> m_parameters = new List<EffectParameter>();

        internal EffectParameterCollection(IList<string> names)
        {
            foreach (string name in names)
            {
                m_parameters.Add(new EffectParameter(name));
            }
        }

        public EffectParameter this[string name]
        {
            get { return m_parameters.Find(p => p.Name == name); }
        }
    }

    public sealed class EffectParameter
    {
        private float m_value;

        internal EffectParameter(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Only a float is kept, and it reaches no shader. XNA's SetValue also has overloads for
        /// matrices, vectors and textures.
        /// </summary>
        public void SetValue(float value)
        {
            m_value = value;
        }
    }

    public sealed class EffectTechniqueCollection
    {
        private List<EffectTechnique> m_techniques = new List<EffectTechnique>();

        internal EffectTechniqueCollection(IList<string> names)
        {
            foreach (string name in names)
            {
                m_techniques.Add(new EffectTechnique(name));
            }
        }

        public EffectTechnique this[int index]
        {
            get { return m_techniques[index]; }
        }
    }

    public sealed class EffectTechnique
    {
        internal EffectTechnique(string name)
        {
            Name = name;
            Passes = new EffectPassCollection();
        }

        public string Name { get; private set; }
        public EffectPassCollection Passes { get; private set; }
    }

    public sealed class EffectPassCollection
    {
        private EffectPass m_pass = new EffectPass();

        internal EffectPassCollection()
        {
        }

        public EffectPass this[int index]
        {
            get
            {
                if (index != 0)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                return m_pass;
            }
        }
    }

    public sealed class EffectPass
    {
        internal EffectPass()
        {
        }

        /// <summary>
        /// This is empty here. In XNA, Apply sets the effect's shaders and parameter values on the
        /// device.
        /// </summary>
        public void Apply()
        {
        }
    }
}
