using UnityEngine;

/// <summary>
/// A hint shown once, for a few seconds, when its object appears, if hints are on in the settings (off, it
/// stays hidden); it counts as shown when its time has run out. ResetShowing lets it show again.
/// </summary>
public class UIHint : MonoBehaviour
{
	[SerializeField]
	private GameObject hintObject;
	[SerializeField]
	private float showTime = 3f;

	private bool shown;

	public void ResetShowing()
	{
		shown = false;
		if (enabled && gameObject.activeInHierarchy)
		{
			Show();
		}
	}

	private void OnEnable()
	{
		if (!shown)
		{
			Show();
		}
	}

	/// <summary>
	/// Disabling the component (or hiding its object) also hides the hint.
	/// </summary>
	private void OnDisable()
	{
		CancelInvoke(nameof(Hide));
		hintObject.SetActive(false);
	}

	private void Show()
	{
		hintObject.SetActive(Session.ShowHints);
		if (!Session.ShowHints)
		{
			return;
		}

		CancelInvoke(nameof(Hide));
		Invoke(nameof(Hide), showTime);
	}

	private void Hide()
	{
		shown = true;
		hintObject.SetActive(false);
	}
}
