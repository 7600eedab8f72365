// A plain stand-in for the Unity engine's display, quality settings and renderer, not the engine:
// each keeps what it is given so that the player can show it.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Resolution
	{
		public int width, height;
	}

	public static class Screen
	{
		public static Resolution[] resolutions = {
			new Resolution { width = 800, height = 600 },
			new Resolution { width = 1280, height = 720 },
			new Resolution { width = 1920, height = 1080 } };
		public static Resolution currentResolution = resolutions[2];
		public static int width = 1920, height = 1080;
		public static bool fullScreen = true;

		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
	}

	public enum AnisotropicFiltering { Disable, Enable, ForceEnable }

	public static class QualitySettings
	{
		static int level = 3;
		public static int vSyncCount = 1, antiAliasing, masterTextureLimit;
		public static AnisotropicFiltering anisotropicFiltering = AnisotropicFiltering.Enable;
		public static void SetQualityLevel(int index) { level = index; }
		public static int GetQualityLevel() { return level; }
	}

	public static class SystemInfo
	{
		public static bool supportsImageEffects { get { return true; } }
	}

	public class Texture : Object
	{
		public static int anisotropicMin, anisotropicMax;
		public static void SetGlobalAnisotropicFilteringLimits(int forcedMin, int globalMax) { anisotropicMin = forcedMin; anisotropicMax = globalMax; }
	}

	public class RenderTexture : Texture
	{
		public Material drawnWith;
	}

	// A blank placeholder: every shader is supported and draws nothing.
	public class Shader : Object
	{
		public bool isSupported { get { return true; } }
	}

	public class Material : Object
	{
		Dictionary<string, float> floats = new Dictionary<string, float>();
		public Material(Shader shader) { }
		public void SetFloat(string name, float value) { floats[name] = value; }
		public float GetFloat(string name) { return floats[name]; }
	}

	public static class Graphics
	{
		/// <summary>
		/// Blit draws nothing in this stub and only records the material on dest. Unity renders
		/// source into dest through the material.
		/// </summary>
		public static void Blit(RenderTexture source, RenderTexture dest, Material mat) { dest.drawnWith = mat; }
	}
}
