/*
 * Button handlers for the entry screen: open authorization, start as a guest with a null profile,
 * quit, or forward OnFBLogin to UIPublicPanel.
 */
using UnityEngine;

public class UIUserTypePanel : MonoBehaviour
{
    public void OnUser()
    {
        Singleton<UIPrimeController>.I.GoAuthorizationPanel();
    }

    public void OnGuest()
    {
        Singleton<Session>.I.InitLoadingGamingScene(null);
    }

    public void OnQuit()
    {
        Singleton<UIPrimeController>.I.QuitApp();
    }
    
    public void OnFBLogin() {
        Singleton<UIPublicPanel>.I.OnFBLogin();
    }
}
