/*
 * Runs a homework session in the school scene. Init restores the saved progress and moves the
 * camera, and the camera callback then asks the homework for a sequence. The ReadyNewSteadyGo
 * coroutine counts down with beeps and shows each operation for its time, or, for multiplication,
 * animates the factor on the abacus, before opening input. OnSubmit scores the answer, adjusts the
 * total clock and plays the animator's reaction. AnimationProcessing then saves the result, offers
 * one retry, loads the next sequence or, when playtime has run out, writes every result. Update
 * drives the per-item countdown and the total clock, and the static mode decides whether anything
 * happens at all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AR.Utils;
using Api;
using Api.Types;
using Newtonsoft.Json;
using Saves;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace School
{
    internal class NewRoomController : Singleton<NewRoomController>, ISubmitAcceptor
    {
        public Camera mainCamera;
        public Camera abacusCamera;
        public Camera abacusMultCamera;
        
        public GameObject anotherTryPanel;

        /// <summary>
        /// Static, so it outlives scene reloads; OnExit resets it to Default, and Init copies
        /// testMode into it when there is no session.
        /// </summary>
        public static Mode mode;
        public Mode testMode;

        public SchoolType[] schoolTypes;
        public AbacusController abacus;
        // The board's examples are played on the room's abacus (SchoolBoard's RoomController).
        public AbacusController abacusAnimator => abacus;
        public GameObject submitButton;
        public GameObject multipleHelpButton;

        /// <summary>
        /// The per-item countdown: the running flag, seconds elapsed and its length, set by
        /// StartTimer and stopped by TimerEnd.
        /// </summary>
        private bool _startTimer;
        private float _seqTimer;
        private float _currentTimer;
        private GameSequence _currentSeq;
        private GameSequence _requestedSeq;

        /// <summary>
        /// Seconds spent on the current sequence, reset by ShowNextSequence and stored in each
        /// HomeworkResult.
        /// </summary>
        private float _timer;
        /// <summary>
        /// The value of _allTimer at the final go beep, used by AnotherTry to rewind the clock.
        /// </summary>
        private float _startSeqTimer;
        /// <summary>
        /// Total homework time, checked against playtime, restored from the save and stored with
        /// every backup.
        /// </summary>
        private float _allTimer;
        /// <summary>
        /// Set once the total time passes playtime; the session ends after the current answer is
        /// processed, not at once.
        /// </summary>
        private bool _needClose;
        /// <summary>
        /// True while the current sequence still allows a second attempt; AnimationProcessing
        /// clears it when it offers the retry panel.
        /// </summary>
        private bool _needAnotherTry;
        /// <summary>
        /// The expected answer: the sum of shown numbers, or the multiplication product; used for
        /// wrong-answer painting and handed to the numpad.
        /// </summary>
        private int _result;


        private bool _repeatNeed;

        private static bool Eabacus => HomeworkApi.currentHomework.eabacus;
        private static bool Inline => HomeworkApi.currentHomework.inline;
        private int _currentIndex;
        /// <summary>
        /// ApplySave may assign the save's own list here, and then added results go straight into
        /// currentSave.last_homework_result.
        /// </summary>
        public List<HomeworkResult> homeworkResults = new List<HomeworkResult>();

        BoardController boardCtrl;

        private GameType homeworkType => HomeworkApi.currentHomework.HomeworkType;

        public bool onStartupInit = true;
        public UINumpadInput numpadInput;

        public TMP_InputField displayInput;
        /// <summary>
        /// Starts paused, so the total clock runs only between the go beep and the end of display
        /// or submit.
        /// </summary>
        bool _pauseTimer = true;
        private float _currentDelay;
        /// <summary>
        /// Counts consecutive correct answers; every fifth one plays the dance instead of the happy
        /// animation.
        /// </summary>
        int winStreak = 0;
        GameObject FeedbackButton => Singleton<UISchoolPanel>.I?.feedbackButton;

        public SceneCamera sceneCamera;
        /// <summary>
        /// A wrong first attempt is held here unsaved, and OnExit saves it if the session closes
        /// before a retry starts. The next sequence start sets resultSaved back to true, so a retry
        /// or skip drops it.
        /// </summary>
        private HomeworkResult lastResult;
        private bool resultSaved = true;

        /// <summary>
        /// Does nothing outside homework mode. Enter submits only while the numpad is visible. The
        /// per-item countdown and the total clock advance separately, and both values are pushed to
        /// the abacus every frame.
        /// </summary>
        private void Update()
        {
            if (mode == Mode.Default || HomeworkApi.currentHomework == null)
                return;
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                if (numpadInput.MyObject.activeSelf)
                {
                    numpadInput.OnSubmit();
                }
            }
            if (_startTimer)
            {
                _seqTimer += Time.deltaTime;
                // Passes the elapsed fraction, for example 1.5 of 3 seconds gives 0.5.
                abacus.SetSeqTimer(_seqTimer / _currentTimer);
                if (_seqTimer >= _currentTimer)
                {
                    TimerEnd();
                }
            }
            if (!_pauseTimer)
            {
                _timer += Time.deltaTime;
                _allTimer += Time.deltaTime;
                CheckHomeworkTimer();
            }

            abacus.SetTime(_allTimer, HomeworkApi.currentHomework.playtime);
            abacus.Pause(_pauseTimer);
        }
        /// <summary>
        /// Only raises the flag; AnimationProcessing acts on it after the current answer.
        /// </summary>
        private void CheckHomeworkTimer()
        {
            if (_allTimer > HomeworkApi.currentHomework.playtime)
                _needClose = true;
        }

        /// <summary>
        /// needDelay waits one second before the next sequence, and showGrandpaAnim controls the
        /// wrong-answer sound and the animator reaction. isSkip makes the result save right away.
        /// The fourth HomeworkResult argument is true only on a retried attempt that is not a skip.
        /// </summary>
        public void OnSubmit(bool needDelay, bool showGrandpaAnim = true, bool isSkip = false)
        {
            // For multiplication this stops the countdown and pauses the total clock.
            if (homeworkType == GameType.Mult)
            {
                TimerEnd();
            }
            submitButton.SetActive(false);
            abacus.SetRepeat(false);
            ShowNumpad(false);

            int result = GetCurrentNumber();

            HomeworkResult homeworkResult = new HomeworkResult(_currentSeq, result, _timer, !_needAnotherTry && !isSkip);

            Debug.Log($"Submit result: {result}. {homeworkResult.result}");
            boardCtrl.SetNumberString(result.ToString());
            if (homeworkResult.result)
            {
                winStreak++;
                if (homeworkType == GameType.Mult)
                {
                    // Correct answers change _allTimer by 10 seconds for multiplication, or by
                    // GetBonusTime of the last delay and operation count otherwise. The limit is
                    // then checked again, so this step alone can end the session.
                    _allTimer += 10;
                }
                else
                {
                    _allTimer += SorobanUtility.GetBonusTime(_currentDelay, _currentSeq.operations.Length);
                }
                CheckHomeworkTimer();
                boardCtrl.SetColor(Color.green);
                Singleton<AudioController>.I.PlayCorrectAnswer();
                if (_currentSeq.GetResult() == 0)
                {
                    abacus.PaintLastColumn(abacus.coloredMat);
                }
                else
                {
                    abacus.PaintNumber(false);
                }
            }
            else
            {
                winStreak = 0;
                // Once no retry is left, the board shows the correct result in place of the typed
                // one.
                if (!_needAnotherTry)
                {
                    boardCtrl.SetNumberString(_currentSeq.GetResult().ToString());
                }
                boardCtrl.SetColor(Color.red);
                if (showGrandpaAnim)
                {
                    Singleton<AudioController>.I.PlayWrongAnswer();
                }

                if (homeworkType != GameType.Mult)
                {
                    // With a retry still available, a non-zero abacus value is fixed and painted
                    // as an error, and a zero value paints the last column with the error
                    // material. On the final attempt PaintWrong gets both the expected and the
                    // given numbers.
                    if (_needAnotherTry)
                    {
                        if (abacus.currentNumber != 0)
                        {
                            abacus.Fix();
                            abacus.PaintNumber(true);
                        }
                        else
                        {
                            abacus.PaintLastColumn(abacus.errorMat);
                        }
                    }
                    else
                        abacus.PaintWrong(_currentSeq.GetResult(), result);
                }
                else
                {
                    abacus.PaintNumber(true);
                }

            }

            // The reaction plays only when an animator exists, animations are enabled and the
            // caller asked for it; Skip passes false. In that case the next step runs from the
            // animation's callback, so nothing continues until the animation ends.
            if (Singleton<SorobanAnimator>.I != null && Session.ShowAnimation && showGrandpaAnim)
            {
                mainCamera.gateFit = Camera.GateFitMode.Horizontal;
                mainCamera.sensorSize = new Vector2(36f, 24f);

                sceneCamera.SetSmoothCameraPlace(SceneCameraPlace.PreGame);
                abacus.ToggleControllable(false);
                if (homeworkResult.result)
                {
                    // For example the 5th, 10th and 15th correct answers in a row.
                    if (winStreak % 5 == 0)
                    {
                        var danceTime = Singleton<AudioController>.I.PlayDance(0);
                        Singleton<SorobanAnimator>.I.Dance(danceTime, () =>
                        {
                            AnimationProcessing(needDelay, homeworkResult, isSkip);
                        });
                    }
                    else
                    {
                        Singleton<SorobanAnimator>.I.Happy(() =>
                        {
                            AnimationProcessing(needDelay, homeworkResult, isSkip);
                        });
                    }
                }
                else
                {
                    Singleton<SorobanAnimator>.I.Angry(() =>
                    {
                        AnimationProcessing(needDelay, homeworkResult, isSkip);
                    });
                }
            }
            else
            {
                AnimationProcessing(needDelay, homeworkResult, isSkip);
            }
        }

        /// <summary>
        /// In homework mode a result is saved when it is correct, skipped or final; a first wrong
        /// attempt is held instead. A wrong answer with a retry left opens the another-try panel
        /// and stops here, and AnotherTry or Skip carries on later. Otherwise the retry is re-armed
        /// and the next sequence starts, or, once time is up, all results are written.
        /// </summary>
        private void AnimationProcessing(bool needDelay, HomeworkResult homeworkResult, bool isSkip)
        {
            if (mode == Mode.Homework)
            {
                if (homeworkResult.result || isSkip || !_needAnotherTry)
                {
                    resultSaved = true;
                    BackupHomework(homeworkResult);
                }
                else
                {
                    lastResult = homeworkResult;
                    resultSaved = false;
                }
            }
            if (!homeworkResult.result || _repeatNeed)
            {
                if (_needAnotherTry)
                {
                    _needAnotherTry = false;
                    anotherTryPanel.SetActive(true);
                    return;
                }
            }

            // Re-arms the retry so the next sequence again allows two attempts.
            _needAnotherTry = true;
            if (!_needClose)
            {
                _pauseTimer = true;
                if (needDelay)
                {
                    this.Invoke(() =>
                    {
                        ShowNextSequence();
                    }, 1);
                }
                else
                {
                    ShowNextSequence();
                }

            }
            else if (Session.I != null)
            {
                Singleton<UIPrimeController>.I.GoLoadingPanel(true);
                HomeworkApi.WriteResult(homeworkResults, (@base) =>
                {
                    Singleton<UIPrimeController>.I.GoLoadingPanel(false);
                    // An incomplete day returns to the main scene; a completed one opens the
                    // statistics panel after one second.
                    if (!HomeworkApi.CompleteDay)
                    {
                        //Homework wasn't completed
                        OnExit(false);
                    }
                    else
                    {
                        this.Invoke(() =>
                        {
                            Singleton<UIPrimeController>.I.GoSorobanNewStatPanel(true);
                        }, 1);
                    }
                });
            }
        }

        /// <summary>
        /// The result is added before the backup so the persisted list includes it; the backup also
        /// stores the homework id and the current total time.
        /// </summary>
        private void BackupHomework(HomeworkResult homeworkResult)
        {
            homeworkResults.Add(homeworkResult);
            HomeworkApi.BackupCurrentHomework(HomeworkApi.currentHomework.id, _allTimer, homeworkResults);
            HomeworkApi.CommitHomeworkGameSeq(_currentSeq, homeworkResult.result);
        }

        /// <summary>
        /// Reads the abacus for non-multiplication games when abacus input is on, and otherwise
        /// parses the text field, where empty or non-numeric text yields 0.
        /// </summary>
        private int GetCurrentNumber()
        {
            if (AppSettings.IsAbacusInput && homeworkType != GameType.Mult)
                return abacus.currentNumber;
            
            int.TryParse(displayInput.text, out int number);
            return number;
        }

        /// <summary>
        /// Rewinding to the go-time snapshot leaves the failed attempt's time uncounted; the same
        /// sequence is replayed with the repeat indicator on.
        /// </summary>
        public void AnotherTry()
        {
            _allTimer = _startSeqTimer;
            ShowNextSequence(_currentSeq);
            anotherTryPanel.SetActive(false);
        }

        /// <summary>
        /// Called from the another-try panel, after the retry has been used. The skipped result is
        /// saved at once, without a reaction animation, and play moves to the next sequence after a
        /// delay.
        /// </summary>
        public void Skip()
        {
            OnSubmit(true, false, true);
            abacus.ResetAbacus();
            anotherTryPanel.SetActive(false);
        }

        /// <summary>
        /// Saves any held first attempt, restores the default camera gate and sensor, leaves
        /// homework mode and loads the Soroban scene. The session gets goStandardGames once that
        /// scene has loaded.
        /// </summary>
        public void OnExit(bool goStandardGames = false)
        {
            if (mode == Mode.Homework && DisplayController.I != null)
            {
                DisplayController.I.board.inputField.gameObject.SetActive(false);
                DisplayController.I.board.numberText.gameObject.SetActive(false);
            }

            if (!resultSaved)
            {
                resultSaved = true;
                BackupHomework(lastResult);
            }

            mainCamera.gateFit = Camera.GateFitMode.Horizontal;
            mainCamera.sensorSize = new Vector2(36f, 24f);
            
            abacus.SetRepeat(false);
            mode = Mode.Default;
            Singleton<UIPrimeController>.I?.GoTimerPanel(false);
            GameHelper.SceneLoad("Soroban", operation =>
            {
                Session.I.OnMainSceneLoaded(goStandardGames);
            });
        }

        private void PaintCurrentSeq()
        {
            abacus.PaintWrong(_result, abacus.currentNumber);
        }

        /// <summary>
        /// UpdateMode runs first so the school objects match the static mode even when Init is left
        /// to a later call.
        /// </summary>
        private void Start()
        {
            UpdateMode();
            if (onStartupInit || Session.I == null)
            {
                Init();
            }
        }

        /// <summary>
        /// Without a session it takes testMode and test homework data. Default mode hides the timer
        /// and locks the abacus, while Homework mode restores the save and starts the camera move
        /// whose callback loads the first sequence. Any other mode throws.
        /// </summary>
        public void Init()
        {
            if (Session.I == null)
            {
                //if we call scene from editor
                mode = testMode;
                HomeworkApiTest.InitTest();
            }
            UpdateMode();
            ShowNumpad(false);

            if (multipleHelpButton != null)
            {
                multipleHelpButton.SetActive(mode == Mode.Homework && homeworkType == GameType.Mult);
            }
            switch (mode)
            {
                case Mode.Default:
                    abacus.HideTimer();
                    abacus.HideMode();
                    abacus.ToggleControllable(false);
                    break;
                case Mode.Homework:
                    Singleton<GameTypeIndicator>.I.PlaceIndicator(HomeworkApi.currentHomework.GetOldHomeworkType());
                    ApplySave();
                    abacus.SetMode(Eabacus);
                    Singleton<UISchoolPanel>.I?.gameObject?.SetActive(false);
                    FeedbackButton?.SetActive(false);
                    UIHint hint = FeedbackButton?.GetComponent<UIHint>();
                    if (hint != null)
                    {
                        hint.enabled = false;
                    }
                    abacus.ToggleControllable(false);
                    Singleton<DisplayController>.I.GoNumericGame();
                    if (homeworkType == GameType.Mult)
                    {
                        // Multiplication starts from the pre-game view and other types from the
                        // close view; both call CameraEndCallback when the move ends.
                        sceneCamera.SetCameraPlace(SceneCameraPlace.PreGame, CameraEndCallback);
                    }
                    else
                    {
                        sceneCamera.SetCameraPlace(SceneCameraPlace.GameActionCloseView, CameraEndCallback);
                    }
                    boardCtrl = Singleton<DisplayController>.I.board;
                    boardCtrl.DeactivateInput();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

        }

        /// <summary>
        /// Progress resumes only when the save belongs to this homework id; otherwise the results
        /// list is emptied and _allTimer keeps its current value.
        /// </summary>
        private void ApplySave()
        {
            SaveManager.InitSaveFile();
            var save = SaveManager.currentSave;
            homeworkResults?.Clear();
            if (save.last_homework_id == HomeworkApi.currentHomework.id)
            {
                _allTimer = save.last_homework_timer;
                homeworkResults = save.last_homework_result;
            }
        }

        private void CheckAnswer(bool obj)
        {
            bool isLastOperation = _currentIndex >= _currentSeq.operations.Length - 1;
            if (!Eabacus || homeworkType == GameType.Mult)
            {
                return;
            }
            if (!isLastOperation && !submitButton.activeSelf)
            {
                PaintCurrentSeq();
            }
            else
            {
                abacus.ClearPaint();
            }
        }

        /// <summary>
        /// Runs when the first camera move ends: it shows the timer panel and requests the first
        /// sequence.
        /// </summary>
        private void CameraEndCallback()
        {
            Singleton<UIPrimeController>.I?.GoTimerPanel(true);
            ShowNextSequence();
        }

        /// <summary>
        /// Resets every per-sequence timer and flag, then either fetches a new sequence, which
        /// re-arms the retry, or replays the given one with the repeat indicator. _requestedSeq is
        /// stored so a failed load can be retried the same way.
        /// </summary>
        private void ShowNextSequence(GameSequence seq = null)
        {
            
            if (homeworkType != GameType.Mult)
            {
                ShowInput(false);
            }
            _requestedSeq = seq;
            boardCtrl?.ResetColor();
            _pauseTimer = true;
            _timer = 0;
            _startTimer = false;
            _repeatNeed = false;
            SetDisplayString("");
            abacus.SetSeqTimer(0);

            if (seq == null)
            {
                _needAnotherTry = true;
                HomeworkApi.currentHomework.GetSequence(SequenceLoaded);
            }
            else
            {
                abacus.SetRepeat(true);
                SequenceLoaded(seq);
            }

        }

        /// <summary>
        /// With setInput false it shows the board's input and text objects and mirrors the text
        /// onto the abacus.
        /// </summary>
        private void SetDisplayString(string text, bool setInput = true)
        {
            if (setInput)
            {
                DisplayController.I.board.SetNumberString(text);
            }
            else
            {
                DisplayController.I.board.inputField.gameObject.SetActive(true);
                DisplayController.I.board.numberText.gameObject.SetActive(true);
                DisplayController.I.board.numberText.text = text;
                abacus.SetNumberString(text);
            }
        }

        private void SequenceLoaded(GameSequence sequence)
        {
            // Unity reports a destroyed component as null, so a callback that arrives after the
            // scene has unloaded stops here.
            if (this == null)
                return;

            // Editor runs without a session use a test sequence for non-multiplication games,
            // whatever was loaded.
            if (homeworkType != GameType.Mult && Session.I == null)
            {
                sequence = HomeworkApiTest.GetTestSeq();
            }
            // A missing sequence or operations list shows the offline panel and schedules a retry
            // instead of starting.
            if (IsNullSeq(sequence)) return;

            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                Debug.Log(sequence.GetResult());
            }

            // Cleared here because the coroutine accumulates into it.
            _result = 0;
            StartCoroutine(ReadyNewSteadyGo(sequence));
        }

        /// <summary>
        /// Sets up the voice-over, which stays silent for inline homework or when CheckNeedSound
        /// declines. Then waits 0.5 s, beeps, waits 1 s, resets the abacus, beeps, waits 1 s and
        /// gives a long beep that starts the total clock. For multiplication the clock keeps
        /// running until submit or the countdown ends.
        /// </summary>
        private IEnumerator ReadyNewSteadyGo(GameSequence newSequence)
        {
            resultSaved = true;
            FeedbackButton?.SetActive(false);
            int numberBase = HomeworkApi.currentHomework.@base;
            int startNumber = HomeworkApi.currentHomework.start_number ?? 0;
            Singleton<AudioController>.I.CreateAudioArray(newSequence.operations,
                !Inline && Singleton<AudioController>.I.CheckNeedSound(newSequence.operations, numberBase, startNumber), numberBase, startNumber);

            _currentSeq = newSequence;
            if (homeworkType == GameType.Mult)
            {
                ShowInput(true);
            }

            yield return new WaitForSeconds(0.5f);
            Singleton<AudioController>.I.PlayShortBeep();
            yield return new WaitForSeconds(1f);
            abacus.ResetAbacus();
            Singleton<AudioController>.I.PlayShortBeep();
            yield return new WaitForSeconds(1f);
            Singleton<AudioController>.I.PlayLongBeep();
            _pauseTimer = false;
            _startSeqTimer = _allTimer;
            Operation[] operations = _currentSeq.operations;
            // Inline homework shows the whole line once for the sequence's total time instead of
            // one step per operation.
            int length = Inline ? 1 : operations.Length;
            if (homeworkType != GameType.Mult)
            {
                for (int i = 0; i < length; i++)
                {
                    // Two equal numbers in a row get a 0.5 s blank between them, so the repeat is
                    // visible.
                    if (i != 0 && operations[i].GetNumber() == operations[i - 1].GetNumber())
                    {
                        SetDisplayString("");
                        yield return new WaitForSeconds(0.5f);
                    }
                    _currentIndex = i;
                    // The last value here is the delay OnSubmit passes to GetBonusTime.
                    _currentDelay = Inline ? _currentSeq.TotalTime : operations[i].GetSeconds();
                    StartTimer(_currentDelay);
                    string text = Inline ? _currentSeq.GetLine() : operations[i].operation;
                    SetDisplayString(text);
                    // Adds GetNumber of each shown operation, or the sequence result once when
                    // inline.
                    _result += Inline ? _currentSeq.GetResult() : operations[i].GetNumber(); 
                    if (!Inline)
                    {
                        Singleton<AudioController>.I.PlaySequenceItem(i);
                    }
                    yield return new WaitForSeconds(_currentDelay);
                }
                _pauseTimer = true;
                ShowInput(true);
                SetDisplayString("=");
                submitButton.SetActive(true);
                abacus.ToggleControllable(true);
            }
            else
            {
                // The countdown is four seconds per unit of homework width, so a width of 3 gives
                // 12 seconds.
                StartTimer(HomeworkApi.currentHomework.Width * 4);
                _result = _currentSeq.GetResult();
                abacus.AnimateNumber(_currentSeq.GetMultNumber());
                ShowNumpad(true);
                abacus.SetNumberString(string.Format("x {0}", _currentSeq.GetMultTwoNumber()));
            }
            FeedbackButton?.SetActive(true);
        }

        /// <summary>
        /// With abacus input on, the field is shown but not interactive; otherwise it is focused
        /// for typing.
        /// </summary>
        private void ShowNumpad(bool flag)
        {
            numpadInput?.gameObject.SetActive(flag);
            displayInput?.gameObject.SetActive(flag);
            if (flag && numpadInput != null && displayInput != null)
            {
                numpadInput?.Init(displayInput, this);
                if (!AppSettings.IsAbacusInput)
                {
                    displayInput.ActivateInputField();
                }
                else
                {
                    displayInput.interactable = false;
                }
            }
        }

        /// <summary>
        /// For non-multiplication games, true moves the camera to the abacus or shows the numpad
        /// and hides the other UI. False returns the camera to the close view, smoothly when
        /// animations are on, and restores the profile and homework panels. For multiplication it
        /// shows the abacus display and locks the abacus. It also toggles board input and hands the
        /// expected answer to the numpad.
        /// </summary>
        private void ShowInput(bool flag)
        {
            if (homeworkType != GameType.Mult)
            {
                abacus.SetDisplay(false);
                if (flag)
                {
                    if (AppSettings.IsAbacusInput)
                    {
                        sceneCamera.SetCameraForce(abacusCamera.transform);
                    }
                    else
                    {
                        ShowNumpad(true);
                    }
                }
                else
                {
                    if (Session.ShowAnimation)
                        sceneCamera.SetSmoothCameraPlace(SceneCameraPlace.GameActionCloseView);
                    else
                        sceneCamera.SetCameraPlaceForce(SceneCameraPlace.GameActionCloseView);
                }
                
                UpdateMode();
                if (flag)
                {
                    Singleton<UIPrimeController>.I?.UpdateActiveAll(false);
                }
                else
                {
                    Singleton<UIPrimeController>.I?.ShowProfilePanel(true);
                    Singleton<UIPrimeController>.I?.homeworkPanel.gameObject.SetActive(true);
                }
            }
            else
            {
                abacus.SetDisplay(true);
                abacus.ToggleControllable(false);
                if (flag)
                {
                    mainCamera.gateFit = Camera.GateFitMode.Horizontal;
                    // The wider 40.62 by 24 sensor is used only here; OnSubmit and OnExit restore
                    // 36 by 24.
                    mainCamera.sensorSize = new Vector2(40.62f, 24f);
                    sceneCamera.SetCameraForce(abacusMultCamera.transform);
                }
                if (boardCtrl != null)
                {
                    boardCtrl.ResetColor();
                    if (!AppSettings.IsAbacusInput)
                    {
                        if (flag)
                        {
                            boardCtrl.ActivateInput();
                        }
                        else
                        {
                            boardCtrl.DeactivateInput();
                        }
                    }
                }
                if (numpadInput != null)
                {
                    if (flag)
                    {
                        numpadInput.SetCorrectAnswer(_result);
                    }
                    else
                    {
                        numpadInput.gameObject.SetActive(false);
                    }
                }
            }
        }

        private void StartTimer(float seconds)
        {
            _seqTimer = 0;
            _startTimer = true;
            _currentTimer = seconds;
        }

        /// <summary>
        /// Each SchoolType's objects are active only when its mode equals the current static mode.
        /// </summary>
        private void UpdateMode()
        {
            foreach (SchoolType schoolType in schoolTypes)
            {
                schoolType.SetActive(schoolType.mode == mode);
            }
        }

        /// <summary>
        /// Only multiplication also pauses the total clock; other types pause it when display ends
        /// or the next sequence starts.
        /// </summary>
        private void TimerEnd()
        {
            _startTimer = false;
            if (homeworkType == GameType.Mult)
            {
                _pauseTimer = true;
            }
        }

        /// <summary>
        /// The parameterless submit, used by the Enter key, waits one second before the next
        /// sequence and plays the reaction.
        /// </summary>
        public void OnSubmit()
        {
            OnSubmit(true, true);
        }

        /// <summary>
        /// Ignored while audio is playing; before any sequence exists it uses the homework's
        /// allowed multiplier.
        /// </summary>
        public void OnHelp()
        {
            if (!Singleton<AudioController>.I.ASource.isPlaying)
            {
                int number = _currentSeq?.GetMultTwoNumber() ?? HomeworkApi.currentHomework.GetAllowedMultiplier();
                Singleton<AudioController>.I.PlayMultiplyHelp(number);
            }
        }

        private bool IsNullSeq(GameSequence sequence)
        {
            if (sequence == null || sequence.operations == null)
            {
                Singleton<UIPrimeController>.I?.GoOfflinePanel(true);
                Singleton<UIPrimeController>.I.offlinePanel.ChangePingText("error_request");
                Singleton<UIPrimeController>.I.offlinePanel.ShowExitButton();
                Debug.LogException(new Exception("CurrentSequenceResponse or operations == null"));
                // Retries after 3 s with the last requested sequence, so a replay stays a replay
                // and a null request fetches again.
                this.Invoke(() => { ShowNextSequence(_requestedSeq); }, 3f);
                return true;
            }
            Singleton<UIPrimeController>.I?.GoOfflinePanel(false);
            return false;
        }
    }

    /// <summary>
    /// Groups the scene objects that belong to one mode; UpdateMode toggles all of them together.
    /// </summary>
    [Serializable]
    internal class SchoolType
    {
        public Mode mode;
        public GameObject[] objects;

        public void SetActive(bool flag)
        {
            foreach (GameObject schoolObj in objects)
                schoolObj.SetActive(flag);
        }
    }
}
