/*
 * Runs a board where the player types an arithmetic example, watches it played on an abacus, then
 * types the answer. The input filters keep the example to allowed characters with at most one
 * operator, and the answer to digits. Submitting the example parses and validates it, then starts
 * the room's abacus animator, whose stepsProcessingEnd event opens the answer field. Submitting
 * the answer compares it with the stored exampleResult. A correct answer resets the board through
 * Init after a pause, and a wrong one resubmits the same example to replay it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using AR;
using RoomController = School.NewRoomController;

[RequireComponent(typeof(Collider))]
public class SchoolBoard : Clickable
{
    /// <summary>
    /// The only characters the answer filter keeps.
    /// </summary>
    public static string availableNumbers = "0123456789";
    /// <summary>
    /// Operators in index order; ParseExampleString maps index 0, 1 and 2 to Plus, Minus and
    /// Multiply, so reordering this string changes which operation is chosen.
    /// </summary>
    static string availableActions = "+-*";
    /// <summary>
    /// Ordered pool of second factors; SetMultiplicators unlocks a prefix of it, e.g. GetRange(0,
    /// 3) yields 2, 11 and 12.
    /// </summary>
    static ArrayList availableMultiplicators = new ArrayList() { 2, 11, 12, 5, 6, 7, 9, 8, 4, 3 };
    /// <summary>
    /// Characters the example field accepts, replaced by SetAllowedNumbers; the default allows no
    /// multiplication.
    /// </summary>
    string allowedChars = "01234+-";
    /// <summary>
    /// Boxed ints filled by SetMultiplicators; ParseExampleString checks the second factor against
    /// this list.
    /// </summary>
    ArrayList allowedMultiplicators = new ArrayList();
    public TextMeshProUGUI startText;
    public TextMeshProUGUI startGuestText;
    public TMP_InputField exampleField;
    public TMP_InputField resultField;
    public TextMeshProUGUI equalSignText;
    /// <summary>
    /// Expected answer, written by ParseExampleString when the example is submitted and read when
    /// the answer is submitted.
    /// </summary>
    private int exampleResult;
    /// <summary>
    /// Maximum digit count of the second operand for + and -, and of the first operand for *.
    /// </summary>
    int capacity = 1;
    public Color correctColor;
    public Color incorrectColor;
    public Color typingColor;

    /// <summary>
    /// Tracks whether FinishedAnimating is attached, so repeated enables or submits add the handler
    /// only once.
    /// </summary>
    bool animSubscribed = false;

    /// <summary>
    /// Resets the board to idle: the start text matching guest or not is shown, both fields are
    /// locked and emptied, the animator handler is detached and the multiplier list is rebuilt.
    /// </summary>
    public void Init()
    {
        if ((Singleton<Session>.I != null) && Singleton<Session>.I.IsGuest)
            startText.gameObject.SetActive(false);
        else
            startGuestText.gameObject.SetActive(false);
        exampleField.interactable = false;
        exampleField.readOnly = true;
        resultField.interactable = false;
        resultField.readOnly = true;
        // Detached here and attached again on the next Submit, so an animation ending while the
        // board is idle does not open the answer field.
        SubscribeToAnimation(false);
        SetMultiplicators();

        // Re-enables the collider and start text so the next click can begin a new example.
        ToggleBoardWork(true);
        equalSignText.gameObject.SetActive(false);
        SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.PreGame);

        if (Singleton<UIPrimeController>.I != null)
            Singleton<UIPrimeController>.I.schoolPanel.GoGeneric();
    }

    public void SetAllowedNumbers(string numbersStr, int capacity)
    {
        // Below MaxTopicId 53 the allowed set leaves out '*', so typing it brings up the
        // wrong-example popup.
        if (Singleton<Session>.I.MaxTopicId < 53)
            allowedChars = numbersStr + "+-";
        else
            allowedChars = numbersStr + availableActions;
        this.capacity = capacity;
    }

    private void Start()
    {
        exampleField.caretColor = typingColor;
        resultField.caretColor = typingColor;
        Init();
    }

    /// <summary>
    /// Rebuilds the text from allowed characters, keeping at most one operator, which may not come
    /// first; e.g. "+12-3+" becomes "12-3".
    /// </summary>
    public void OnExampleValueChanged(string val) {
        string cleanedString = string.Empty;
        for (int i = 0; i < val.Length; i++)
        {
            string currentChar = val[i].ToString();
            if (allowedChars.Contains(currentChar))
            {
                bool shouldAdd = true;
                if (availableActions.Contains(currentChar)) {
                    if (cleanedString.Length == 0)
                        shouldAdd = false;
                    else
                        for (int j = 0; j < availableActions.Length; j++)
                        {
                            if (cleanedString.Contains(availableActions[j].ToString()))
                            {
                                shouldAdd = false;
                                break;
                            }
                        }
                }
                if (shouldAdd)
                    cleanedString += currentChar;
            }
            else
                Singleton<PopupController>.I.Show(Session.GetLanguageString("wrong_school_example"));
        }
        exampleField.text = cleanedString;
    }

    /// <summary>
    /// Keeps only digits, so the answer never holds a sign or an operator.
    /// </summary>
    public void OnResultValueChange(string val) {
        string cleanedString = string.Empty;
        for (int i = 0; i < val.Length; i++) {
            string currentChar = val[i].ToString();
            if (availableNumbers.Contains(currentChar))
                cleanedString += currentChar;
        }
        resultField.text = cleanedString;
    }

    /// <summary>
    /// The callback gets true for a valid example or any non-empty answer and false for an empty
    /// answer; it is not called for an invalid example, which sends the player back to editing.
    /// </summary>
    public void Submit(TMP_InputField input, Action<bool> submitCallback = null)
    {
        // Re-attaches FinishedAnimating, which Init detached, so the end of the animation opens
        // the answer field.
        SubscribeToAnimation(true);

        if (input.Equals(exampleField)) {
            string examStr = exampleField.text.Trim();

            GameType gameType;
            int number0, number1;
            if (ParseExampleString(examStr, out gameType, out number0, out number1, out exampleResult))
            {
                input.interactable = false;
                input.readOnly = true;
                // Starts the abacus from the first operand; its stepsProcessingEnd event later
                // calls FinishedAnimating.
                Singleton<RoomController>.I.abacusAnimator.Init(number0, AbacusAnimationHelper.GetSteps(number0, number1, gameType));
                submitCallback?.Invoke(true);
            }
            else
                ReturnToEditing();
        }
        else if (input.Equals(resultField)) {
            string resultStr = resultField.text.Trim();
            if (resultStr.Length == 0) 
            {
                Singleton<PopupController>.I.Show(Session.GetLanguageString("empty_school_answer"));
                submitCallback?.Invoke(false);
                ActivateInput(resultField);
                return;
            }
            else
            {
                // resultStr holds only digits and is not empty; an answer too long for an int is wrong.
                if (int.TryParse(resultStr, out int result) && result == exampleResult)
                {
                    resultField.textComponent.color = correctColor;
                    // A correct answer resets the board after two seconds; a wrong one replays the
                    // same example.
                    StartCoroutine(EndExample());
                }
                else
                {
                    resultField.textComponent.color = incorrectColor;
                    StartCoroutine(RepeatExample());
                }
                submitCallback?.Invoke(true);
            }
        }
    }

    public void TypeResult()
    {
        Singleton<UIPrimeController>.I.schoolPanel.GoGame(resultField);
    }

    public void Answered(bool isCorrect)
    {
        resultField.textComponent.color = isCorrect ? correctColor : incorrectColor;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        SubscribeToAnimation(true);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        SubscribeToAnimation(false);
    }

    protected override void Clicked(Component[] components)
    {
        // Only a click whose first component is this board's transform starts input; the collider
        // is then disabled until Init runs again.
        if (components == null || components[0] != transform)
            return;
        ToggleBoardWork(false);
        ActivateInput(exampleField);
    }

    private void SubscribeToAnimation(bool enabled)
    {
        // Enabling when already subscribed adds nothing; disabling always removes the handler,
        // which does nothing if it was not attached.
        if (!enabled)
            Singleton<RoomController>.I.abacusAnimator.stepsProcessingEnd -= FinishedAnimating;
        else if (!animSubscribed)
            Singleton<RoomController>.I.abacusAnimator.stepsProcessingEnd += FinishedAnimating;
        animSubscribed = enabled;
    }

    /// <summary>
    /// True shows the idle start text and collider and hides the empty fields; false does the
    /// reverse, as when typing begins.
    /// </summary>
    private void ToggleBoardWork(bool isActivatable)
    {
        if ((Singleton<Session>.I != null) && Singleton<Session>.I.IsGuest)
            startGuestText.gameObject.SetActive(isActivatable);
        else
            startText.gameObject.SetActive(isActivatable);
        GetComponent<Collider>().enabled = isActivatable;
        exampleField.gameObject.SetActive(!isActivatable);
        exampleField.text = string.Empty;
        resultField.gameObject.SetActive(!isActivatable);
        resultField.text = string.Empty;
        // Clears the correct or incorrect tint left by a previous answer.
        resultField.textComponent.color = Color.black;
    }

    private void ReturnToEditing()
    {
        Singleton<PopupController>.I.Show(Session.GetLanguageString("wrong_school_example"));
        ToggleBoardWork(false);
        ActivateInput(exampleField);
    }

    /// <summary>
    /// Picks the first operator found in availableActions order, splits on every operator and
    /// requires exactly two non-empty parts; e.g. "12+3" gives Plus, 12, 3 and result 15. With no
    /// operator, indOfAct stays 0 but the split yields one part, so parsing fails.
    /// </summary>
    private bool ParseExampleString(string exampleStr, out GameType gameType, out int number0, out int number1, out int result)
    {
        int indOfAct = 0;
        for (var i = 0; i < availableActions.Length; i++)
        {
            if (exampleStr.Contains(availableActions[i].ToString()))
            {
                indOfAct = i;
                break;
            }
        }
        string[] numbers = exampleStr.Split(availableActions.ToCharArray());

        bool correct = numbers.Length == 2 && numbers[0].Length > 0 && numbers[1].Length > 0;

        gameType = GameType.Plus;
        result = 0;
        number0 = 0;
        number1 = 0;
        if (!correct)
            return false;

        int.TryParse(numbers[0], out number0);
        int.TryParse(numbers[1], out number1);

        switch (indOfAct)
        {
            case 0:
                {
                    gameType = GameType.Plus;
                    result = number0 + number1;
                    // Addition allows a first operand of up to four digits and subtraction up to
                    // six; both need a non-negative result and must pass
                    // SorobanUtility.CheckExample for the current topic, with subtraction passing
                    // the second operand negated.
                    correct = numbers[0].Length <= 4 && numbers[1].Length <= capacity && result >= 0 
                        && SorobanUtility.CheckExample(number0, number1, Singleton<Session>.I.MaxTopicId);
                    break;
                }
            case 1:
                {
                    gameType = GameType.Minus;
                    result = number0 - number1;
                    correct = numbers[0].Length <= 6 && numbers[1].Length <= capacity && result >= 0 
                        && SorobanUtility.CheckExample(number0, -number1, Singleton<Session>.I.MaxTopicId);
                    break;
                }
            case 2:
                {
                    gameType = GameType.Multiply;
                    result = number0 * number1;
                    // Multiplication limits the first factor to capacity digits and the second to
                    // the unlocked list; ArrayList.Contains compares the boxed int by value.
                    correct = numbers[0].Length <= capacity && this.allowedMultiplicators.Contains(number1);
                    break;
                }
        }
        return correct;
    }

    /// <summary>
    /// Guests get only the first factor, 2. Other players below topic 53 get none, so every
    /// multiplication fails. From 53 the new API unlocks MaxTopicId - 52 factors, e.g. topic 55
    /// gives 2, 11 and 12, while the old API converts the topic first.
    /// </summary>
    private void SetMultiplicators()
    {
        if (Singleton<Session>.I != null)
        {
            allowedMultiplicators?.Clear();

            if (Singleton<Session>.I.IsGuest)
                allowedMultiplicators.AddRange(availableMultiplicators.GetRange(0, 1));
            else
            {
                if (Singleton<Session>.I.MaxTopicId >= 53)
                {
                    if (Session.IsNewApi)
                        allowedMultiplicators.AddRange(availableMultiplicators.GetRange(0, Singleton<Session>.I.MaxTopicId - 52));
                    else
                        allowedMultiplicators.AddRange(availableMultiplicators.GetRange(0, Api.Types.AccessStatus.OldMultTopicToNormal(Singleton<Session>.I.MaxTopicId) + 1));
                }
            }
        }
    }

    /// <summary>
    /// Clears and tints the field, makes it editable and focused, and switches the panel and camera
    /// to the typing view.
    /// </summary>
    private void ActivateInput(TMP_InputField inputField)
    {
        inputField.text = string.Empty;
        inputField.textComponent.color = typingColor;
        inputField.interactable = true;
        inputField.readOnly = false;
        inputField.Select();
        inputField.ActivateInputField();
        Singleton<UIPrimeController>.I.schoolPanel.GoGame(inputField);
        SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.Settings);
    }

    /// <summary>
    /// Runs on the abacus animator's stepsProcessingEnd event and opens the answer field.
    /// </summary>
    private void FinishedAnimating()
    {
        equalSignText.gameObject.SetActive(true);
        ActivateInput(resultField);
    }

    private IEnumerator EndExample()
    {
        // Leaves the coloured answer visible for two seconds before the celebration and full
        // reset.
        yield return new WaitForSeconds(2f);
        Singleton<SorobanAnimator>.I.Happy(null);
        Init();
    }

    private IEnumerator RepeatExample()
    {
        yield return new WaitForSeconds(1f);
        // Едем камеру обратно
        SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.GameActionCloseView);
        yield return new WaitForSeconds(0.5f);
        // Resubmits the unchanged example text, which re-parses it and replays the abacus
        // animation before asking for the answer again.
        Submit(exampleField);
    }
}
