using UnityEngine;

/// <summary>
/// Zwingt Portrait-Orientation und optional Viewport oben/unten anpassen.
/// Attach this to your main Camera GameObject.
///
/// DEFAULT-ÄNDERUNG: Standardmäßig wird KEIN Viewport-Rect verändert. Das heißt
/// die Kamera rendert die volle Bildschirmfläche (wichtig, wenn Touch-Interaktionen
/// und Raycasts korrekt funktionieren sollen). Stelle 'setTopHalfViewport' ein,
/// wenn du das alte Verhalten brauchst (Kamera rendert nur obere Hälfte).
/// </summary>
[RequireComponent(typeof(Camera))]
public class PortraitAndTopHalfSetup : MonoBehaviour
{
    [Header("Viewport")]
    [Tooltip("Wenn aktiviert, rendert die Kamera nur die obere Bildschirmhälfte (wie vorher). Standard: aus - volle Ansicht behalten.")]
    public bool setTopHalfViewport = false;

    void Awake()
    {
        // Force portrait
        Screen.orientation = ScreenOrientation.Portrait;

        // Optionaler: gute Desktop-Auflösung im Editor / Standalone
        if (setStandaloneResolution && !Application.isMobilePlatform)
        {
            // Portrait 9:16 window size; it takes effect only when setStandaloneResolution is
            // enabled and not on mobile, which keeps its native resolution.
            Screen.SetResolution(1080, 1920, FullScreenMode.Windowed);
        }

        // Hole Kamera
        Camera cam = GetComponent<Camera>();

        // Defensive: don't alter .rect by default — previous behaviour rendered only the
        // top half which broke full-screen camera layouts (and disabled raycasts outside the half).
        // Only configure the viewport rect if the user explicitly enables it.
        if (setTopHalfViewport)
        {
            // Viewport y=0.5, height=0.5 gives the upper half; ScreenPointToRay for touches in the
            // lower half then points outside the viewport.
            cam.rect = new Rect(0f, 0.5f, 1f, 0.5f);
        }
    }

    [Tooltip("Nur für Standalone nützlich. Auf Mobile wird die nat. Auflösung verwendet.")]
    public bool setStandaloneResolution = true;
}
