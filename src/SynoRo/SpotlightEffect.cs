/*
 * Darkens the screen except around a spotlight by blitting each rendered frame through a material
 * made from a shader found by name, passing it the spotlight and darkness values on every frame.
 * SetDarknessIntensity sets a target that Update approaches gradually, or jumps to at once. If the
 * shader isn't found, no material is made and OnRenderImage skips its work.
 */
using UnityEngine;

namespace SynoRo
{
	/**
	 * A shader effect that simulates a flashlight looking around in a dark scene.
	 */
	public class SpotlightEffect : MonoBehaviour 
	{
		public static string SHADER_NAME = "HY/HYSpotlight";

		[Tooltip("Light intensity inside the spotlight, in the range [0, 1] where 0 is completely dark and 1 is completely lit.")]
		public float m_spotlightIntensity = 1.0f;

		[Tooltip("Light intensity outside of the spotlight, in the range [0, 1] where 0 is completely dark and 1 is completely lit.")]
		public float m_darknessIntensity = 0.2f;

		public float m_spotlightInnerRadius = 0.3f;
		public float m_spotlightOuterRadius = 0.5f;
		public Vector2 m_spotlightPosition;

		private Material m_material;

		/// <summary>
		/// Defaults to 0, so until SetDarknessIntensity is called Update fades the darkness toward
		/// 0, e.g. from 0.2 in about a third of a second.
		/// </summary>
		private float m_targetDarknessIntensity;

		public void Awake()
		{
			Shader spotlightShader = Shader.Find(SpotlightEffect.SHADER_NAME);
			if (spotlightShader != null)
			{
				m_material = new Material(spotlightShader);
			}
		}

		public void Update()
		{
			// Transition darkness values
			if (!Mathf.Approximately(m_darknessIntensity, m_targetDarknessIntensity))
			{
				// At 0.6 per second, moving from 0.2 to 0.8 takes one second.
				m_darknessIntensity = Mathf.MoveTowards(m_darknessIntensity, m_targetDarknessIntensity, 0.6f * Time.deltaTime);
			}
		}

		public void SetDarknessIntensity(float darknessIntensity, bool smoothTransition)
		{
			m_targetDarknessIntensity = darknessIntensity;
			if (!smoothTransition)
			{
				m_darknessIntensity = darknessIntensity;
			}
		}

		public void OnRenderImage(RenderTexture src, RenderTexture dest)
		{
			if (m_material != null)
			{
				m_material.SetFloat("_aspectRatio", Camera.main.aspect);
				m_material.SetFloat("_spotlightIntensity", m_spotlightIntensity);
				m_material.SetFloat("_darknessIntensity", m_darknessIntensity);
				m_material.SetFloat("_spotlightInnerRadius", m_spotlightInnerRadius);
				m_material.SetFloat("_spotlightOuterRadius", m_spotlightOuterRadius);
				m_material.SetVector("_spotlightPosition", m_spotlightPosition);
				Graphics.Blit(src, dest, m_material);
			}
		}
	}
}
