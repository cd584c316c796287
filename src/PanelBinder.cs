using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Behavior that shows/hides panels when the user clicks on configured target objects.
/// Bindings mapping can be assigned in the Inspector (Panel Root -> Target Object).
/// One panel is open at a time: clicking a different target switches panels; clicking the same target hides it.
/// When no panel is open a default panel can be shown.
/// </summary>
[DisallowMultipleComponent]
public class PanelBinder : MonoBehaviour
{
    /// <summary>
    /// One entry per clickable object; the same Binding instance is stored for the target and every
    /// descendant, so reference equality with _current identifies "the same target clicked again".
    /// </summary>
    [Serializable]
    public class Binding
    {
        [Tooltip("Root GameObject des UI-Panels (wird an/aus geschaltet)")]
        public GameObject panelRoot;
        [Tooltip("Optionaler Content-Root innerhalb des Panels. Wenn gesetzt und 'Nur Content toggeln' aktiv ist, wird nur dieses Objekt an/aus geschaltet – der Panel-Root (z.B. Background/Headline) bleibt aktiv.")]
        public GameObject contentRoot;
        [Tooltip("Wenn aktiviert und 'contentRoot' gesetzt ist, wird nur 'contentRoot' an/aus geschaltet, nicht 'panelRoot'.")]
        public bool toggleContentOnly = false;
        [Tooltip("Ziel-Objekt in der Szene mit Collider (z.B. BoxCollider), das angeklickt werden kann")]
        public GameObject targetObject;
    }

    [Header("Einstellungen")]
    [Tooltip("Kamera für Raycasts. Wenn leer, wird Camera.main verwendet.")]
    public Camera raycastCamera;
    [Tooltip("LayerMask für Raycast in die Welt")]
    public LayerMask interactableLayers = ~0;
    [Tooltip("Maximale Distanz für Raycast")]
    public float maxDistance = 500f;
    [Tooltip("Maximale Bewegung (in Pixeln) zwischen Press und Release, damit es noch als Klick zählt")]
    public float clickDragThreshold = 15f;
    [Tooltip("Klicks über UI ignorieren (EventSystem)")]
    public bool ignoreClicksOverUI = true;
    [Tooltip("Zusätzliche Debug-Ausgaben")]
    public bool debug = false;

    [Header("Bindings")]
    [Tooltip("Liste aus PanelRoot <-> TargetObject Zuweisungen")]
    public List<Binding> bindings = new List<Binding>();

    [Header("Default Panel")]
    [Tooltip("Optional: Panel, das angezeigt wird, wenn kein Objekt ausgewählt ist (Default-Zustand)")]
    public GameObject defaultPanelRoot;
    [Tooltip("Wenn aktiviert, wird beim Start das Default-Panel angezeigt")]
    public bool showDefaultOnStart = true;

    // Runtime cache: transform -> binding (we map children as well)
    private readonly Dictionary<Transform, Binding> _targetLookup = new Dictionary<Transform, Binding>();
    /// <summary>
    /// Holds the only shown binding; null means nothing is selected and the default panel may be
    /// visible.
    /// </summary>
    private Binding _current = null;

    // Press-time cache to accept clicks that started over UI but released outside.
    private Transform _pressHitTransform = null;
    /// <summary>
    /// Set only by CachePressBinding; while non-null it overrides the raycast in
    /// ProcessClick(Vector2), and nothing in this class clears it after a click.
    /// </summary>
    private Binding _pressBinding = null;
    private Vector2 _pressScreenPos = Vector2.zero;

    // Registry of all PanelBinder instances (used by other components to avoid duplicating behavior)
    private static readonly List<PanelBinder> s_instances = new List<PanelBinder>();

    void Awake()
    {
        // Registered in Awake and removed in OnDestroy, so a binder that is disabled but not
        // destroyed still answers HasBindingForTransform.
        if (!s_instances.Contains(this)) s_instances.Add(this);

        // Resolved once here; a camera tagged main later is not picked up, and a null camera makes
        // ProcessClick(Vector2) and CachePressBinding return without doing anything.
        if (raycastCamera == null) raycastCamera = Camera.main;

        // Build lookup (and map child transforms)
        _targetLookup.Clear();
        // List order decides ownership: when two targets overlap in the hierarchy, the earlier
        // binding claims the shared transforms.
        foreach (var b in bindings)
        {
            if (b == null) continue;

            // Hide either only the content (child) or the whole panel depending on toggleContentOnly
            if (b.toggleContentOnly && b.contentRoot != null)
            {
                // Panels start hidden so that only a clicked binding or the default panel is
                // visible; with toggleContentOnly the panel root keeps its scene state.
                try { b.contentRoot.SetActive(false); } catch { }
            }
            else if (b.panelRoot != null)
            {
                try { b.panelRoot.SetActive(false); } catch { }
            }

            if (b.targetObject != null)
            {
                MapTransformAndChildren(b.targetObject.transform, b);
            }
            else
            {
                Debug.LogWarning($"PanelBinder: Binding has no targetObject assigned (panelRoot={(b.panelRoot != null ? b.panelRoot.name : "<null>")}).");
            }
        }

        // The fallback runs only when no binding mapped any transform, so a single valid manual
        // binding turns off door auto-registration.
        if (_targetLookup.Count == 0)
        {
            Debug.Log("PanelBinder: No target bindings registered.");

            // Fallback: auto-register any SlidingDoorController targets so doors work without manual binding.
            var doors = FindObjectsOfType<SlidingDoorController>();
            if (doors != null && doors.Length > 0)
            {
                Debug.Log($"PanelBinder: Auto-registering {doors.Length} SlidingDoorController(s) as bindings (fallback).");
                for (int i = 0; i < doors.Length; i++)
                {
                    var d = doors[i];
                    if (d == null) continue;
                    var go = d.gameObject;
                    // Auto-registered bindings have no panel, so Show only records them as
                    // current; a second click on the same door still toggles back to the default
                    // panel.
                    var b = new Binding { panelRoot = null, targetObject = go };
                    MapTransformAndChildren(go.transform, b);
                    Debug.Log($"PanelBinder: Auto-registered door '{go.name}' for SlidingDoorController '{d.name}'.");
                }
            }
        }
        else
        {
            // Log registered mappings for easier debugging
            foreach (var kv in _targetLookup)
            {
                Debug.Log($"PanelBinder: Registered binding for transform='{kv.Key.name}' -> panelRoot={(kv.Value.panelRoot != null ? kv.Value.panelRoot.name : "<null>")} targetObject={(kv.Value.targetObject != null ? kv.Value.targetObject.name : "<null>")}");
            }
        }

        // Runs after the loop above, so the default panel is shown once every bound panel has been
        // hidden.
        if (showDefaultOnStart)
        {
            ShowDefault();
        }
    }

    void OnDestroy()
    {
        s_instances.Remove(this);
    }

    /// <summary>
    /// Depth-first walk over the whole subtree. A transform that is already mapped is skipped but
    /// its children are still visited, so a nested target listed later keeps any descendants not
    /// claimed before it.
    /// </summary>
    void MapTransformAndChildren(Transform root, Binding b)
    {
        if (root == null || b == null) return;
        // avoid overwriting an existing mapping for the root (we want first binding to claim)
        if (!_targetLookup.ContainsKey(root))
        {
            _targetLookup.Add(root, b);
        }

        // map children as well so clicking child colliders also resolves to this binding,
        // but don't overwrite if a child was already claimed by another binding
        for (int i = 0; i < root.childCount; i++)
        {
            MapTransformAndChildren(root.GetChild(i), b);
        }
    }

    void OnEnable()
    {
        ClickInteractor.OnClick += OnGlobalClick;
    }

    void OnDisable()
    {
        ClickInteractor.OnClick -= OnGlobalClick;
    }

    void OnGlobalClick(ClickInteractor.ClickInfo info)
    {
        if (debug) Debug.Log($"PanelBinder: OnGlobalClick (hasHit={info.hasHit}, overUI={info.overUIOnRelease}, isTouch={info.isTouch}, pointer={info.pointerId})");

        // overUIOnRelease is checked here, not at press time, so a press over the UI that ends on
        // the scene still counts as a click.
        if (ignoreClicksOverUI && info.overUIOnRelease)
        {
            if (debug) Debug.Log("PanelBinder: Ignored click due to UI.");
            return;
        }

        // Delegate to existing logic.
        ProcessClick(info);
    }

    bool IsPointerOverUI(int fingerId = -1)
    {
        if (!ignoreClicksOverUI) return false;
        var es = EventSystem.current;
        if (es == null) return false;
        // Touch needs the finger id; the parameterless overload only checks the mouse pointer.
        if (fingerId >= 0)
        {
            // Works on mobile touch pointer IDs
            return es.IsPointerOverGameObject(fingerId);
        }
        else
        {
            return es.IsPointerOverGameObject();
        }
    }

    // Cache press state before UI can consume the release. Call this when press begins.
    void CachePressBinding(Vector2 screenPos)
    {
        _pressScreenPos = screenPos;
        _pressHitTransform = null;
        _pressBinding = null;

        if (raycastCamera == null) return;
        Ray ray = raycastCamera.ScreenPointToRay(screenPos);
        // Triggers are included so trigger-only volumes can serve as click targets.
        if (Physics.Raycast(ray, out RaycastHit hit, maxDistance, interactableLayers, QueryTriggerInteraction.Collide))
        {
            _pressHitTransform = hit.collider.transform;
            _pressBinding = ResolveBindingFromHit(_pressHitTransform);
            if (_pressBinding != null)
            {
                Debug.Log($"PanelBinder: Cached press binding at {screenPos} for transform='{_pressHitTransform.name}' -> panelRoot={(_pressBinding.panelRoot != null ? _pressBinding.panelRoot.name : "<null>")} targetObject={(_pressBinding.targetObject != null ? _pressBinding.targetObject.name : "<null>")}");
            }
        }
    }

    void ProcessClick(Vector2 screenPos)
    {
        if (raycastCamera == null) return;

        Debug.Log($"PanelBinder: ProcessClick called with screenPos={screenPos} using camera={(raycastCamera != null ? raycastCamera.name : "<null>")}");

        // If we have a cached binding from the press (started over UI), use that instead of doing a new raycast.
        if (_pressBinding != null)
        {
            Debug.Log($"PanelBinder: Using cached press binding for transform='{_pressHitTransform?.name}'");
            // Toggle: clicking the shown target again closes it and brings back the default panel.
            if (_pressBinding == _current)
            {
                Debug.Log("PanelBinder: Same cached binding clicked again -> Hiding current panel (toggle off).");
                HideCurrent(true);
                return;
            }

            // Normal: hide current and show cached binding
            HideCurrent(false);
            Debug.Log($"PanelBinder: Showing panel (cached). panelRoot={(_pressBinding.panelRoot != null ? _pressBinding.panelRoot.name : "<null>")}, targetObject={(_pressBinding.targetObject != null ? _pressBinding.targetObject.name : "<null>")}");
            Show(_pressBinding);
            return;
        }

        Ray ray = raycastCamera.ScreenPointToRay(screenPos);
        if (Physics.Raycast(ray, out RaycastHit hit, maxDistance, interactableLayers, QueryTriggerInteraction.Collide))
        {
            // Log hit details
            Collider c = hit.collider;
            Debug.Log($"PanelBinder: Raycast hit collider='{c.name}', gameObject='{c.gameObject.name}', transform='{c.transform.name}', layer={c.gameObject.layer}, isTrigger={c.isTrigger}, point={hit.point}, distance={hit.distance}");

            // The collider may sit on a child; resolution walks up to the nearest mapped ancestor.
            Binding b = ResolveBindingFromHit(hit.collider.transform);
            if (b != null)
            {
                // If clicking the same binding -> close
                if (b == _current)
                {
                    Debug.Log("PanelBinder: Same binding clicked again -> Hiding current panel (toggle off).");
                    HideCurrent(true);
                    return;
                }
                HideCurrent(false);
                Debug.Log($"PanelBinder: Showing panel for binding. panelRoot={(b.panelRoot != null ? b.panelRoot.name : "<null>")}, targetObject={(b.targetObject != null ? b.targetObject.name : "<null>")}");
                Show(b);
            }
            else
            {
                // A hit on something unbound counts as a click on empty space and closes the
                // current panel.
                Debug.Log("PanelBinder: Raycast hit has no panel binding. Hiding current panel if any.");
                HideCurrent(true);
            }
        }
        else
        {
            Debug.Log("PanelBinder: Raycast hit nothing. Hiding current if any.");
            HideCurrent(true);
        }
    }

    // Overload for ClickInfo events.
    void ProcessClick(ClickInteractor.ClickInfo info)
    {
        // If raycast missed -> hide
        if (!info.hasHit)
        {
            if (debug) Debug.Log("PanelBinder: No hit -> HideCurrent()");
            HideCurrent(true);
            return;
        }
        Transform hitT = info.hit.collider != null ? info.hit.collider.transform : null;
        if (hitT == null)
        {
            if (debug) Debug.Log("PanelBinder: Hit without collider transform -> HideCurrent()");
            HideCurrent(true);
            return;
        }

        // Uses the hit from ClickInteractor and does no raycast here, so this binder's
        // raycastCamera, interactableLayers and maxDistance do not filter these clicks.
        Binding b = ResolveBindingFromHit(hitT);
        if (b != null)
        {
            // Toggle same binding
            if (b == _current)
            {
                if (debug) Debug.Log("PanelBinder: Same binding clicked again -> HideCurrent() (toggle off)");
                HideCurrent(true);
                return;
            }

            HideCurrent(false);
            if (debug) Debug.Log($"PanelBinder: Show panel for hit '{hitT.name}' -> panelRoot={(b.panelRoot != null ? b.panelRoot.name : "<null>")}");
            Show(b);
        }
        else
        {
            if (debug) Debug.Log("PanelBinder: No binding for hit -> HideCurrent()");
            HideCurrent(true);
        }
    }

    // Walks up parents until a bound transform is found.
    Binding ResolveBindingFromHit(Transform hit)
    {
        if (hit == null) return null;
        Transform t = hit;
        while (t != null)
        {
            if (_targetLookup.TryGetValue(t, out var b))
                return b;
            t = t.parent;
        }
        return null;
    }

    /// <summary>
    /// Hides the default panel first, so at most one of default and bound panel is active after a
    /// successful Show.
    /// </summary>
    void Show(Binding b)
    {
        if (b == null) return;

        if (defaultPanelRoot != null)
        {
            try { defaultPanelRoot.SetActive(false); } catch { }
        }

        // If configured to toggle only the content child, keep the panel root active so layout/positioning from the panel (e.g. headline)
        // remains intact and only the content area shows/hides.
        if (b.toggleContentOnly && b.contentRoot != null)
        {
            // The panel root is activated as well, since it may have been turned off in the scene
            // and the content would stay invisible under an inactive parent.
            if (b.panelRoot != null)
            {
                try { b.panelRoot.SetActive(true); } catch { }
            }
            try { b.contentRoot.SetActive(true); } catch { }
        }
        else
        {
            if (b.panelRoot != null)
            {
                try { b.panelRoot.SetActive(true); } catch { }
            }
        }

        _current = b;
    }

    void HideCurrent(bool showDefaultAfter)
    {
        if (_current != null)
        {
            // Must use the same branch as Show and Awake, or a content-only binding would hide its
            // whole panel root.
            if (_current.toggleContentOnly && _current.contentRoot != null)
            {
                try { _current.contentRoot.SetActive(false); } catch { }
            }
            else if (_current.panelRoot != null)
            {
                try { _current.panelRoot.SetActive(false); } catch { }
            }
        }
        // Cleared even when nothing was shown, so callers can call this without checking.
        _current = null;
        if (showDefaultAfter)
        {
            ShowDefault();
        }
    }

    void ShowDefault()
    {
        if (defaultPanelRoot != null)
        {
            try { defaultPanelRoot.SetActive(true); } catch { }
        }
    }

    // Query to check whether a transform (or any of its parents) has a binding managed by some PanelBinder.
    public static bool HasBindingForTransform(Transform t)
    {
        if (t == null) return false;
        for (int i = 0; i < s_instances.Count; i++)
        {
            var pb = s_instances[i];
            if (pb == null) continue;
            if (pb.HasBindingInstance(t)) return true;
        }
        return false;
    }

    // Instance-level resolver (non-static) that checks whether this binder has a binding for the transform (resolves hits/parents).
    bool HasBindingInstance(Transform t)
    {
        var b = ResolveBindingFromHit(t);
        return b != null;
    }
}
