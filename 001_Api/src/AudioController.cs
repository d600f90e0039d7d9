/*
 * Plays spoken numbers, note clips and fixed sound effects through one AudioSource on a singleton
 * that survives scene loads. CreateAudioArray builds a clip for each number of a sequence ahead of
 * time; PlaySequenceItem later plays them by index and returns each clip's length. IsNote decides
 * whether a spoken number fits in its delay, using a threshold per digit count. Once any item
 * needs a note, every item other than the first is built as a note too, and the first may get a
 * longer allowance through GetTimeForFirstNumber. Volume and AType are read from SecurePlayerPrefs
 * in Start and written back on quit.
 */
using System.Linq;
using System.IO;
using Api.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioController : Singleton<AudioController>
{
    readonly float BeepVolume = 0.5f;
    AudioClip[] sequenceAudio;
    public AudioSource ASource { get; private set; }
    public bool AType { get; set; }

    /// <summary>
    /// Keeps only the first instance; any later copy destroys its GameObject before it can be kept
    /// across scenes.
    /// </summary>
    void Awake()
    {
        if (Singleton<AudioController>.CheckInstance())
        {
            if (Singleton<AudioController>.I != this)
            {
                Destroy(gameObject);
                return;
            }
        }
        DontDestroyOnLoad(this);
    }

    void Start()
    {
        // ASource stays null until this runs, so the Play methods need Start to have happened
        // first.
        ASource = GetComponent<AudioSource>();
        LoadAudioSettings();
    }

    void OnApplicationQuit()
    {
        SaveAudioSettings();
    }

    public void Stop()
    {
        ASource.Stop();
    }

    /// <summary>
    /// Works in two passes: the first stops at the first item that would be a note, and the second
    /// builds the clips. Only the first item can get a stretched delay, taken from
    /// GetTimeForFirstNumber when CheckNeedSound allows, with baseNumber set to OpnumStr's length
    /// minus 2. A null spoken clip falls back to the short beep.
    /// </summary>
    public void CreateAudioArray(int[] sequence, float delay, GameSettings gameSettings)
    {
        sequenceAudio = new AudioClip[sequence.Length];
        AudioClip pik = Resources.Load<AudioClip>(Path.Combine(Session.AUDIO_PATH, "pik"));
        bool anyNote = false;
        float currentDelay = delay;
        for (int i = 0; i < sequence.Length; i++)
        {
            currentDelay = delay;
            // Example: a first item of 45 with delay 0.5. Two digits give 1.2 seconds, and 0.5
            // does not exceed that, so the delay becomes 1.2. IsNote(45, 1.2) is then false, and
            // 45 is spoken.
            if (i == 0 && CheckNeedSound(sequence, gameSettings.OpnumStr.Length - 2, 0, null, delay) && GetTimeForFirstNumber(Mathf.Abs(sequence[i]), out float time, delay))
                currentDelay = time;
            anyNote = IsNote(sequence[i], currentDelay);
            if (anyNote)
                break;
        }
        for (int i = 0; i < sequence.Length; i++)
        {
            currentDelay = delay;
            if (i == 0 && CheckNeedSound(sequence, gameSettings.OpnumStr.Length - 2, 0, null, delay) && GetTimeForFirstNumber(Mathf.Abs(sequence[i]), out float time, delay))
                currentDelay = time;

            // A found note turns every item after the first into a note; the first is a note only
            // by its own test.
            if ((i != 0 && anyNote) || IsNote(sequence[i], currentDelay))
            {
                sequenceAudio[i] = SorobanUtility.Combine(SorobanUtility.NoteSequence(sequence[i]));
                continue;
            }
            sequenceAudio[i] = SorobanUtility.Combine(SorobanUtility.AudioSequence(sequence[i])) ?? pik;
        }
    }

    /// <summary>
    /// With needFix, the first operation's time is rewritten before both passes, so each pass reads
    /// the stretched delay.
    /// </summary>
    public void CreateAudioArray(Operation[] operations, bool needFix, int baseNumber, int? startNumber)
    {
        if (needFix)
            FixFirstNumber(ref operations);

        sequenceAudio = new AudioClip[operations.Length];
        AudioClip pik = Resources.Load<AudioClip>(Path.Combine(Session.AUDIO_PATH, "pik"));
        bool anyNote = false;

        for (int i = 0; i < operations.Length; i++)
        {
            var op = operations[i];
            int number = op.GetNumber();
            float delay = op.GetSeconds();
            anyNote = IsNote(number, delay);
            if (anyNote)
                break;
        }

        for(int i = 0; i < operations.Length; i++)
        {
            var op = operations[i];

            int number = op.GetNumber();
            float delay = op.GetSeconds();

            // Without the fix, a found note also makes the first item a note.
            if ((anyNote && (i > 0 || !needFix)) || IsNote(number, delay))
            {
                sequenceAudio[i] = SorobanUtility.Combine(SorobanUtility.NoteSequence(number));
                continue;
            }
            sequenceAudio[i] = SorobanUtility.Combine(SorobanUtility.AudioSequence(number)) ?? pik;
        }
    }

    /// <summary>
    /// Writes into the caller's array, so the changed time lasts beyond this call. The result is
    /// scaled by 1000, so 1.6 becomes 1600.
    /// </summary>
    void FixFirstNumber(ref Operation[] operations)
    {
        if (GetTimeForFirstNumber(Mathf.Abs(operations[0].GetNumber()), out float time, operations[0].GetSeconds()))
            operations[0].time = time * 1000;
    }

    public bool CheckNeedSound(Operation[] operations, int baseNumber, int startNumber)
    => CheckNeedSound(operations
        .Select(operation => operation.GetNumber()).ToArray(),
        baseNumber, startNumber,
        operations
        .Select(operation => operation.GetSeconds()).ToArray());

    /// <summary>
    /// Returns true at once for a positive baseNumber or startNumber, or when the items differ in
    /// digit count; otherwise it returns true only if no item after the first is a note. Example:
    /// for {12, 34, 56} with delay 1.0, all lengths match, IsNote(34, 1.0) is true, so the result
    /// is false.
    /// </summary>
    public bool CheckNeedSound(int[] numbers, int baseNumber, int startNumber, float[] delays, float delay = 0f)
    {
        if (baseNumber > 0 || startNumber > 0)
            return true;

        // numbers must be non-empty, because its first item sets the reference digit count.
        int length = Mathf.Abs(numbers[0]).ToString().Length;
        for (int i = 1; i < numbers.Length; i++)
        {
            int digitCount = Mathf.Abs(numbers[i]).ToString().Length;
            if (length != digitCount)
                return true;
        }

        bool noNotes = true;
        for (int i = 1; i < numbers.Length; i++)
        {
            if (IsNote(numbers[i], delays != null ? delays[i]: delay))
                noNotes = false;
        }

        return noNotes;
    }

    /// <summary>
    /// Returns false above 9999, for four digits in Polish, and when the given delay already
    /// exceeds the allowance. Example: 250 with delay 2.0 gets 1.6, and since 2.0 &gt; 1.6 the
    /// result is false, though time keeps 1.6.
    /// </summary>
    public bool GetTimeForFirstNumber(int number, out float time, float delay)
    {
        bool result = false;
        time = 0;

        if (number > 9999)
            return false;

        if (number > 999)
        {
            if (Session.Language != SystemLanguage.Polish)
            {
                time = 2.5f;
                result = true;
            }
        }
        else if (number > 99)
        {
            time = 1.6f;
            result = true;
        }
        else if (number > 9)
        {
            time = 1.2f;
            result = true;
        }
        else
        {
            time = 0.7f;
            result = true;
        }

        if (delay > time) result = false;

        return result;
    }
    /// <summary>
    /// True means a spoken clip won't fit, so the item plays as a note. AType forces this, as do
    /// five or more digits, or four digits in Polish. Otherwise the absolute value's digit count
    /// sets a threshold of 2.5, 1.6, 1.2 or 0.7, and a shorter delay gives a note. Example: 7 at
    /// 0.5 is a note, while 7 at 0.7 is spoken.
    /// </summary>
    public bool IsNote(int number, float delay)
    {
            bool result;
            if (AType || Mathf.Abs(number) > 9999)
                result = true;
            else if (Mathf.Abs(number) > 999)
                if (delay < 2.5f || Session.Language == SystemLanguage.Polish)
                    result = true;
                else
                    result = false;
            else if (Mathf.Abs(number) > 99)
                if (delay < 1.6f)
                    result = true;
                else
                    result = false;
            else if (Mathf.Abs(number) > 9)
                if (delay < 1.2f)
                    result = true;
                else
                    result = false;
            else if (delay < 0.7f)
                result = true;
            else
                result = false;

            return result;
    }
    /// <summary>
    /// Returns the clip length so the caller can wait before the next item; id must lie within the
    /// array CreateAudioArray built.
    /// </summary>
    public float PlaySequenceItem(int id)
    {
        if (sequenceAudio == null)
            return 0;

        ASource.clip = sequenceAudio[id];
        ASource.volume = 1;
        ASource.Play();
        return ASource.clip.length;
    }

    /// <summary>
    /// Each of these Play methods loads its clip from Resources, replaces the current clip and
    /// returns its length in seconds.
    /// </summary>
    public float PlayLongBeep()
    {
        AudioClip clip = Resources.Load<AudioClip>(Path.Combine(Session.AUDIO_PATH, "beep"));

        ASource.clip = clip;
        ASource.volume = BeepVolume;
        ASource.Play();

        return ASource.clip.length;
    }

    public float PlayShortBeep()
    {
        AudioClip clip = Resources.Load<AudioClip>(Path.Combine(Session.AUDIO_PATH, "pik"));
        ASource.clip = clip;
        ASource.volume = BeepVolume;
        ASource.Play();
        return ASource.clip.length;
    }

    public float PlayCorrectAnswer()
    {
        AudioClip clip = Resources.Load<AudioClip>(Path.Combine(Session.AUDIO_PATH, "right"));

        ASource.clip = clip;
        ASource.volume = 1.0f;
        ASource.Play();

        return ASource.clip.length;
    }

    public float PlayWrongAnswer()
    {
        AudioClip clip = Resources.Load<AudioClip>(Path.Combine(Session.AUDIO_PATH, "wrong"));

        ASource.clip = clip;
        ASource.volume = 1.0f;
        ASource.Play();

        return ASource.clip.length;
    }

    public float PlayDance(int id = 0)
    {
        AudioClip clip = Resources.Load<AudioClip>(Path.Combine(Session.AUDIO_PATH, "SorobanDance"));

        ASource.clip = clip;
        ASource.volume = 1;
        ASource.Play();

        return ASource.clip.length;
    }

    /// <summary>
    /// PlayOneShot leaves ASource.clip untouched and can overlap a playing clip. The clip is looked
    /// up under AUDIO_PATH, the language name and Multiply, as "x" followed by the factor.
    /// </summary>
    public float PlayMultiplyHelp(int factor)
    {
        AudioClip clip = Resources.Load<AudioClip>(Path.Combine(Path.Combine(Path.Combine(Session.AUDIO_PATH, Session.Language.ToString()), "Multiply"), "x" + factor));
        ASource.volume = 1;
        ASource.PlayOneShot(clip);

        return clip.length;
    }

    public void SetListener(bool isEnabled)
    {
        // Requires an AudioListener on the same GameObject.
        GetComponent<AudioListener>().enabled = isEnabled;
    }

    /// <summary>
    /// Guarded because ASource is null until Start has run.
    /// </summary>
    public void SaveAudioSettings()
    {
        if (ASource != null)
        {
            SecurePlayerPrefs.SetFloat("SoundVolume", ASource.volume);
            SecurePlayerPrefs.SetBool("AudioType", AType);
        }
    }

    void LoadAudioSettings()
    {
        ASource.volume = SecurePlayerPrefs.GetFloat("SoundVolume", 1);
        AType = SecurePlayerPrefs.GetBool("AudioType", false);
    }

    public void PlayNumber(int number)
    {
        AudioClip clip = SorobanUtility.Combine(SorobanUtility.AudioSequence(number));
        ASource.clip = clip;
        ASource.volume = 1.0f;
        ASource.Play();
    }
}
