/*
 * Loads the default school when only this sign is clicked, by a non-guest who is not busy playing,
 * while the room is in Default mode.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using School;

public class SchoolSign : Clickable
{
    protected override void Clicked(Component[] components)
    {
        // While the AR scene is loaded, clicks count only from the PreGame camera place.
        if (UnityEngine.SceneManagement.SceneManager.GetSceneByName("AR").isLoaded) 
            if (SceneCamera.Instance.CurrentCameraPlace != SceneCameraPlace.PreGame)
                return;
        if (components != null && components.Length == 1 && components[0] == transform
            && !Singleton<Session>.I.IsGuest && !Singleton<Session>.I.IsBusyPlaying
            && NewRoomController.mode == School.Mode.Default)
            Singleton<Session>.I.LoadSchool(School.Mode.Default);
    }
}
