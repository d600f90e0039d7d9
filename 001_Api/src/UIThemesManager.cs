/*
 * Runs the theme selection panel that opens when the ThemesGear raises OnClicked: it moves the
 * camera, shows the panel for the current game type and turns this object 180 degrees, and OnClose
 * undoes all of it. Outside GuessNumber, selection has two steps tracked by primaryThemeChosen. In
 * the first step one primary theme replaces gameSettings.ThemeIds; OnSubmitThemes then moves to a
 * step where further ids are toggled after it, and a second submit writes the option strings and
 * closes. GuessNumber has no steps and toggles ids directly. ThemeIds[0] is read as the primary
 * theme throughout, and each handler edits that shared list before redrawing the button colours.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIThemesManager : Singleton<UIThemesManager> {
    public RectTransform themePlusAndMinusPanel;
    public RectTransform themePlusMinusPanel;
    public RectTransform themeGuessNumberPanel;
    public RectTransform additionalOptionPanel;
    public Button randomBtn;
    public Button[] oneStringBtn;
    public Button[] showGlyphsBtn;
    public Button[] allThemesBtn;
    public Toggle symmetryToggle;
    public Toggle roundingToggle;
    public Toggle fiftyToggle;
    public Toggle hundredToggle;

    /// <summary>
    /// False during the first step and true once a primary theme is submitted; hiding the panel
    /// sets it back to false.
    /// </summary>
    bool primaryThemeChosen;
    GameSettings gameSettings;
    ThemesGear themesGear;
    /// <summary>
    /// Panel and localization key whose HeadText is rewritten by UpdateHeaderText, including after
    /// a language change.
    /// </summary>
    RectTransform activePanel;
    string activeHeader;
    bool langChangeSubscribed;
    /// <summary>
    /// Clamped levelId from the last SetMainThemeButtons call; OnSubmitThemes falls back to it when
    /// the primary choice is not confirmed by a click.
    /// </summary>
    int defaultThemeId;

    /// <summary>
    /// OnEnable runs before Start, so gameSettings is normally already set here; the panel starts
    /// hidden, in the first step.
    /// </summary>
    void Start() {
        if (!gameSettings) {
            gameSettings = Singleton<DisplayController>.I.gameSettings;
        }

        themesGear = FindObjectOfType<ThemesGear>();
        if (themesGear) {
            themesGear.OnClicked += ThemesIconClicked;
        }

        primaryThemeChosen = false;
        additionalOptionPanel.gameObject.SetActive(false);
        ThemePanelActive(false);
    }

    void OnEnable() {
        if (!gameSettings) {
            gameSettings = Singleton<DisplayController>.I.gameSettings;
        }

        // The flag keeps UpdateLanguage from being subscribed twice when the object is enabled
        // again, and lets OnDisable remove it only once.
        if (!langChangeSubscribed) {
            Session.OnLanguageChange += UpdateLanguage;
            langChangeSubscribed = true;
        }
        
        ToggleAllThemesButtons(false);
        UpdateAllThemesBtn();
    }

    void OnDisable() {
        if (langChangeSubscribed) {
            Session.OnLanguageChange -= UpdateLanguage;
            langChangeSubscribed = false;
        }
    }

    private void OnDestroy() {
        if (themesGear) {
            themesGear.OnClicked -= ThemesIconClicked;
        }
    }
    
    /// <summary>
    /// Hides the panel, returns the camera and re-enables the gear, routes back to the game screen
    /// for the current game type, and rotates this object back to identity.
    /// </summary>
    public void OnClose() {
        ThemePanelActive(false);
        SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.PreGame);
        themesGear.enabled = true;
        if (gameSettings.GameType == GameType.Multiply) {
            Singleton<UIPrimeController>.I.GoSorobanMultiply(true);
        } else if (gameSettings.GameType == GameType.GuessNumber) {
            Singleton<UIPrimeController>.I.GoGuessNumber();
        } else {
            Singleton<UIPrimeController>.I.GoSoroban(false);
        }
        StartCoroutine(DeactivateThemes());
    }

    public void ToggleOneString() {
        gameSettings.OneString = !gameSettings.OneString;
    }

    public void ToggleRandom() {
        gameSettings.RandomNumbers = !gameSettings.RandomNumbers;
    }

    public void ToggleGlyphs() {
        gameSettings.ShowGlyphs = !gameSettings.ShowGlyphs;
    }

    /// <summary>
    /// The all-themes state means the list holds the primary id followed by every lower id, so its
    /// count equals ThemeIds[0] + 1. Example: [3] is not in that state, so 0, 1 and 2 are added to
    /// give [3, 0, 1, 2], count 4; toggling again trims it back to [3]. With a primary of 0, the
    /// list [0] already counts as all themes, so nothing is added.
    /// </summary>
    public void ToggleAllThemes() {
        var isActive = gameSettings.ThemeIds.Count == gameSettings.ThemeIds[0] + 1;
        if (gameSettings.ThemeIds.Count > 1) {
            gameSettings.ThemeIds.RemoveRange(1, gameSettings.ThemeIds.Count - 1);
        }
        if (!isActive) {
            for (int i = 0; i < gameSettings.ThemeIds[0]; i++) {
                gameSettings.ThemeIds.Add(i);
            }
        }

        SetImprovedThemesButtons(gameSettings.ThemeIds.ToArray());
        UpdateAllThemesBtn();
    }

    public void ResetThemesAdditionalOptions() {
        symmetryToggle.isOn = false;
        roundingToggle.isOn = false;
        fiftyToggle.isOn = false;
        hundredToggle.isOn = false;
    }

    public void UpdateThemes(int levelId) {
        SetMainThemeButtons(levelId);
    }

    public void OnSubmitThemes() {
        // GuessNumber has a single step: the chosen ids are sorted and the panel closes.
        if (gameSettings.GameType == GameType.GuessNumber) {
            primaryThemeChosen = true;
            gameSettings.ThemeIds.Sort();
            OnClose();
        } else if (primaryThemeChosen) {
            // Both strings are cleared first, and because the checks run in order a later toggle
            // wins: rounding over symmetry, hundred over fifty.
            gameSettings.OptypeStr = string.Empty;
            gameSettings.OpnumStr = string.Empty;
            if (symmetryToggle.isOn) {
                gameSettings.OptypeStr = "symmetry";
            }

            if (roundingToggle.isOn) {
                gameSettings.OptypeStr = "rounding";
            }

            if (fiftyToggle.isOn) {
                gameSettings.OpnumStr = "fifty";
            }

            if (hundredToggle.isOn) {
                gameSettings.OpnumStr = "hundred";
            }

            OnClose();
        } else {
            // First submit: move to the second step on the same panel, but with the second header.
            primaryThemeChosen = true;
            if (gameSettings.GameType == GameType.PlusMinus) {
                activePanel = themePlusAndMinusPanel;
            } else {
                activePanel = themePlusMinusPanel;
            }

            activeHeader = "SorobanPanelTopicHeadText2";
            UpdateHeaderText();
            // A single primary id is kept only when it matches the theme clicked in the first
            // step; otherwise it becomes defaultThemeId. Example: [0] with no click
            // (clickedThemeId -1) is replaced, while [5] after clicking 5 stays.
            if (gameSettings.ThemeIds.Count == 1) {
                if ((gameSettings.ThemeIds[0] == 0 && clickedThemeId < 0) || gameSettings.ThemeIds[0] != clickedThemeId) {
                    gameSettings.ThemeIds[0] = defaultThemeId;
                }
            }
            // The click is consumed, so a later first step starts without one.
            clickedThemeId = -1;
            SetImprovedThemesButtons(gameSettings.ThemeIds.ToArray());

            if (gameSettings.GameType == GameType.Plus || gameSettings.GameType == GameType.Minus) {
                Singleton<DisplayController>.I.gameSettings.OnCapacityPress(0);
            }
        }
        // Every submit, in any branch, clears the homework id for the current game type.
        Singleton<Session>.I.SetHomeworkId(gameSettings.GameType, string.Empty);
    }

    public void UpdateRandomBtn(bool value) {
        UpdateColor(randomBtn, value);
    }

    public void UpdateOneStringBtn(bool value) {
        UpdateArrayBtnColor(oneStringBtn, value);
    }

    public void UpdateShowGlyphsBtn(bool value) {
        UpdateArrayBtnColor(showGlyphsBtn, value);
    }

    /// <summary>
    /// All three panels are hidden first so that only the one for the current game type is shown;
    /// GuessNumber also redraws its selected ids.
    /// </summary>
    public void ThemePanelActive(bool isActive) {
        themePlusAndMinusPanel.gameObject.SetActive(false);
        themePlusMinusPanel.gameObject.SetActive(false);
        themeGuessNumberPanel.gameObject.SetActive(false);
        if (gameSettings.GameType == GameType.PlusMinus) {
            activePanel = themePlusAndMinusPanel;
        } else if (gameSettings.GameType == GameType.GuessNumber) {
            activePanel = themeGuessNumberPanel;
            SetGuessNumberThemesButtons(gameSettings.ThemeIds.ToArray());
        } else {
            activePanel = themePlusMinusPanel;
        }
        activePanel.gameObject.SetActive(isActive);
        if (Singleton<Session>.I != null) {
            // The extra options panel is shown only for roles other than the default one, and
            // never in GuessNumber.
            if (!Singleton<Session>.I.RoleId.Equals(Session.DEFAULT_ROLE_ID) && gameSettings.GameType != GameType.GuessNumber) {
                additionalOptionPanel.gameObject.SetActive(isActive);
            }
        }
        // Closing resets to the first step and hides the all-themes buttons; opening sets the
        // first header and highlights up to the primary theme.
        if (!isActive) {
            primaryThemeChosen = false;
            ToggleAllThemesButtons(false);
            return;
        }

        activeHeader = "SorobanPanelTopicHeadText1";
        UpdateHeaderText();
        SetMainThemeButtons(gameSettings.ThemeIds[0]);
    }

    void UpdateLanguage() {
        UpdateHeaderText();
    }

    void UpdateHeaderText() {
        var headText = activePanel.Find("HeadText").GetComponent<TMPro.TextMeshProUGUI>();
        headText.text = Session.GetLanguageString(activeHeader);
    }

    /// <summary>
    /// GuessNumber toggles the clicked id, but only removes it while more than two ids remain, so
    /// at least two stay selected. Example: with [1, 4, 6], clicking 4 gives [1, 6]; clicking 6
    /// then leaves [1, 6].
    /// </summary>
    public void OnThemeChoosen(int levelId) {
        if (gameSettings.GameType == GameType.GuessNumber) {
            clickedThemeId = levelId;
            if (gameSettings.ThemeIds.Contains(levelId) && gameSettings.ThemeIds.Count > 2) {
                gameSettings.ThemeIds.Remove(levelId);
            } else if (!gameSettings.ThemeIds.Contains(levelId)) {
                gameSettings.ThemeIds.Add(levelId);
            }
            SetGuessNumberThemesButtons(gameSettings.ThemeIds.ToArray());
        } else if (primaryThemeChosen) {
            // In the second step the primary id at index 0 cannot be toggled off; other ids
            // toggle, and PlusMinus stops adding at five ids in total.
            if (gameSettings.ThemeIds[0] == levelId) {
                return;
            }
            if (gameSettings.ThemeIds.Contains(levelId)) {
                gameSettings.ThemeIds.Remove(levelId);
            } else if (gameSettings.GameType != GameType.PlusMinus || gameSettings.ThemeIds.Count < 5) {
                gameSettings.ThemeIds.Add(levelId);
            }

            SetImprovedThemesButtons(gameSettings.ThemeIds.ToArray());
        } else {
            // In the first step a click replaces the whole list with the single clicked id and
            // remembers that id for OnSubmitThemes.
            gameSettings.ThemeIds.Clear();
            gameSettings.ThemeIds.Add(levelId);
            clickedThemeId = levelId;
            SetMainThemeButtons(gameSettings.ThemeIds[0]);
        }

        UpdateAllThemesBtn();
    }

    void ThemesIconClicked() {
        // Opens only when Session allows settings, and only for the four game types that have
        // theme panels.
        if (Singleton<Session>.I.SettingsAvailable) {
            if (gameSettings.GameType == GameType.PlusMinus || gameSettings.GameType == GameType.Plus || gameSettings.GameType == GameType.Minus || gameSettings.GameType == GameType.GuessNumber) {
                SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.Settings);
                Singleton<Session>.I.UpdateMaxTopicIds();
                ThemePanelActive(true);
                Singleton<UIPrimeController>.I.GoEmpty();
                StartCoroutine(ActivateThemes());
            }
        }
    }

    /// <summary>
    /// -1 means no theme was clicked in the current first step.
    /// </summary>
    int clickedThemeId = -1;

    void SetMainThemeButtons(int levelId) {
        List<UIThemeBtn> themeButtons = new List<UIThemeBtn>();
        if (gameSettings.GameType == GameType.PlusMinus) {
            themeButtons.AddRange(themePlusAndMinusPanel.GetComponentsInChildren<UIThemeBtn>());
        } else {
            themeButtons.AddRange(themePlusMinusPanel.GetComponentsInChildren<UIThemeBtn>());
        }

        // Sort uses UIThemeBtn's own ordering; the loops below treat list positions as theme
        // positions.
        themeButtons.Sort();
        for (int i = 0; i < themeButtons.Count; i++) {
            themeButtons[i].GetComponent<Button>().interactable = !Singleton<Session>.I.IsGraduate;
            // Buttons up to and including levelId are drawn white and the rest grey; graduates get
            // no clickable buttons at all.
            UpdateColor(themeButtons[i], themeButtons[i].id <= levelId);
        }

        switch (gameSettings.GameType) {
            case GameType.PlusMinus:
                // PlusMinus unlocks one past MaxTopicId but never fewer than eight buttons, and
                // guests only the first four. Example: MaxTopicId 10 leaves positions 0 to 10
                // clickable; MaxTopicId 3 still leaves 0 to 7.
                var maxId = Singleton<Session>.I.MaxTopicId + 1;
                if (maxId < 8) {
                    maxId = 8;
                }

                if (Singleton<Session>.I.IsGuest) {
                    maxId = 4;
                }

                for (int i = maxId; i < themeButtons.Count; i++) {
                    themeButtons[i].GetComponent<Button>().interactable = false;
                }

                break;
            case GameType.Plus:
                // Plus and Minus lock every button after the position returned by
                // GameHelper.GetMaxHomeworkId.
                for (int i = GameHelper.GetMaxHomeworkId(Singleton<Session>.I.MaxHomeworkId) + 1; i < themeButtons.Count; i++) {
                    themeButtons[i].GetComponent<Button>().interactable = false;
                }

                break;
            case GameType.Minus:
                for (int i = GameHelper.GetMaxHomeworkId(Singleton<Session>.I.MaxHomeworkId) + 1; i < themeButtons.Count; i++) {
                    themeButtons[i].GetComponent<Button>().interactable = false;
                }

                break;
        }

        // Clamped to 0 to 24 for PlusMinus and 0 to 12 for other types.
        defaultThemeId = Mathf.Clamp(levelId, 0, gameSettings.GameType == GameType.PlusMinus ? 24 : 12);
    }

    /// <summary>
    /// ids[0] is the primary theme: buttons up to its id stay clickable for non-graduates, then all
    /// are greyed and each selected id is whitened by list position. The all-themes buttons appear
    /// only outside PlusMinus.
    /// </summary>
    void SetImprovedThemesButtons(int[] ids) {
        List<UIThemeBtn> themeButtons = new List<UIThemeBtn>();
        if (gameSettings.GameType == GameType.PlusMinus) {
            themeButtons.AddRange(themePlusAndMinusPanel.GetComponentsInChildren<UIThemeBtn>());
        } else {
            themeButtons.AddRange(themePlusMinusPanel.GetComponentsInChildren<UIThemeBtn>());
            ToggleAllThemesButtons(true);
        }

        themeButtons.Sort();
        foreach (var b in themeButtons) {
            b.GetComponent<Button>().interactable = b.id <= ids[0] && !Singleton<Session>.I.IsGraduate;
            b.GetComponent<Image>().color = Color.grey;
        }

        foreach (var id in ids) {
            themeButtons[id].GetComponent<Image>().color = Color.white;
        }
    }

    void SetGuessNumberThemesButtons(int[] ids) {
        // Unlike SetImprovedThemesButtons, selected buttons are matched by id rather than by list
        // position.
        List<UIThemeBtn> themeButtons = new List<UIThemeBtn>(themeGuessNumberPanel.GetComponentsInChildren<UIThemeBtn>());
        themeButtons.Sort();
        foreach (var b in themeButtons) {
            b.GetComponent<Image>().color = Color.grey;
            foreach(var id in ids) {
                if(b.id == id) {
                    b.GetComponent<Image>().color = Color.white;
                    break;
                }
            }
        }
    }

    void UpdateAllThemesBtn() {
        // Skipped on a null or empty list, since ThemeIds[0] is read below.
        if (gameSettings.ThemeIds == null || gameSettings.ThemeIds.Count == 0) {
            return;
        }

        var active = gameSettings.ThemeIds.Count == gameSettings.ThemeIds[0] + 1;
        UpdateArrayBtnColor(allThemesBtn, active);
    }

    void UpdateArrayBtnColor(Button[] btns, bool isActive) {
        foreach (var b in btns) {
            UpdateColor(b, isActive);
        }
    }

    void UpdateColor(Component b, bool isActive) {
        b.GetComponent<Image>().color = isActive
            ? Color.white
            : Color.grey;
    }

    /// <summary>
    /// Turns this object 180 degrees about Y: for one second, each frame eases the rotation toward
    /// the target by Time.deltaTime * 10, then snaps to it exactly.
    /// </summary>
    IEnumerator ActivateThemes() {
        float timer = 1;
        Quaternion final = transform.localRotation;
        final.eulerAngles += Vector3.up * 180;
        while (timer > 0) {
            timer -= Time.deltaTime;
            transform.localRotation = Quaternion.Slerp(transform.localRotation, final, Time.deltaTime * 10);
            yield return new WaitForEndOfFrame();
        }

        transform.localRotation = final;
    }

    /// <summary>
    /// Mirror of ActivateThemes, easing back to identity over one second and snapping at the end.
    /// </summary>
    IEnumerator DeactivateThemes() {
        float timer = 1;
        Quaternion final = Quaternion.identity;
        while (timer > 0) {
            timer -= Time.deltaTime;
            transform.localRotation = Quaternion.Slerp(transform.localRotation, final, Time.deltaTime * 10);
            yield return new WaitForEndOfFrame();
        }

        transform.localRotation = final;
    }

    void ToggleAllThemesButtons(bool val) {
        for (int i = 0; i < allThemesBtn.Length; i++) {
            allThemesBtn[i].gameObject.SetActive(val);
        }
    }
}
