/*
 * Reveals the message objects under a parent one by one in a coroutine, waiting between them
 * according to a list of delays. The message list is rebuilt from the direct children of
 * messagesParent on Awake and OnEnable, and SyncDelaysList keeps the delay list the same length as
 * the message list. StartSequence and ResetAll can be called from outside, as ChatGroupSwitcher
 * does. OnEnable skips its own reset and start whenever a ChatGroupSwitcher is found on this
 * object or a parent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DALDARIO.UI
 {
    /// <summary>
    /// Shows child GameObjects one after another with optional per-message delays.
    /// Attach this to a parent (e.g., Chat1, Chat2, ...) that contains the message objects.
    /// Works with UI or world-space objects. No external dependencies.
    /// </summary>
    public class ChatSequenceController : MonoBehaviour
    {
        /// <summary>
        /// Both modes show message 0 at once. They differ in which delay entry is used before each
        /// later message.
        /// </summary>
        public enum DelayMappingMode
        {
            BeforeEachMessage,  // i-ter Delay Wartezeit vor Nachricht i (Nachricht 0 ist immer sofort)
            BetweenMessages     // i-ter Delay Wartezeit zwischen Nachricht i und i+1 (Start mit 0)
        }

        [Header("Messages (display order)")]
        [Tooltip("Messages will be shown in this order. Leave empty and enable Auto Collect to use children of the parent.")]
        public List<GameObject> messages = new List<GameObject>();

        /// <summary>
        /// Entries are matched to messages by index. Negative values are treated as zero when the
        /// sequence runs.
        /// </summary>
        [Header("Delays per message (seconds)")]
        [Tooltip("Delay before showing each message. Index 0 is ignored and forced to 0.")]
        public List<float> perMessageDelaySeconds = new List<float>();

        [Header("Delay Mapping")]
        [Tooltip("How to interpret the delay list: BeforeEachMessage = Delay[i] is before Message[i]; BetweenMessages = Delay[i] is between Message[i] and Message[i+1].")]
        public DelayMappingMode delayMapping = DelayMappingMode.BeforeEachMessage;

        [Header("Container (optional)")]
        [Tooltip("Parent transform that contains the message GameObjects as children. Defaults to this transform.")]
        public Transform messagesParent;

        [Header("Behaviour")]
        [Tooltip("Automatically collect all direct children from the parent as messages.")]
        public bool autoCollectChildren = true;

        [Tooltip("Hide all messages on Awake before starting the sequence.")]
        public bool hideAllAtStart = true;

        [Tooltip("Automatically start the sequence on OnEnable.")]
        public bool startOnEnable = true;

        /// <summary>
        /// Lets a ChatGroupSwitcher above this object decide when to reset and start, so it is not
        /// started twice.
        /// </summary>
        [Tooltip("If this controller is a child of a ChatGroupSwitcher, suppress OnEnable auto reset/start and let the switcher control it.")]
        public bool suppressAutoOnEnableIfUnderSwitcher = true;

        [Tooltip("When enabled, the chat resets on each OnEnable and starts from the beginning.")]
        public bool restartOnEnable = true;
 
        /// <summary>
        /// Holds the running coroutine so a restart or stop can cancel it. It is null when nothing
        /// is running.
        /// </summary>
        Coroutine _run;

        /// <summary>
        /// Editor-only setup: uses this transform as the parent, gathers children and sizes the
        /// delay list to match.
        /// </summary>
        void Reset()
        {
            messagesParent = transform;
            AutoFillFromParent();
            SyncDelaysList();
        }

        /// <summary>
        /// Runs on inspector edits, so the delay list stays sized and entry 0 stays at zero in
        /// BeforeEachMessage mode.
        /// </summary>
        void OnValidate()
        {
            SyncDelaysList();
        }

        /// <summary>
        /// Hiding here means the messages start invisible even before OnEnable decides whether to
        /// start.
        /// </summary>
        void Awake()
        {
            if (messagesParent == null) messagesParent = transform;
            if (autoCollectChildren) AutoFillFromParent();
            if (hideAllAtStart) SetAllActive(false);
        }

        void OnEnable()
        {
            if (autoCollectChildren) AutoFillFromParent();
 
            // Wenn dieser Sequencer von einem ChatGroupSwitcher gesteuert wird, übernimmt der Switcher das Starten/Zurücksetzen.
            if (suppressAutoOnEnableIfUnderSwitcher && GetComponentInParent<ChatGroupSwitcher>() != null)
            {
                return;
            }
 
            if (restartOnEnable)
            {
                ResetAll();
            }
 
            if (startOnEnable)
            {
                StartSequence();
            }
        }

        /// <summary>
        /// With restartOnEnable, the messages are hidden again so the next enable starts from
        /// empty.
        /// </summary>
        void OnDisable()
        {
            StopSequence();
            if (restartOnEnable) SetAllActive(false);
        }

        /// <summary>
        /// Any run already in progress is stopped first, so only one coroutine reveals messages at
        /// a time. Messages already shown stay visible.
        /// </summary>
        public void StartSequence()
        {
            if (_run != null) StopCoroutine(_run);
            _run = StartCoroutine(RunSequence());
        }

        public void StopSequence()
        {
            if (_run != null)
            {
                StopCoroutine(_run);
                _run = null;
            }
        }

        public void ResetAll()
        {
            StopSequence();
            SetAllActive(false);
        }

        /// <summary>
        /// The delays are resized first, so indexing by message position cannot go out of range.
        /// </summary>
        IEnumerator RunSequence()
        {
            if (messages == null || messages.Count == 0) yield break;
            SyncDelaysList();

            if (delayMapping == DelayMappingMode.BeforeEachMessage)
            {
                // Delay[i] vor Nachricht i (Nachricht 0 ist immer sofort)
                for (int i = 0; i < messages.Count; i++)
                {
                    // With delays [0, 1.5, 2], message 1 appears after 1.5 s and message 2 at 3.5
                    // s. A zero wait adds no yield, so those messages appear in the same frame.
                    float wait = Mathf.Max(0f, perMessageDelaySeconds[i]);
                    if (i == 0) wait = 0f; // first always 0
                    if (wait > 0f) yield return new WaitForSeconds(wait);
                    SafeSetActive(messages[i], true);
                }
            }
            else
            {
                // Delay[i] ist nach Nachricht i (Nachricht 0 immer sofort; kein Wait vor der ersten)
                SafeSetActive(messages[0], true);
                for (int i = 1; i < messages.Count; i++)
                {
                    // With delays [1, 2, 5], message 1 appears after 1 s and message 2 at 3 s. The
                    // last entry is never read.
                    float wait = Mathf.Max(0f, perMessageDelaySeconds[i - 1]);
                    if (wait > 0f) yield return new WaitForSeconds(wait);
                    SafeSetActive(messages[i], true);
                }
            }

            // Marks that no run is in progress once all messages are shown.
            _run = null;
        }

        /// <summary>
        /// Rebuilds the list from the direct children in hierarchy order, then resizes the delays.
        /// Delays can end up on different messages if children are reordered.
        /// </summary>
        void AutoFillFromParent()
        {
            if (messagesParent == null) return;
            messages.Clear();

            for (int i = 0; i < messagesParent.childCount; i++)
            {
                var child = messagesParent.GetChild(i);
                if (child != null) messages.Add(child.gameObject);
            }

            SyncDelaysList();
        }

        /// <summary>
        /// Falls back to the parent's children only when the list itself is null.
        /// </summary>
        void SetAllActive(bool active)
        {
            if (messages != null)
            {
                for (int i = 0; i < messages.Count; i++)
                {
                    var go = messages[i];
                    SafeSetActive(go, active);
                }
            }
            else if (messagesParent != null)
            {
                for (int i = 0; i < messagesParent.childCount; i++)
                {
                    var child = messagesParent.GetChild(i);
                    SafeSetActive(child?.gameObject, active);
                }
            }
        }

        /// <summary>
        /// Skips null objects and calls SetActive only when the state actually changes.
        /// </summary>
        void SafeSetActive(GameObject go, bool active)
        {
            if (go != null && go.activeSelf != active) go.SetActive(active);
        }

        /// <summary>
        /// Pads with zeros or trims from the end, so existing delays keep their positions.
        /// </summary>
        void SyncDelaysList()
        {
            int count = (messages != null) ? messages.Count : 0;

            // ensure list size matches messages count
            if (perMessageDelaySeconds == null) perMessageDelaySeconds = new List<float>(count);
            while (perMessageDelaySeconds.Count < count) perMessageDelaySeconds.Add(0f);
            // Extra delays beyond the message count are removed, not kept for later.
            if (perMessageDelaySeconds.Count > count) perMessageDelaySeconds.RemoveRange(count, perMessageDelaySeconds.Count - count);

            // force first delay to 0
            if (delayMapping == DelayMappingMode.BeforeEachMessage && perMessageDelaySeconds.Count > 0)
                perMessageDelaySeconds[0] = 0f;
        }
    }
 }
