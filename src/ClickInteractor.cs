using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Detects clicks and taps on the scene: a mouse press (pointer id -1) or the first touch (its
/// fingerId) released within clickDragThreshold pixels of where it began raycasts from the release
/// point and raises OnClick. A longer drag raises nothing.
/// </summary>
public class ClickInteractor : MonoBehaviour
{
    public struct ClickInfo
    {
        public bool hasHit;
        public RaycastHit hit;
        public bool overUIOnRelease;
        public bool isTouch;
        public int pointerId;
    }

    public static event Action<ClickInfo> OnClick;

    [Header("Einstellungen")]
    [Tooltip("Camera for raycasts. Camera.main when empty.")]
    public Camera raycastCamera;
    [Tooltip("Layers the raycast can hit")]
    public LayerMask interactableLayers = ~0;
    [Tooltip("Maximum raycast distance")]
    public float maxDistance = 500f;
    [Tooltip("Maximum movement in pixels between press and release that still counts as a click")]
    public float clickDragThreshold = 15f;

    bool _mousePressed;
    Vector2 _mousePressPos;
    // fingerId of the touch being followed; -1 while there is none.
    int _touchId = -1;
    Vector2 _touchPressPos;

    void Awake()
    {
        if (raycastCamera == null) raycastCamera = Camera.main;
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            _mousePressed = true;
            _mousePressPos = Input.mousePosition;
        }
        if (Input.GetMouseButtonUp(0) && _mousePressed)
        {
            _mousePressed = false;
            Release(_mousePressPos, Input.mousePosition, false, -1);
        }

        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began)
            {
                _touchId = touch.fingerId;
                _touchPressPos = touch.position;
            }
            else if (touch.phase == TouchPhase.Ended && touch.fingerId == _touchId)
            {
                _touchId = -1;
                Release(_touchPressPos, touch.position, true, touch.fingerId);
            }
        }
    }

    void Release(Vector2 pressPos, Vector2 releasePos, bool isTouch, int pointerId)
    {
        if ((releasePos - pressPos).magnitude > clickDragThreshold) return;

        var info = new ClickInfo { isTouch = isTouch, pointerId = pointerId };
        var es = EventSystem.current;
        info.overUIOnRelease = es != null && (isTouch ? es.IsPointerOverGameObject(pointerId) : es.IsPointerOverGameObject());
        if (raycastCamera != null)
        {
            // Triggers are included, as in PanelBinder, so trigger-only volumes can be clicked.
            Ray ray = raycastCamera.ScreenPointToRay(releasePos);
            info.hasHit = Physics.Raycast(ray, out info.hit, maxDistance, interactableLayers, QueryTriggerInteraction.Collide);
        }
        OnClick?.Invoke(info);
    }
}
