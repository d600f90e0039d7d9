/*
 * Queues popup messages and shows them one at a time through a single coroutine. Show enqueues an
 * item and starts the coroutine only when none is running. For each item, the coroutine picks a
 * panel by the item's type value, keeps it visible for showTime, fades it over about half a
 * second, hides it and runs the item's callback, until the queue is empty. SkipMessage cuts the
 * current wait and fade short; SkipAll also drops the queued messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public struct PopupItem
{
    public PopupType type;
    public float showTime;
    public string text;
    public string[] buttons;
    public Action[] buttonsCallback;
    public Action callback;
    
    public PopupItem(string text, float showTime, PopupType type, string[] buttons, Action[] buttonsCallback)
    {
        this.text = text;
        this.showTime = showTime;
        this.type = type;
        this.buttons = buttons;
        this.buttonsCallback = buttonsCallback;
    }
}

public class PopupController : Singleton<PopupController>
{
    public Popup[] warningPanels;
    Queue<PopupItem> messageQueue = new Queue<PopupItem>();
    /// <summary>
    /// Non-null while the queue coroutine runs. It is reset to null at the end so the next Show
    /// starts a new one.
    /// </summary>
    Coroutine currentWarningCrt;

    bool skipCurrentMessage;
    bool skipAllMessage;
    
    public void Show(string text, float showTime = 1.5f, PopupType warningType = PopupType.Default, Action callback = null, string[] buttons = null,
        Action[] buttonsCallback = null)
    {
        // A new message cancels a pending SkipAll, so it is not dropped by an earlier request.
        skipAllMessage = false;

        // Each message keeps its own callback, run when that message closes.
        messageQueue.Enqueue(new PopupItem(text, showTime, warningType, buttons, buttonsCallback) { callback = callback });
        if (currentWarningCrt == null)
            currentWarningCrt = StartCoroutine(ShowWarningQueue());
    }

    public void SkipMessage()
    {
        skipCurrentMessage = true;
    }

    public void SkipAll()
    {
        skipAllMessage = true;
        SkipMessage();
    }

    private IEnumerator ShowWarningQueue()
    {
        while (messageQueue.Count > 0)
        {
            skipCurrentMessage = false;
            var content = messageQueue.Dequeue();
            // The enum value indexes warningPanels, so the array order must match PopupType.
            var id = (int) content.type;
            warningPanels[id].SetActive(true);
            warningPanels[id].ChangeTransparency(1);
            warningPanels[id].SetText(content.text);
            warningPanels[id].SetElement(content);

            var timer = content.showTime;
            while (timer > 0 && !skipCurrentMessage)
            {
                // Unscaled time keeps popups timing out even when Time.timeScale is zero.
                timer -= Time.unscaledDeltaTime;
                yield return new WaitForEndOfFrame();
            }

            timer = 0.5f;
            var alpha = 1f;
            while (timer > 0 && !skipCurrentMessage)
            {
                timer -= Time.unscaledDeltaTime;
                // Alpha drops one unit per second, so after the 0.5 s fade it is near 0.5; the
                // hard set to 0 below completes it.
                alpha -= Time.unscaledDeltaTime;
                warningPanels[id].ChangeTransparency(alpha);
                yield return new WaitForEndOfFrame();
            }

            // The queue is cleared only after the current message's fade. That message's callback
            // still runs, but the dropped messages' callbacks do not.
            if (skipAllMessage)
            {
                skipAllMessage = false;
                messageQueue.Clear();
            }

            warningPanels[id].ChangeTransparency(0);
            warningPanels[id].SetActive(false);

            content.callback?.Invoke();
        }

        currentWarningCrt = null;
    }
}
