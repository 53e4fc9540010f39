/*
 * A health filter that multiplies positive damage whose hit point falls in the edge slice of a
 * grid module along its exterior axis. When the damage type has a configured clip, it also sends
 * an RPC that plays that clip. The hit point is converted into the module's local space and
 * rounded to half-unit steps before the axis comparison.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class InteriorDamageModifier : HealthFilter
{
	[Serializable]
	public struct Element
	{
		public DamageType DamageType;

		[NotNull]
		public AudioClip Clip;
	}

	[NotNull]
	[SerializeField]
	private GridModule m_module;

	[SerializeField]
	private float m_damageMultiplier = 3f;

	[SerializeField]
	private AudioSource m_audio;

	[SerializeField]
	private Element[] m_elements = EmptyArray<Element>.Value;

	/// <summary>
	/// The static RPC definition routes each received call to the target instance's OnRpcHit.
	/// </summary>
	private static readonly RpcCall<InteriorDamageModifier, DamageType> m_rpcHit = new RpcCall<InteriorDamageModifier, DamageType>(delegate(InteriorDamageModifier comp, DamageType data)
	{
		comp.OnRpcHit(data);
	}, false, 1, 0);

	/// <summary>
	/// This validation passes when no AudioSource is assigned.
	/// </summary>
	[Validate("Play on Awake should be disabled for the AudioSource")]
	protected bool ValidatePlayInAwake
	{
		get
		{
			if (m_audio != null)
			{
				return !m_audio.playOnAwake;
			}
			return true;
		}
	}

	protected override void Reset()
	{
		base.Reset();
		TryGetComponent<GridModule>(out m_module);
	}

	public override void OnDamage(ref DamageEvent damage)
	{
		// Damage of zero or less is left unchanged and plays no sound.
		if (damage.Damage > 0f && IsInside(m_module.transform.InverseTransformPoint(damage.HitPoint)))
		{
			damage.Damage *= m_damageMultiplier;
			// The RPC is sent only when the damage type has a matching element.
			if ((bool)m_audio && TryGetElement(damage.DamageType, out var _))
			{
				m_rpcHit.CallRpc(this, damage.DamageType);
			}
		}
	}

	private void OnRpcHit(DamageType data)
	{
		// A hit that arrives while a clip is playing neither restarts it nor swaps the clip.
		if ((bool)m_audio && m_audio.isActiveAndEnabled && !m_audio.isPlaying && TryGetElement(data, out var element))
		{
			m_audio.clip = element.Clip;
			m_audio.Play();
		}
	}

	private bool TryGetElement(DamageType damageType, out Element element)
	{
		// With duplicate damage types, the first matching element wins.
		foreach (Element candidate in m_elements)
		{
			if (candidate.DamageType == damageType)
			{
				element = candidate;
				return true;
			}
		}
		element = default(Element);
		return false;
	}

	private bool IsInside(Vector3 localPoint)
	{
		switch (m_module.ExteriorDirection)
		{
		case AxisFlags.X:
			// Example: local x 0.2 gives round(0.4) = 0, which passes; x 0.3 gives round(0.6) = 1,
			// which fails.
			return Mathf.Round(localPoint.x / 0.5f) <= 0f;
		case AxisFlags.Y:
			return Mathf.Round(localPoint.y / 0.5f) <= 0f;
		case AxisFlags.Z:
			return Mathf.Round(localPoint.z / 0.5f) <= 0f;
		case AxisFlags.AltX:
			// Example: with SizeX 4 the threshold is 3, so local x 1.4 gives round(2.8) = 3, which
			// passes.
			return Mathf.Round(localPoint.x / 0.5f) >= (float)(m_module.SizeX - 1);
		case AxisFlags.AltY:
			return Mathf.Round(localPoint.y / 0.5f) >= (float)(m_module.SizeY - 1);
		case AxisFlags.AltZ:
			return Mathf.Round(localPoint.z / 0.5f) >= (float)(m_module.SizeZ - 1);
		// Any other flag value, including none or a combination of flags, never counts.
		default:
			return false;
		}
	}
}
