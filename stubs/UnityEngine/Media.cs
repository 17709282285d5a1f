// Stand-in for Unity's rendering, sound and camera components: plain holders of the state the
// scripts set, with nothing drawn or played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width;
		public int height;
	}

	public enum TextureFormat { RGB24 }

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
	}

	public class Material : Object
	{
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public Material(string name) { this.name = name; }

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public void SetTexture(string propertyName, Texture texture) { textures[propertyName] = texture; }

		public Texture GetTexture(string propertyName)
		{
			Texture t;
			return textures.TryGetValue(propertyName, out t) ? t : null;
		}
	}

	public class Renderer : Component
	{
		Material[] shared = new Material[0];

		/// <summary>
		/// As in Unity, the getter hands out a copy of the array.
		/// </summary>
		public Material[] materials
		{
			get { return (Material[])shared.Clone(); }
			set { shared = (Material[])value.Clone(); }
		}
	}

	public class ParticleSystem : Component
	{
		public bool enableEmission;
	}

	public class AudioSource : Behaviour
	{
		public bool mute;
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
	}

	public class AudioListener : Behaviour { }

	public class Camera : Behaviour { }

	[Serializable]
	public class AnimationCurve { }

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }
}

namespace UnityEngine.UI
{
	// Present for the scripts' using lines; the game draws its UI with Daikon Forge.
	class Placeholder { }
}
