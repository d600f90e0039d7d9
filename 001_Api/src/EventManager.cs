/*
 * Turns a screen position into UI focus: it raycasts through the stored event system, selects the
 * topmost hit and broadcasts every hit transform to OnFocusChange listeners. When nothing is hit
 * it falls back to the given component, or clears the selection and broadcasts null. Init must set
 * the event system before any click is handled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

[Serializable][CreateAssetMenu]
public class EventManager : ScriptableObject {
    public EventSystem MyEventSystem { get; private set; }
    [SerializeField]
    LayerMask worldLayerMask = 0;

    public LayerMask WorldLayerMask => worldLayerMask;

    //focus on transform
    public static event Action<Component[]> OnFocusChange;

    public void Init(EventSystem eventSystem) {
        MyEventSystem = eventSystem;
    }

    public void OnClick(Vector3 eventPosition, Component component = null) {
        var eventData = new PointerEventData(MyEventSystem) {
            position = eventPosition
        };

        var results = new List<RaycastResult>();
        MyEventSystem.RaycastAll(eventData, results);

        if (results.Count > 0) {
            // Results are ordered front to back, so index 0 is the topmost object and becomes the
            // selection.
            MyEventSystem.SetSelectedGameObject(results[0].gameObject);
            Component[] components = new Component[results.Count];
            for (int i = 0; i < results.Count; i++) {
                components[i] = results[i].gameObject.transform;
            }
         OnFocusChange?.Invoke(components);
        } else {
            // A component given by the caller stands in for the missed raycast and is broadcast as
            // the only focused transform.
            if (component) {
                MyEventSystem.SetSelectedGameObject(component.gameObject);
                OnFocusChange?.Invoke(new Component[] { component.transform });
            } else {
                MyEventSystem.SetSelectedGameObject(null);
                OnFocusChange?.Invoke(null);
            }
        }
    }
}
