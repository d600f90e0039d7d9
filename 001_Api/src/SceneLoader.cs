/*
 * On start, asks the session's asset loader to instantiate bundles at two configured anchor poses
 * when it has bundles or uses defaults. Otherwise it clears the asset cache and shows a
 * five-second warning popup.
 */
using System.Collections.Generic;
using UnityEngine;

public class SceneLoader : MonoBehaviour
{
	[SerializeField]
	private Transform dedPlace;

	[SerializeField]
	private Transform schoolSignPlace;
	
	void Start ()
	{
		var loader = Session.I?.AssetLoader;
		if (loader != null && (loader.Bundles != null && loader.Bundles.Count > 0 || loader.useDefaultBundles))
		{
			loader.InstantiateAssetBundles(GameHelper.ResetTextLanguage, 
				new KeyValuePair<Vector3, Quaternion>(dedPlace.position, dedPlace.rotation),
				new KeyValuePair<Vector3, Quaternion>(schoolSignPlace.position, schoolSignPlace.rotation));
		}
		else
		{
			Session.I?.ResetAssetCache();
			PopupController.I?.Show(Session.GetLanguageString("no_bundle_warning"), 5f);
		}
	}
}
