/*
 * Picks the two highest-weighted SkyboxControllerItem textures and writes them into the skybox
 * material's _Tex and _Tex2, with _Blend set to the second item's share of the pair's weight. It
 * runs in edit mode as well as play mode. OnEnable only logs an error when those properties are
 * missing, and Update still proceeds.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Blends between different skies
/// </summary>
[ExecuteInEditMode]
public class SkyboxController : MonoBehaviour
{
	public List<SkyboxControllerItem> Skyboxes = new List<SkyboxControllerItem>();

	[Tooltip("How often to update Skybox data, when it's updated too often, GI issues warnings")]
	public float UpdateRate = 5f;

	private static readonly int m_texId = Shader.PropertyToID("_Tex");
	private static readonly int m_tex2Id = Shader.PropertyToID("_Tex2");
	private static readonly int m_blendId = Shader.PropertyToID("_Blend");
	
	/// <summary>
	/// Each of these inspector values runs a separate full GetTextures pass.
	/// </summary>
	[Display] private Texture FirstTexture => GetTextures(out _).Item1;
	[Display] private Texture SecondTexture => GetTextures(out _).Item2;
	[Display] private float BlendValue => GetTextures(out _).Item3;
	
	[HelpBox(type: HelpBoxMessageType.Warning)]
	private string HelpBox
	{
		get
		{
			GetTextures(out int blendCount);
			// blendCount counts only positive weights, so the warning appears when three or more
			// items have a weight above 0.
			return blendCount <= 2 ? null : "There are more than 2 skyboxes to blend.\r\nBlending two with biggest weight.";
		}
	}

	private void OnEnable()
	{
		var material = RenderSettings.skybox;
		if (material == null || !material.HasProperty(m_texId) || !material.HasProperty(m_tex2Id) || !material.HasProperty(m_blendId))
		{
			Debug.LogError($"Invalid skybox material for blending, material must have properties: _Tex, _Tex2, _Blend", gameObject);
		}
	}

	private void Update()
	{
		var material = RenderSettings.skybox;
		// The UpdateRate == 0 test is needed because a float modulo by 0 gives NaN, which never
		// equals 0. Otherwise, with 5, the skybox updates on every fifth frame.
		if (material != null && (UpdateRate == 0 || Time.frameCount % UpdateRate == 0))
		{
			var textures = GetTextures(out _);
			if (textures.Item1 != null) {
				BlendSkybox(material, textures.Item1, textures.Item2, textures.Item3);
			}
		}
	}

	/// <summary>
	/// A single pass keeps the heaviest item as source and the runner-up as target. For weights A
	/// 0.2, B 0.7, C 0.5: A becomes source, B displaces it (target A), then C beats A and becomes
	/// target, so blend = 0.5/(0.7+0.5) ≈ 0.42. Items with null textures are skipped, and an item
	/// with an equal weight never displaces source.
	/// </summary>
	private Triple<Texture, Texture, float> GetTextures(out int blendCount)
	{
		blendCount = 0;
		SkyboxControllerItem source = null;
		SkyboxControllerItem target = null;
		foreach (var skybox in this.Skyboxes)
		{
			if (skybox == null || skybox.Texture == null) {
				continue;
			}

			if (skybox.Weight > 0) {
				blendCount++;
			}
			
			if (source == null || skybox.Weight > source.Weight)
			{
				target = source;
				source = skybox;
			}
			else if (target == null || skybox.Weight > target.Weight)
			{
				target = skybox;
			}
		}

		float blend = 0;
		if (target != null && target.Texture != null && target.Weight > 0) {
			// target.Weight > 0 and source.Weight >= target.Weight, so the divisor is never zero
			// and blend stays between 0 and 0.5.
			blend = target.Weight / (source.Weight + target.Weight);
		}

		return new Triple<Texture, Texture, float>(source != null ? source.Texture : null, target != null ? target.Texture : null, blend);
	}
	
	private static void BlendSkybox(Material material, Texture source, Texture target, float t)
	{
		using var clean = new KeepClean(material);
		if (source != null) {
			material.SetTexture(m_texId, source);
		}
		if (target != null) {
			material.SetTexture(m_tex2Id, target);
			material.SetFloat(m_blendId, t);
		} else {
			material.SetFloat(m_blendId, 0f);
		}
	}
}
