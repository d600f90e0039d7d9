using System;
using UnityEngine;

/// <summary>
/// The gear in the room that opens the topic choice; UIThemesManager listens to its click. It
/// ignores clicks while disabled.
/// </summary>
public class ThemesGear : MonoBehaviour
{
	public event Action OnClicked;

	private void OnMouseDown()
	{
		if (!enabled)
		{
			return;
		}

		OnClicked?.Invoke();
	}
}
