/*
 * Immutable value for quest progress, made of a normalized fraction, a 16-bit step count and a
 * kind. Binary stores 0 or 1 over one step, Continuous stores a fraction over one step, and
 * Discrete stores completed steps divided by the total. IsCompleted means the fraction has reached
 * 1 whatever the kind, and equality compares all three fields.
 */
using System;
using UnityEngine;

public struct Progress : IEquatable<Progress>
{
	public enum KindEnum : ushort
	{
		Null,
		/// <summary>
		/// None is the same value as Null, which is the default, so default(Progress) equals
		/// Progress.Null.
		/// </summary>
		None = Null,
		Binary,
		Continuous,
		Discrete,
	}

	public static readonly Progress Null = new Progress();
	public static readonly Progress False = Binary(false);
	public static readonly Progress True = Binary(true);

	private readonly float		m_progress;
	private readonly ushort		m_totalStepCount;
	private readonly KindEnum	m_kind;

	public bool IsNull => m_kind == KindEnum.Null;
	public bool IsContinuous => m_kind == KindEnum.Continuous;
	public bool IsBinary => m_kind == KindEnum.Binary;
	public bool IsDiscrete => m_kind == KindEnum.Discrete;

	public KindEnum Kind => m_kind;

	public bool IsCompleted			=> m_progress >= 1f;
	public float NormalizedProgress	=> m_progress;
	public int TotalStepCount		=> m_totalStepCount;
	/// <summary>
	/// Floors the product: 0.5 of 3 steps gives 1 completed step and 2 remaining.
	/// </summary>
	public int CompletedStepCount	=> Mathf.FloorToInt(m_totalStepCount * m_progress);
	public int RemainingStepCount	=> TotalStepCount - CompletedStepCount;

	private Progress(float normalizedProgress, ushort totalSteps, KindEnum kind)
	{
		m_progress = normalizedProgress;
		m_totalStepCount = totalSteps;
		m_kind = kind;
	}

	/// <summary>
	/// With 7 of 10 steps done, the first 5 steps give 5/5 and the last 5 give 2/5.
	/// </summary>
	public Progress GetFirstStepsProgress(int stepCount) => Discrete(Mathf.Min(m_progress * m_totalStepCount, stepCount), stepCount);
	public Progress GetLastStepsProgress(int stepCount) => Discrete(Mathf.Max(0, m_progress * m_totalStepCount - m_totalStepCount + stepCount), stepCount);

	public override bool Equals(object obj)
	{
		return obj is Progress && Equals((Progress)obj);
	}

	public bool Equals(Progress other)
	{
		return m_progress == other.m_progress &&
			   m_totalStepCount == other.m_totalStepCount &&
			   m_kind == other.m_kind;
	}

	public override int GetHashCode()
	{
		return HashHelpers.Combine(HashHelpers.Combine(m_progress.GetHashCode(), m_totalStepCount.GetHashCode()), (ushort)m_kind);
	}

	public override string ToString()
	{
		switch (m_kind)
		{
		case KindEnum.Binary: return IsCompleted ? "Completed" : "In progress";
		// Shown as a rounded percentage, so 0.456 reads as 46 %.
		case KindEnum.Continuous: return Mathf.RoundToInt(NormalizedProgress * 100f).ToString() + " %";
		case KindEnum.Discrete: return string.Format("{0}/{1}", CompletedStepCount, TotalStepCount);
		}

		return "null";
	}

	public static bool operator == (Progress a, Progress b)
	{
		return a.Equals(b);
	}

	public static bool operator != (Progress a, Progress b)
	{
		return !(a == b);
	}

	public static Progress Continuous(float normalizedProgress)
	{
		return new Progress(normalizedProgress, 1, KindEnum.Continuous);
	}

	public static Progress Discrete(float completedStepCount, int totalStepCount)
	{
		// A total of zero or less counts as completed with no steps, which also avoids dividing by
		// zero.
		if (totalStepCount <= 0)
			return new Progress(1f, 0, KindEnum.Discrete);
		// completedStepCount is a float, so the division keeps fractions; the result is not
		// clamped, so more completed steps than total give a fraction above 1.
		return new Progress(completedStepCount / totalStepCount, (ushort)totalStepCount, KindEnum.Discrete);
	}

	public static Progress Binary(bool isCompleted)
	{
		return new Progress(isCompleted ? 1 : 0, 1, KindEnum.Binary);
	}
}
