/*
 * Drives the puzzle scene: it fetches the student's current card, loads its picture, cuts it into
 * a 3 by 2 jigsaw and shows only the pieces the card marks as open. On the old API, a card id is
 * resolved through RequestCardInfo and then its icon texture. On the new API, the card's icons are
 * requested directly. Both paths end in UpdateJigsaw. RequestStat chains a request for all the
 * student's cards with one for the current card, collects them into stats and reports them through
 * a stored callback. Clicking the object toggles the camera between the puzzle view and the
 * previous view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Utils;

public class PuzzleManager : Singleton<PuzzleManager>
{
    public UIProfilePanel profilePanel;
    public GameObject warningPanel;
    public TextMeshProUGUI warningText;
    public ARManager arManager;
    
    public GameObject closeButton;
    public GameObject closeCanvas;
    public GameObject enableButton;
    public Jigsaw jigsaw;

    [Multiline] public string boldText;
    [Multiline] public string androidMarketLink;
    [Multiline] public string iOSMarketLink;

    public int puzzleLayer = 11;
    /// <summary>
    /// The card whose pieces are shown. It is set before the texture request so UpdateJigsaw reads
    /// its Puzzles.
    /// </summary>
    private CardResponse currentCard;
    private List<CardResponse> allCards = new List<CardResponse>();
    private List<CardResponse> stats = new List<CardResponse>();
    private Transform frame;
    private SceneCameraPlace prevCameraPlace;

    /// <summary>
    /// The card last drawn, compared by CurrentCardCallback to skip redrawing an unchanged card.
    /// </summary>
    CardResponse prevCard;

    /// <summary>
    /// Set by RequestStat. While non-null, CurrentCardCallback does not skip an unchanged card.
    /// </summary>
    Action<CardResponse[], bool> statCallback;

    public void LoadAnimation(int numericValue)
    {
        arManager.LoadAnimation(numericValue);
    }

    public void UpdatePuzzle()
    {
        Session.I?.RequestCurrentCard(CurrentCardCallback);
    }

    public void UpdatePuzzle(CardResponse card)
    {
        //new api
        if (Session.IsNewApi)
        {
            // New API cards are keyed by Id and carry their Icons, so no info request is needed.
            if (string.IsNullOrEmpty(card?.Id))
                return;
     
            currentCard = card;
            
            Session.I.RequestTexture(card.Icons, CardTextureCallback);
            return;
        }
        
        // Old API cards need only _id here; the full card with its icons comes back through
        // RequestCardInfo.
        if (string.IsNullOrEmpty(card?._id)) return;

        currentCard = card;
        
        //card request by id
        Session.I.RequestCardInfo(card._id, CardInfoCallback);
    }

    private void Generate(int width, int height)
    {
        jigsaw.Generate(width, height);
    }

    private void OnMouseUp()
    {
        // Clicks that land on UI, and clicks while in the overall game view, are ignored.
        if (EventSystem.current.IsPointerOverGameObject() || SceneCamera.Instance.CurrentCameraPlace == SceneCameraPlace.GameActionOverallView)
            return;

        if (SceneCamera.Instance.CurrentCameraPlace == SceneCameraPlace.Puzzle)
        {
            SceneCamera.Instance.SetCameraPlace(prevCameraPlace);
            closeButton.SetActive(true);
            SetActiveVuforiaButton(true);
        }
        else
        {
            // The current place is saved so the next click returns the camera there.
            prevCameraPlace = SceneCamera.Instance.CurrentCameraPlace;
            SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.Puzzle);
            closeButton.SetActive(false);
            SetActiveVuforiaButton(false);
        }
    }

    private void OpenCard(int[] puzzles)
    {
        if (puzzles == null)
            return;
        
        for (int i = 0; i < puzzles.Length; i++)
        {
            // Piece i is the jigsaw's i-th child. A zero entry hides that piece and any other
            // value shows it.
            var targetTransform = jigsaw.transform.GetChild(i);
            OpenHierarchy(targetTransform, puzzles[i] != 0);
        }
    }

    private void OpenHierarchy(Transform targetTransform, bool active)
    {
        foreach (var tr in targetTransform.GetComponentsInChildren<Transform>(true))
        {
            tr.gameObject.SetActive(active);
            // Every descendant, including inactive ones, is switched and moved to puzzleLayer.
            tr.gameObject.layer = puzzleLayer;
        }
    }

    private void UpdateJigsaw(Texture2D pic)
    {
        prevCard = currentCard;
        // The picture is stretched to the 3 by 2 grid before Generate builds the pieces; OpenCard
        // then shows or hides them.
        var width = 3;
        var height = 2;
        jigsaw.pic = pic.StretchToPuzzle(width, height);
        Generate(width, height);
        OpenCard(currentCard?.Puzzles);
    }

    public CardResponse GetCard(int numericValue)
    {
        // Only issued cards match. Find returns null when none has this ARCode.
        return allCards.Find(response => response.ARCode == numericValue && response.Issued);
    }

    public void OnExit()
    {
        GameHelper.SceneLoad("Soroban", OnLoaded);
    }

    public void SetActiveVuforiaButton(bool flag)
    {
        enableButton.SetActive(flag);
    }

    public void ToggleVuforia(bool flag)
    {
        UpdateWarning();
        warningPanel.SetActive(true);
    }

    void AllCardsStudentCallback(CardResponse[] cards)
    {
        if (cards != null && cards.Length != 0)
        {
            // A null or empty answer keeps the earlier list. Otherwise every returned card is
            // stored and added to stats with isOpen true.
            allCards = new List<CardResponse>(cards);
            UpdateStats(cards, true);
        }

        // The current card is requested even when no cards came back, so the chain still reaches
        // the step that reports the stats.
        Session.I.RequestCurrentCard(CurrentCardForStatsCallback);
    }

    void CardInfoCallback(CardResponse card)
    {
        Session.I.RequestTexture(card.icons, CardTextureCallback);
    }

    void CardTextureCallback(Texture2D texture2D)
    {
        UpdateJigsaw(texture2D);
    }

    /// <summary>
    /// Skips a card with the same _id and the same Puzzles sum as the last drawn one, unless a stat
    /// request is pending. For example, going from {1,0,0,0,0,0} to {1,1,0,0,0,0} raises the sum
    /// from 1 to 2, so the card is redrawn.
    /// </summary>
    void CurrentCardCallback(CardResponse card)
    {
        // No current card is ignored, as in UpdatePuzzle.
        if (card == null || prevCard != null && prevCard._id == card._id &&
            prevCard.puzzles.Sum() == (card.puzzles?.Sum() ?? 0)
            && statCallback == null)
            return;

        currentCard = card;
        UpdatePuzzle(card);
    }

    void OnLoaded(AsyncOperation param)
    {
        Session.I.OnMainSceneLoaded();
    }

    /// <summary>
    /// Website related stat. Playing the game will result in the same behaviour as before, however it will
    /// call back with the number of cards the student collected and how many open card of those.
    /// Beware, this will clear the previous results list
    /// </summary>
    /// <param name="callback">(stats, isStatsBeingUpdated)</param>
    public void RequestStat(Action<CardResponse[], bool> callback)
    {
        // The callback is kept for the whole chain: all cards, then the current card, then the
        // report from UpdateStats.
        statCallback = callback;
        stats.Clear();
        Session.I?.RequestAllCardsStudent(AllCardsStudentCallback);
    }

    void CardInfoForStatsCallback(CardResponse card)
    {
        // The current card is added with isOpen false, and this call reports the collected stats.
        UpdateStats(new[] {card}, false, true);
    }

    void CurrentCardForStatsCallback(CardResponse card)
    {
        if (string.IsNullOrEmpty(card?._id))
        {
            // Without a current card, the stats collected so far are still reported.
            UpdateStats(null, false, true);
            return;
        }

        Session.I.RequestCardInfo(card._id, CardInfoForStatsCallback);
    }

    void UpdateStats([CanBeNull] CardResponse[] cards, bool isOpen, bool callback = false)
    {
        // Null entries are dropped. A null array stays null and adds nothing.
        cards = cards?.Where(response => response != null).ToArray();

        if (stats == null)
        {
            stats = new List<CardResponse>();
        }

        if (cards != null)
        {
            foreach (var card in cards)
                card.isOpen = isOpen;

            stats.AddRange(cards);
        }

        if (callback)
            statCallback?.Invoke(stats.ToArray(), true);
    }
    
    
    private void Start()
    {
        profilePanel.SetUserName(Session.I?.UserName);
        SetActiveVuforiaButton(true);

        UIPrimeController.I?.GoLoadingPanel(false);
        // On the new API no card is requested here.
        if (Session.IsOldApi)
            UpdatePuzzle();
    }

    public void UpdateWarning()
    {
        // Markers in the localized hint are replaced: the title by a line break plus boldText, and
        // the platform names by the store link fields.
        var warning = Session.GetLanguageString("WOSHint")
            .Replace("World Of Soroban", "\n" + boldText)
            .Replace("Android", androidMarketLink)
            .Replace("iOS", iOSMarketLink);
        warningText.text = warning;
    }
}
