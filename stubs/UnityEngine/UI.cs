// A plain stand-in for the engine's UI, not the engine: events, a button, screen rects and an
// event system that tells whether a pointer is over the UI and clicks buttons.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        event UnityAction _calls;
        public void AddListener(UnityAction call) => _calls += call;
        public void RemoveListener(UnityAction call) => _calls -= call;
        public void Invoke() => _calls?.Invoke();
    }
}

namespace UnityEngine
{
    /// <summary>A screen area in pixels, x and y from the bottom left.</summary>
    public class RectTransform : Component
    {
        public Rect rect;
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }

        void OnEnable() => current = this;

        void OnDisable()
        {
            if (current == this) current = null;
        }

        public bool IsPointerOverGameObject() => OverUI(Input.mousePosition);

        /// <summary>The touch with this fingerId in the current frame.</summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            for (int i = 0; i < Input.touchCount; i++)
                if (Input.GetTouch(i).fingerId == pointerId) return OverUI(Input.GetTouch(i).position);
            return false;
        }

        static bool OverUI(Vector2 position)
        {
            foreach (var area in FindObjectsOfType<RectTransform>())
                if (area.rect.Contains(position)) return true;
            return false;
        }

        /// <summary>Clicks each active Button whose rect holds this frame's mouse release or touch end.</summary>
        void Update()
        {
            var releases = new List<Vector2>();
            if (Input.GetMouseButtonUp(0)) releases.Add(Input.mousePosition);
            for (int i = 0; i < Input.touchCount; i++)
                if (Input.GetTouch(i).phase == TouchPhase.Ended) releases.Add(Input.GetTouch(i).position);
            foreach (var button in FindObjectsOfType<Button>())
            {
                var area = button.GetComponent<RectTransform>();
                if (area != null && releases.Exists(area.rect.Contains)) button.onClick.Invoke();
            }
        }
    }
}
