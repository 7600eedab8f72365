/*
 * A camera image effect that runs each rendered frame through the shader, using the gamma value
 * from GameSettings. Start turns the component off when image effects or the shader are
 * unsupported.
 */
using UnityEngine;

[RequireComponent (typeof(Camera))]
[AddComponentMenu ("Sample Studio/Image Effects/Gamma Correction")]
public class GammaCorrection : MonoBehaviour
{
	public Shader shader;
	
	private Material m_Material;

	protected virtual void Start()
	{
		if (!SystemInfo.supportsImageEffects)
		{
			enabled = false;
			return;
		}

		if (!shader || !shader.isSupported)
		{
			enabled = false;
		}
	}

	protected Material material
	{
		get
		{
			if (m_Material == null)
			{
                m_Material = new Material(shader);
                m_Material.hideFlags = HideFlags.HideAndDontSave;
			}

			return m_Material;
		}
	}

	protected virtual void OnDisable()
	{
		if (m_Material)
		{
			// After this, the destroyed material compares equal to null, so the getter builds a
			// new one on the next render.
			DestroyImmediate(m_Material);
		}
	}
	
	void OnRenderImage (RenderTexture src, RenderTexture dest)
	{
        float g = GameSettings.gamma;
        // Out-of-range values fall back to 1. For example, 0.3 clamps to 0.5, which differs from
        // 0.3, so 1 is used; 1.4 clamps to itself and is kept.
        if(g != Mathf.Clamp(g, 0.50f, 2.0f)) g = 1;
        material.SetFloat("_Gamma", g);
		Graphics.Blit (src, dest, material);
	}
}
