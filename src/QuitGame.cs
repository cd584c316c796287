using UnityEngine;
using UnityEngine.UI;

public class QuitGame : MonoBehaviour
{
    [Header("Options")]
    // When enabled, also quit if the user presses Escape (useful for desktop play).
    [Tooltip("Also allow pressing ESC to quit.")]
    public bool alsoQuitOnEscape = false;

    // When true the script will log quit events (helpful to verify behavior in the Editor and builds).
    [Tooltip("Log a message when quitting (useful for debugging in Editor and builds).")]
    public bool logOnQuit = false;

    private Button _button;

    private void Awake()
    {
        // Null when there is no Button on this object; then Quit works only through the Escape key
        // or a direct call.
        _button = GetComponent<Button>();
    }

    private void OnEnable()
    {
        // Auto-sync: if the script is attached to a UI Button, register the runtime listener.
        if (_button != null)
        {
            // Added in OnEnable and removed in OnDisable so that disabling and enabling the object
            // again never registers Quit twice.
            _button.onClick.AddListener(Quit);
            if (logOnQuit) Debug.Log($"QuitGame: Auto-wired to Button.onClick on '{gameObject.name}'.");
        }
    }

    private void OnDisable()
    {
        if (_button != null)
        {
            _button.onClick.RemoveListener(Quit);
        }
    }

    private void Update()
    {
        // Optional ESC support — only active when 'alsoQuitOnEscape' is true.
        if (alsoQuitOnEscape && Input.GetKeyDown(KeyCode.Escape))
        {
            Quit();
        }
    }

    // Public so it can also be hooked directly from the Inspector if you prefer.
    public void Quit()
    {
        if (logOnQuit) Debug.Log("Quit requested.");
        // Ignored in the Editor's play mode; only built players exit.
        Application.Quit();
    }
}
