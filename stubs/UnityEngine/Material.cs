// Stand-in for UnityEngine.Material and Shader: a shader name and a table of named colour, float and texture properties.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        /// <summary>The shader of that name; there is no shader code, so every name is found.</summary>
        public static Shader Find(string name)
        {
            Shader s;
            if (!shaders.TryGetValue(name, out s) || s == null)
            {
                s = new Shader();
                s.name = name;
                shaders[name] = s;
            }
            return s;
        }
    }

    public class Material : Object
    {
        // Replaced on every change, never changed in place, so materials made from one another
        // (new Material(source)) do not share later changes.
        Dictionary<string, object> props = new Dictionary<string, object>();

        // Set when a renderer made this material as its own instance; instanceMark (the material's
        // own instance id) tells it from a copy of it.
        internal Renderer instanceOwner;
        internal int instanceMark;

        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            props = source.props;
            name = source.name;
        }

        void Set(string property, object value)
        {
            Dictionary<string, object> copy = new Dictionary<string, object>(props);
            copy[property] = value;
            props = copy;
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public void SetColor(string propertyName, Color color) { Set(propertyName, color); }

        /// <summary>A colour never set reads as white for "_Color" (the usual shader default) and clear black otherwise.</summary>
        public Color GetColor(string propertyName)
        {
            object v;
            if (props.TryGetValue(propertyName, out v) && v is Color) return (Color)v;
            return propertyName == "_Color" ? new Color(1, 1, 1, 1) : new Color(0, 0, 0, 0);
        }

        public void SetFloat(string propertyName, float value) { Set(propertyName, value); }

        public void SetTexture(string propertyName, Texture texture) { Set(propertyName, texture); }

        public Texture GetTexture(string propertyName)
        {
            object v;
            return props.TryGetValue(propertyName, out v) ? v as Texture : null;
        }
    }
}
