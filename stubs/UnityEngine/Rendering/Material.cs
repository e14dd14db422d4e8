// Stand-in for the Unity engine's Material and Shader (engine API used by src/; not the engine's code).
// Nothing is shaded: a material keeps its main texture; shader properties set on it are not read back by src.

namespace UnityEngine
{
	public class Material : Object
	{
		internal Material()
		{
		}

		public Material(Shader shader)
		{
		}

		public Texture mainTexture { get; set; }

		public void SetFloat(string name, float value)
		{
		}

		public void SetVector(string name, Vector4 value)
		{
		}
	}

	public sealed class Shader : Object
	{
		Shader()
		{
		}

		// Every shader the game names is taken to be in the build.
		public static Shader Find(string name)
		{
			return new Shader { name = name };
		}
	}
}
