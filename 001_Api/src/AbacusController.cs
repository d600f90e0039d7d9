using System;
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// The on-screen abacus: the number its beads show (currentNumber; column 0 is the units rod),
/// the bead moves that change it, the colouring of rods after an answer, its small display, the
/// mode and repeat signs, and the homework timers it forwards to its TimerView. The pupil moves
/// beads only while it is controllable.
/// </summary>
public class AbacusController : MonoBehaviour
{
	public Material coloredMat;
	public Material errorMat;

	/// <summary>
	/// The number the beads show.
	/// </summary>
	public int currentNumber;

	[SerializeField] private Renderer[] columns;
	[SerializeField] private GameObject knuckles;
	[SerializeField] private TextMeshProUGUI display;
	[SerializeField] private GameObject eabacusMode;
	[SerializeField] private GameObject brainMode;
	[SerializeField] private GameObject repeatSign;
	[SerializeField] private School.TimerView timerView;
	[SerializeField] private float columnMoveTime = 0.2f;
	[SerializeField] private float stepPause = 0.5f;

	private Material[] defaultMats;
	private bool controllable;
	private Coroutine moveCrt;

	/// <summary>
	/// Raised when the steps given to Init have all been played.
	/// </summary>
	public event Action stepsProcessingEnd;

	private void Awake()
	{
		defaultMats = new Material[columns.Length];
		for (int i = 0; i < columns.Length; i++)
		{
			defaultMats[i] = columns[i].sharedMaterial;
		}
	}

	/// <summary>
	/// Shows start, then moves the beads to each step in turn (see AbacusAnimationHelper).
	/// </summary>
	public void Init(int start, int[] steps)
	{
		StopAnimation();
		ClearPaint();
		currentNumber = start;
		moveCrt = StartCoroutine(PlaySteps(steps));
	}

	public void AnimateNumber(int number)
	{
		StopAnimation();
		moveCrt = StartCoroutine(MoveTo(number));
	}

	public void ToggleControllable(bool isControllable)
	{
		controllable = isControllable;
	}

	/// <summary>
	/// The beads stay where they are: a running move stops and the pupil can no longer move them.
	/// </summary>
	public void Fix()
	{
		StopAnimation();
		controllable = false;
	}

	public void ResetAbacus()
	{
		StopAnimation();
		currentNumber = 0;
		ClearPaint();
	}

	public void ToggleKnuckles(bool isVisible)
	{
		knuckles.SetActive(isVisible);
	}

	public void PaintNumber(bool isWrong)
	{
		int used = UsedColumns(currentNumber);
		for (int i = 0; i < used; i++)
		{
			columns[i].sharedMaterial = isWrong ? errorMat : coloredMat;
		}
	}

	/// <summary>
	/// Paints the units rod, the one after the last move.
	/// </summary>
	public void PaintLastColumn(Material material)
	{
		columns[0].sharedMaterial = material;
	}

	/// <summary>
	/// Rods whose digit differs from the right answer in error colour, the others in answer colour.
	/// </summary>
	public void PaintWrong(int correctNumber, int inputNumber)
	{
		int used = Mathf.Max(UsedColumns(correctNumber), UsedColumns(inputNumber));
		for (int i = 0; i < used; i++)
		{
			columns[i].sharedMaterial = Digit(correctNumber, i) == Digit(inputNumber, i) ? coloredMat : errorMat;
		}
	}

	public void ClearPaint()
	{
		for (int i = 0; i < columns.Length; i++)
		{
			columns[i].sharedMaterial = defaultMats[i];
		}
	}

	public void SetNumberString(string text)
	{
		display.text = text;
	}

	public void SetDisplay(bool isVisible)
	{
		display.gameObject.SetActive(isVisible);
	}

	public void SetMode(bool eabacus)
	{
		eabacusMode.SetActive(eabacus);
		brainMode.SetActive(!eabacus);
	}

	public void HideMode()
	{
		eabacusMode.SetActive(false);
		brainMode.SetActive(false);
	}

	public void SetRepeat(bool isRepeat)
	{
		repeatSign.SetActive(isRepeat);
	}

	public void SetTime(float time, float maxTime)
	{
		timerView.SetTime(time, maxTime);
	}

	/// <summary>
	/// Share of the current number's time that has passed, 0..1.
	/// </summary>
	public void SetSeqTimer(float value)
	{
		timerView.SetSeqTime(value);
	}

	public void Pause(bool isPaused)
	{
		timerView.Pause(isPaused);
	}

	public void HideTimer()
	{
		timerView.Hide();
	}

	private IEnumerator PlaySteps(int[] steps)
	{
		foreach (int step in steps)
		{
			yield return new WaitForSeconds(stepPause);
			IEnumerator move = MoveTo(step);
			while (move.MoveNext())
			{
				yield return move.Current;
			}
		}
		moveCrt = null;
		stepsProcessingEnd?.Invoke();
	}

	/// <summary>
	/// Moves the beads rod by rod, highest first.
	/// </summary>
	private IEnumerator MoveTo(int number)
	{
		for (int i = Mathf.Max(UsedColumns(number), UsedColumns(currentNumber)) - 1; i >= 0; i--)
		{
			if (Digit(currentNumber, i) == Digit(number, i))
				continue;
			currentNumber = WithDigit(currentNumber, i, Digit(number, i));
			yield return new WaitForSeconds(columnMoveTime);
		}
		currentNumber = number;
		Debug.Log("Abacus: " + currentNumber); // what the beads show, for the console
	}

	private void StopAnimation()
	{
		if (moveCrt != null)
		{
			StopCoroutine(moveCrt);
			moveCrt = null;
		}
	}

	private int UsedColumns(int number)
	{
		return Mathf.Min(Mathf.Abs(number).ToString().Length, columns.Length);
	}

	private static int Digit(int number, int column)
	{
		return Mathf.Abs(number) / Pow10(column) % 10;
	}

	private static int WithDigit(int number, int column, int digit)
	{
		return number + (digit - Digit(number, column)) * Pow10(column);
	}

	private static int Pow10(int power)
	{
		int result = 1;
		for (int i = 0; i < power; i++)
		{
			result *= 10;
		}
		return result;
	}
}
