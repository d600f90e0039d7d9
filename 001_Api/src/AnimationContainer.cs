/*
 * Serializable settings for one animation request: trigger and parameter ids, a delay, grip type
 * and optional callbacks.
 */
using System;

[Serializable]
public class AnimationContainer
{
    public int triggerId;
    public float fixedDelay = 0;
    public int paramId;
    public int paramIdValue;

    public bool showStaff = false;

    public int gripType;
    public ICallback callback;

    public Action callbackAction;
}
