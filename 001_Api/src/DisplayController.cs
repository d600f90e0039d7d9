/*
 * Switches among the settings, manual starter, numeric board and abacus panels, showing one at a
 * time. Start first applies localized text to every child label, then opens the settings screen
 * through the manual starter.
 */
using UnityEngine;

public class DisplayController : Singleton<DisplayController> {
    public UIHint[] hints;
    public BoardController board;
    public AbacusController abacus;
    public GameSettings gameSettings;

    [SerializeField]
    private ManualStarter manualStarter;

    public ManualStarter ManualStarter => manualStarter;

    void Start()
    {
        ResetLanguage();
        GoSettings();
    }
    /// <summary>
    /// Shows the manual starter and also initializes the settings object, which HideAll has just
    /// deactivated.
    /// </summary>
    public void GoSettings(){
        ShowManualStarter();
        gameSettings.Init(true);
    }

    public void ShowManualStarter()
    {
        HideAll();
        manualStarter.gameObject.SetActive(true);
    }

    public void GoNumericGame()
    {
        HideAll();
        board.gameObject.SetActive(true);
    }

    public void GoAbacusGame()
    {
        HideAll();
        abacus.gameObject.SetActive(true);
        // The abacus is reset each time its panel opens.
        abacus.ResetAbacus();
    }

    public void ResetHints(){
        foreach(var hint in hints){
            hint.ResetShowing();
        }
    }

    /// <summary>
    /// Every show method calls this first, so at most one of the four panels stays active.
    /// </summary>
    void HideAll(){
        board.gameObject.SetActive(false);
        abacus.gameObject.SetActive(false);
        gameSettings.gameObject.SetActive(false);
        manualStarter.gameObject.SetActive(false);
    }

    void ResetLanguage()
    {
        if(Session.I != null)
        {
            // The true argument includes inactive labels, so hidden panels are translated too.
            var list = gameObject.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true);
            
            foreach(var item in list)
            {
                // The label's object name is used as the language key; an empty result leaves the
                // text as authored.
                string s = Session.GetLanguageString(item.name);
                if(s.Length > 0)
				{
                    item.text = s;
				}
            }
        }
    }
}
