/*
 * Picks one chat group out of a list, makes it the only active group (unless deactivateOthers is
 * off), then resets and starts the ChatSequenceController found under it. The list is either
 * filled by hand or rebuilt from the direct children of chatsParent on Awake and on every
 * OnEnable. Groups in persistentObjects are never collected or toggled. OnEnable chooses a group
 * with either a round-robin counter or the SelectionMode. Next, Previous and SetIndex let other
 * code switch groups later, and each of them also goes through ActivateChatAt.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DALDARIO.UI
 {
    /// <summary>
    /// Switches between multiple chat groups (e.g., 3 children of Chats) at Panel start.
    /// Optionally activates one and triggers its ChatSequenceController.
    /// Attach to the parent (e.g., Chats). Disable SwitchOnEnable if you want manual control.
    /// </summary>
    public class ChatGroupSwitcher : MonoBehaviour
    {
        /// <summary>
        /// Chooses how SelectAndActivate picks a group. OnEnable ignores this mode when
        /// roundRobinOnEnable is on and the list is not empty.
        /// </summary>
        public enum SelectionMode
        {
            ByIndex,
            Random,
            RoundRobin
        }

        /// <summary>
        /// When autoCollectChildren is on, AutoFillFromParent clears and rebuilds this list, so
        /// entries added by hand are lost.
        /// </summary>
        [Header("Chat-Gruppen")]
        [Tooltip("Liste der Chat-Gruppen (Root-GameObjects). Wenn leer und Auto Collect aktiv, werden direkte Kinder verwendet.")]
        public List<GameObject> chatGroups = new List<GameObject>();

        [Tooltip("Automatisch alle direkten Kinder des Parents als Chat-Gruppen einsammeln.")]
        public bool autoCollectChildren = true;

        [Tooltip("Nur Kinder einsammeln, die (irgendwo darunter) einen ChatSequenceController besitzen.")]
        public bool onlyChildrenWithSequenceController = true;

        /// <summary>
        /// Compared by reference. A match is left out of auto-collect and is never toggled by
        /// ActivateChatAt or DeactivateAll.
        /// </summary>
        [Tooltip("Diese Objekte werden niemals vom Switcher (de)aktiviert – z.B. Background, Headline.")]
        public List<GameObject> persistentObjects = new List<GameObject>();

        [Tooltip("Alle nicht ausgewählten Gruppen deaktivieren.")]
        public bool deactivateOthers = true;

        [Tooltip("Beim Aktivieren automatisch eine Gruppe wählen und umschalten.")]
        public bool switchOnEnable = true;

        /// <summary>
        /// Steps through groups on each enable. This uses the same counter as
        /// SelectionMode.RoundRobin.
        /// </summary>
        [Tooltip("Beim Aktivieren des Panels automatisch zur nächsten Gruppe im Kreis weiter schalten (überschreibt SelectionMode nur für OnEnable). Beim ersten Aktivieren startet Index 0.")]
        public bool roundRobinOnEnable = true;

        [Header("Startverhalten")]
        [Tooltip("Ausgewählte Gruppe nach dem Aktivieren automatisch starten (ChatSequenceController.StartSequence()).")]
        public bool startSelectedChat = true;

        [Tooltip("Vor dem Start die ausgewählte Gruppe zurücksetzen (alle Nachrichten verbergen).")]
        public bool resetBeforeStart = true;

        [Header("Container (optional)")]
        [Tooltip("Parent, der die Chat-Gruppen als Kinder enthält. Standard: dieses Transform.")]
        public Transform chatsParent;

        [Header("Auswahl")]
        [Tooltip("Wie die aktive Gruppe bestimmt wird.")]
        public SelectionMode selection = SelectionMode.ByIndex;

        [Tooltip("Index für SelectionMode = ByIndex.")]
        public int byIndex = 0;

        [Header("Debug")]
        public bool debugLogs = false;

        /// <summary>
        /// Starts at -1 so the first step lands on index 0. OnEnable and GetSelectedIndex both
        /// advance it, so mixing the two paths moves it further.
        /// </summary>
        int _lastRoundRobinIndex = -1;

        /// <summary>
        /// Runs in the editor when the component is added or reset: it points the parent at this
        /// transform, gathers groups and hides them all.
        /// </summary>
        void Reset()
        {
            chatsParent = transform;
            AutoFillFromParent();
            DeactivateAll();
        }

        void Awake()
        {
            if (chatsParent == null) chatsParent = transform;
            if (autoCollectChildren) AutoFillFromParent();
        }

        /// <summary>
        /// Gathers the groups again before choosing, so children added or removed while disabled
        /// are picked up.
        /// </summary>
        void OnEnable()
        {
            if (autoCollectChildren) AutoFillFromParent();

            if (switchOnEnable)
            {
                if (roundRobinOnEnable && chatGroups != null && chatGroups.Count > 0)
                {
                    // With 3 groups, the counter goes -1 → 0, then 1, 2, 0 on later enables.
                    _lastRoundRobinIndex = (_lastRoundRobinIndex + 1 + chatGroups.Count) % chatGroups.Count;
                    ActivateChatAt(_lastRoundRobinIndex);
                }
                else
                {
                    SelectAndActivate();
                }
            }
        }

        public void SelectAndActivate()
        {
            int idx = GetSelectedIndex();
            ActivateChatAt(idx);
        }

        /// <summary>
        /// Out-of-range indices are clamped rather than rejected, so SetIndex(10) with 3 groups
        /// shows index 2. An empty or null list does nothing.
        /// </summary>
        public void ActivateChatAt(int index)
        {
            if (chatGroups == null || chatGroups.Count == 0) return;

            index = Mathf.Clamp(index, 0, chatGroups.Count - 1);

            for (int i = 0; i < chatGroups.Count; i++)
            {
                var go = chatGroups[i];
                if (go == null) continue;

                // niemals persistente Objekte toggeln (z.B. Background/Headline)
                if (IsProtected(go))
                {
                    if (debugLogs) Debug.Log($"ChatGroupSwitcher: skip protected object '{go.name}' in toggle loop");
                    continue;
                }

                bool shouldBeActive = (i == index);
                // With deactivateOthers off, this loop changes nothing. Only the force-activate
                // step below then acts on the selected group.
                if (deactivateOthers && go.activeSelf != shouldBeActive)
                {
                    if (debugLogs) Debug.Log($"ChatGroupSwitcher: SetActive({shouldBeActive}) -> '{go.name}'");
                    go.SetActive(shouldBeActive);
                }
            }

            // sicherstellen, dass die ausgewählte Gruppe aktiv ist (falls deactivateOthers=false oder sie gerade inaktiv war)
            var selected = chatGroups[index];
            // Protected groups stay as they are even when they are selected, and so do null
            // entries.
            if (selected != null && !selected.activeSelf && !IsProtected(selected))
            {
                if (debugLogs) Debug.Log($"ChatGroupSwitcher: Force-activate selected '{selected.name}'");
                selected.SetActive(true);
            }

            if (selected != null)
            {
                // ResetAll runs before StartSequence, so the group plays from a hidden state. If
                // no controller is found, the group is only shown.
                if (resetBeforeStart || startSelectedChat)
                {
                    // Passing true also finds controllers on inactive objects, including the group
                    // root itself.
                    var sequence = selected.GetComponentInChildren<ChatSequenceController>(true);
                    if (sequence != null)
                    {
                        if (resetBeforeStart)
                            sequence.ResetAll();

                        if (startSelectedChat)
                            sequence.StartSequence();
                    }
                }
            }
        }

        public void Next()
        {
            if (chatGroups == null || chatGroups.Count == 0) return;
            // GetCurrentlyActiveIndex returns 0 when nothing is active, so Next then shows index
            // 1. With index 2 active out of 3, it wraps to 0.
            int next = (GetCurrentlyActiveIndex() + 1 + chatGroups.Count) % chatGroups.Count;
            ActivateChatAt(next);
        }

        public void Previous()
        {
            if (chatGroups == null || chatGroups.Count == 0) return;
            // Adding Count keeps the value non-negative: with index 0 active out of 3, (0 - 1 + 3)
            // % 3 gives 2.
            int prev = (GetCurrentlyActiveIndex() - 1 + chatGroups.Count) % chatGroups.Count;
            ActivateChatAt(prev);
        }

        /// <summary>
        /// Also switches the mode to ByIndex, so a later SelectAndActivate keeps this index.
        /// OnEnable still uses round-robin while roundRobinOnEnable is on.
        /// </summary>
        public void SetIndex(int index)
        {
            byIndex = index;
            selection = SelectionMode.ByIndex;
            ActivateChatAt(index);
        }

        /// <summary>
        /// Returns the first group that is active in the hierarchy. If none is active, or the list
        /// is empty, it returns 0.
        /// </summary>
        public int GetCurrentlyActiveIndex()
        {
            if (chatGroups == null || chatGroups.Count == 0) return 0;
            for (int i = 0; i < chatGroups.Count; i++)
            {
                var go = chatGroups[i];
                if (go != null && go.activeInHierarchy) return i;
            }
            return 0;
        }

        int GetSelectedIndex()
        {
            if (chatGroups == null || chatGroups.Count == 0) return 0;

            switch (selection)
            {
                case SelectionMode.Random:
                    // The integer overload excludes the upper bound, so this yields 0 to Count -
                    // 1.
                    return Random.Range(0, chatGroups.Count);
                case SelectionMode.RoundRobin:
                    _lastRoundRobinIndex = (_lastRoundRobinIndex + 1 + chatGroups.Count) % chatGroups.Count;
                    return _lastRoundRobinIndex;
                case SelectionMode.ByIndex:
                default:
                    return Mathf.Clamp(byIndex, 0, chatGroups.Count - 1);
            }
        }

        /// <summary>
        /// Only direct children are looked at. With onlyChildrenWithSequenceController on, a child
        /// counts if a controller sits on it or anywhere below it, even while inactive.
        /// </summary>
        void AutoFillFromParent()
        {
            // Without a parent, the existing list is left untouched instead of being cleared.
            if (chatsParent == null) return;

            chatGroups.Clear();
            for (int i = 0; i < chatsParent.childCount; i++)
            {
                var child = chatsParent.GetChild(i);
                if (child == null) continue;

                // niemals persistente Objekte wie Background/Headline in die Liste aufnehmen
                if (IsProtected(child.gameObject))
                {
                    if (debugLogs) Debug.Log($"ChatGroupSwitcher: skip protected child '{child.name}' in auto-collect");
                    continue;
                }

                if (!onlyChildrenWithSequenceController)
                {
                    chatGroups.Add(child.gameObject);
                    continue;
                }

                var hasSeq = child.GetComponentInChildren<ChatSequenceController>(true);
                if (hasSeq != null) chatGroups.Add(child.gameObject);
            }
        }

        /// <summary>
        /// Used only by Reset. Groups that are already inactive and protected ones are skipped.
        /// </summary>
        void DeactivateAll()
        {
            if (chatGroups == null) return;
            for (int i = 0; i < chatGroups.Count; i++)
            {
                var go = chatGroups[i];
                if (go != null && go.activeSelf)
                {
                    if (IsProtected(go)) continue;
                    if (debugLogs) Debug.Log($"ChatGroupSwitcher: DeactivateAll -> '{go.name}'");
                    go.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Linear search that skips null entries. It returns false for a null object or an empty
        /// protection list.
        /// </summary>
        bool IsProtected(GameObject go)
        {
            if (go == null) return false;
            if (persistentObjects == null || persistentObjects.Count == 0) return false;
            for (int i = 0; i < persistentObjects.Count; i++)
            {
                var p = persistentObjects[i];
                if (p == null) continue;
                if (go == p) return true; // referenzgleich
            }
            return false;
        }
    }
 }
