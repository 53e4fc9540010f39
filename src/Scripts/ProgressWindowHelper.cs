/*
 * Wraps one lazily created ProgressWindowUi so callers can show, hide, update and destroy a
 * progress window without null checks; until Show has instantiated the prefab, the other members
 * do nothing, and Progress reads 0 and IsActive false. Being a struct, each copy holds its own
 * m_instance reference.
 */
using System;

using UnityEngine;

public struct ProgressWindowHelper
{
	private ProgressWindowUi m_instance;

	public float Progress
	{
		get
		{
			if (!(m_instance != null))
			{
				return 0f;
			}

			return m_instance.Progress;
		}
		set
		{
			if (m_instance != null)
			{
				m_instance.Progress = value;
			}
		}
	}

	public bool IsActive => m_instance != null && m_instance.isActiveAndEnabled;

	public ProgressWindowUi Instance => m_instance;

	public void Destroy()
	{
		if (m_instance != null)
		{
			UnityEngine.Object.Destroy(m_instance.gameObject);
		}
	}

	public void Show(ProgressWindowUi prefab)
	{
		// Unity's null comparison also treats a destroyed instance as null, so Show after Destroy
		// creates a fresh copy of the prefab.
		if (m_instance == null)
		{
			m_instance = UnityEngine.Object.Instantiate(prefab);
		}

		m_instance.Show();
	}

	public void Show(ProgressWindowUi prefab, float progress)
	{
		Show(prefab);
		m_instance.Progress = progress;
	}

	public void Hide()
	{
		if (m_instance != null)
		{
			m_instance.Hide();
		}
	}

	public void Hide(float progress)
	{
		if (m_instance != null)
		{
			m_instance.Hide();
			m_instance.Progress = progress;
		}
	}

	public void Deactivate()
	{
		if (m_instance != null)
		{
			m_instance.gameObject.SetActive(false);
		}
	}
}
