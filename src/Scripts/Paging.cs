/*
 * Shows one page of a fixed array at a time and makes the previous and next selectables
 * interactable only when a page exists in that direction. On enable it keeps the active page, or
 * shows the first if none is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class Paging : MonoBehaviour
{
	public GameObject[] Pages;
	public Selectable[] NextElements;
	public Selectable[] PreviousElements;

	public int ActivePageIndex
	{
		get
		{
			for (int i = 0; i < Pages.Length; i++)
			{
				if (Pages[i].activeSelf)
				{
					return i;
				}
			}

			return -1;
		}
	}

	public int PageCount => Pages.Length;

	private void OnEnable()
	{
		SelectOffset(0);
	}

	public void Next()
	{
		SelectOffset(1);
	}

	public void Previous()
	{
		SelectOffset(-1);
	}

	public void SelectOffset(int offset)
	{
		int current = ActivePageIndex;
		// Moves clamp at both ends rather than wrap; with no active page, any offset selects page
		// 0.
		Select(current < 0 ? 0 : Mathf.Clamp(current + offset, 0, Pages.Length - 1));
	}

	public void Select(int index)
	{
		// An index of -1 selects the last page.
		if (index == -1)
		{
			index = Pages.Length - 1;
		}

		for (int i = 0; i < Pages.Length; i++)
		{
			Pages[i].SetActive(index == i);
		}

		EnableElements(PreviousElements, index > 0);
		EnableElements(NextElements, index < Pages.Length - 1);
	}

	private void EnableElements(Selectable[] elements, bool enable)
	{
		foreach (var element in elements)
		{
			element.interactable = enable;
		}
	}
}
