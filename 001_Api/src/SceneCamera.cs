/*
 * Moves the scene camera between named anchor places, choosing each pose by screen format. The
 * enum setters look up CameraPlaces by the place's index and the format picked in OnEnable, store
 * a target pose and set moving. Update then eases toward that pose each frame and runs the stored
 * callback on arrival. The smooth setters tween the transform with DOTween instead, and the force
 * setters jump straight to the pose. OnEnable and OnDisable publish and clear the static Instance
 * and MainCamera.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class SceneCamera : MonoBehaviour
{
	[SerializeField]
	private CameraPlaces[] cameraPlaces;

	[SerializeField]
	private float placingSpeed = 1f;

	[SerializeField]
	private float rotationSpeed = 1f;


	private bool moving;
	private Action callback;
	private Vector3 cameraPosition;
	private Quaternion cameraRotation;
	/// <summary>
	/// Chosen in OnEnable from the screen aspect. It selects which entry of each CameraPlaces is
	/// used.
	/// </summary>
	private ScreenFormat ratio;
	
	public static SceneCamera Instance { get; private set; }
	public static Camera MainCamera { get; private set; }
	public SceneCameraPlace CurrentCameraPlace { get; private set; }

	/// <summary>
	/// Change camera place by enum
	/// </summary>
	public void SetCameraPlace(SceneCameraPlace place, Action callback = null)
	{
		this.callback = callback;

		int placeInt = (int) place;
		// A place index beyond the configured array falls back to index 0, so the enum order must
		// match cameraPlaces.
		if (placeInt >= cameraPlaces.Length)
			placeInt = 0;

		var pair = cameraPlaces[placeInt].GetByRatio(ratio);
		// With no matching pair, nothing moves and CurrentCameraPlace keeps its old value, but the
		// new callback is already stored.
		if (pair == null)
			return;

		cameraPosition = pair.Place.position;
		cameraRotation = pair.Place.rotation;
		moving = true;
		CurrentCameraPlace = place;
	}

	/// <summary>
	/// Change camera place by specific place transform
	/// </summary>
	internal void SetCameraPlace(Transform target, Action callback = null)
	{
		// This overload leaves CurrentCameraPlace unchanged.
		cameraPosition = target.position;
		cameraRotation = target.rotation;
		moving = true;
		this.callback = callback;
	}

	/// <summary>
	/// Change camera place by enum with a tweened move and rotation
	/// </summary>
	public void SetSmoothCameraPlace(SceneCameraPlace place, Action callback = null, bool moveFirst = true)
	{
		this.callback = callback;

		int placeInt = (int) place;
		if (placeInt >= cameraPlaces.Length)
			placeInt = 0;

		var pair = cameraPlaces[placeInt].GetByRatio(ratio);
		if (pair == null)
			return;
		
		SetSmoothCameraPlace(pair.Place, callback, moveFirst);
	}
	
	/// <summary>
	/// Change camera place by specific place transform with a tweened move and rotation
	/// </summary>
	public void SetSmoothCameraPlace(Transform target, Action callback = null, bool moveFirst = true)
	{
		// Running tweens are finished first, firing their callbacks, so a new camera tween does
		// not overlap an old one.
		DOTween.CompleteAll(true);
		if (moveFirst)
		{
			// The one-second move starts at once and the one-second rotation joins at 0.3 s, so
			// the sequence lasts 1.3 s.
			DOTween.Sequence()
				.Append(transform.DOMove(target.position, 1))
				.Insert(0.3f, transform.DORotateQuaternion(target.rotation, 1))
				.SetEase(Ease.InSine)
				.OnComplete(() =>
				{
					callback?.Invoke();
				})
				.Play();
		}
		else
		{
			// The 0.5 s rotation and the 1 s move both start at 0, so the sequence lasts 1 s.
			DOTween.Sequence()
				.Append(transform.DORotateQuaternion(target.rotation, 0.5f))
				.Insert(0, transform.DOMove(target.position, 1))
				.SetEase(Ease.InSine)
				.OnComplete(() =>
				{
					callback?.Invoke();
				})
				.Play();
		}
	}

	private void OnEnable()
	{
		Instance = this;
		MainCamera = GetComponent<Camera>();

		// Aspects under 1.4, such as 4:3 at 1.33, use the Square format. Wider screens, such as
		// 16:9 at 1.78, leave ratio unchanged.
		var rate = (float)Screen.width / Screen.height;
		if (rate < 1.4f)
		{
			ratio = ScreenFormat.Square;
		}
	}

	private void OnDisable()
	{
		Instance = null;
		MainCamera = null;
	}

	void Update()
    {
	    if (!moving)
		    return;
	    
		// Lerping by speed times deltaTime covers a fixed share of the remaining distance each
		// frame, so the motion slows near the target. At speed 1 and 60 fps that share is about
		// 1.7%.
		transform.position = Vector3.Lerp(transform.position, cameraPosition, placingSpeed * Time.deltaTime);
	    transform.rotation = Quaternion.Slerp(transform.rotation, cameraRotation, rotationSpeed * Time.deltaTime);

	    // Arrival needs the position within 0.01 and a rotation equal under Quaternion ==, which
	    // allows tiny differences. Only then does the callback run.
	    if ((transform.position - cameraPosition).magnitude < 0.01f && transform.rotation == cameraRotation)
	    {
		    moving = false;
		    callback?.Invoke();
	    }
	   
    }

	public void SetCameraPlaceForce(SceneCameraPlace place)
	{
		SetCameraPlace(place);
		// Copying the stored pose and clearing moving skips the easing. If no pair matched, the
		// pose from the previous call is applied.
		transform.position = cameraPosition;
		transform.rotation = cameraRotation;
		moving = false;
	}
	
	public void SetCameraForce(Transform target)
	{
		transform.position = target.position;
		transform.rotation = target.rotation;
		moving = false;
	}
}

public enum SceneCameraPlace
{
	FullView, 
	ProfileView, 
	DnDView, 
	ReportView, 
	ReportViewPlace,
	ChooseCategory,
	CorrectRecord,
	GameResult,
	GameActionOverallView,
	Puzzle,
	PreGame,
	GameSelection,
	Settings,
	GameActionCloseView
}
