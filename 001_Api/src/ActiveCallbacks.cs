/*
 * Counts pending calls per CallbackAction, keeping the count in x and the time of the last Add in
 * y; the Start entry's time marks where the current window begins, and entries older than it are
 * treated as stale. Reset must run before anything else, because the dictionary starts empty and
 * reading a missing key throws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ActiveCallbacks {
    Dictionary<CallbackAction, Vector2> callbackActions = new Dictionary<CallbackAction, Vector2>();

    public Vector2 StartAction {
        get {
            return callbackActions[CallbackAction.Start];
        }
    }

    public void Reset() {
        var values = Enum.GetValues(typeof(CallbackAction));
        for (int i = 0; i < values.Length; i++) {
            callbackActions[(CallbackAction)values.GetValue(i)] = Vector2.zero;
        }
    }

    public bool IsNotEmpty() {
        var values = Enum.GetValues(typeof(CallbackAction));
        for (int i = 0; i < values.Length; i++) {
            var action = (CallbackAction)values.GetValue(i);
            // True as soon as one non-Start action was touched at or after Start's time and still
            // has a positive count.
            if (action != CallbackAction.Start && callbackActions[action].y >= callbackActions[CallbackAction.Start].y
                && (int)callbackActions[action].x > 0) {
                return true;
            }
        }

        return false;
    }

    public void Add(CallbackAction callbackAction) {
        Vector2 v = callbackActions[callbackAction];
        // A count left from before the current Start is stale and starts again from zero.
        v.Set((v.y < callbackActions[CallbackAction.Start].y ? 0 : v.x) + 1, Time.time);
        callbackActions[callbackAction] = v;
    }

    public bool Finish(CallbackAction callbackAction) {
        Vector2 v = callbackActions[callbackAction];
        // A stale entry is left alone and false is returned, so Finish never decrements a count
        // from an earlier window.
        if (v.y >= callbackActions[CallbackAction.Start].y) {
            v.x--;
            callbackActions[callbackAction] = v;
            return true;
        } 
        return false;
    }
}
