// Stand-in for the Unity engine: the UI event system (UnityEngine.EventSystems).
// There is no pointer over the UI here: the console clicks and types into UI components directly (see
// IConsoleControl), so UI raycasts find nothing and IsPointerOverGameObject is false. Nothing here reads the
// selection (there is no keyboard navigation), so selecting does nothing.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem)
        {
        }

        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class StandaloneInputModule : MonoBehaviour
    {
    }

    public class EventSystem : MonoBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();

        public static EventSystem current
        {
            get
            {
                systems.RemoveAll(s => s == null);
                return systems.Count > 0 ? systems[0] : null;
            }
        }

        void OnEnable()
        {
            if (!systems.Contains(this))
                systems.Add(this);
        }

        void OnDisable()
        {
            systems.Remove(this);
        }

        public void SetSelectedGameObject(GameObject selected)
        {
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
        }

        public bool IsPointerOverGameObject()
        {
            return false;
        }
    }
}
