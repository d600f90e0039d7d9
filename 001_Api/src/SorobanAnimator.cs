using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The grandpa's reactions. Each call queues its animation; when it has played for the clip's
/// length (Session.AnimationLengths, or the given time for the dance) the caller is told: an
/// ICallback gets Notify(true, CallbackAction.Animation), an Action is invoked. Between reactions
/// he goes back to Idle.
/// </summary>
public class SorobanAnimator : Singleton<SorobanAnimator>
{
	private const string IDLE = "Idle";
	// Length used for a clip that Session has not measured (no animation bundle loaded).
	private const float DEFAULT_LENGTH = 1.5f;

	[SerializeField] private Animator animator;

	private readonly Queue<KeyValuePair<string, float>> clips = new Queue<KeyValuePair<string, float>>();
	private readonly Queue<Action> ends = new Queue<Action>();

	/// <summary>
	/// True while queued reactions are playing.
	/// </summary>
	public bool PlayingQueue { get; private set; }

	// The ICallback forms are generic so that a null argument (Happy(null)) picks the Action form.
	public void Happy<T>(T callback) where T : ICallback
	{
		Happy(() => callback?.Notify(true, CallbackAction.Animation));
	}

	public void Happy(Action callback)
	{
		Play("Happy", ClipLength("Happy"), callback);
	}

	public void Angry<T>(T callback) where T : ICallback
	{
		Angry(() => callback?.Notify(true, CallbackAction.Animation));
	}

	public void Angry(Action callback)
	{
		Play("Angry", ClipLength("Angry"), callback);
	}

	/// <summary>
	/// Dances for the given time, the length of the dance music.
	/// </summary>
	public void Dance<T>(float duration, T callback) where T : ICallback
	{
		Dance(duration, () => callback?.Notify(true, CallbackAction.Animation));
	}

	public void Dance(float duration, Action callback)
	{
		Play("Dance", duration, callback);
	}

	public void Hello(Action callback)
	{
		Play("Hello", ClipLength("Hello"), callback);
	}

	private static float ClipLength(string clipName)
	{
		Dictionary<string, float> lengths = Singleton<Session>.I?.AnimationLengths;
		return lengths != null && lengths.TryGetValue(clipName, out float length) ? length : DEFAULT_LENGTH;
	}

	private void Play(string clipName, float duration, Action callback)
	{
		clips.Enqueue(new KeyValuePair<string, float>(clipName, duration));
		ends.Enqueue(callback);
		if (!PlayingQueue)
		{
			StartCoroutine(PlayQueue());
		}
	}

	private IEnumerator PlayQueue()
	{
		PlayingQueue = true;
		while (clips.Count > 0)
		{
			KeyValuePair<string, float> clip = clips.Dequeue();
			animator.Play(clip.Key);
			yield return new WaitForSeconds(clip.Value);
			ends.Dequeue()?.Invoke();
		}
		animator.Play(IDLE);
		PlayingQueue = false;
	}
}
