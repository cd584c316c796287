using UnityEngine;

/// <summary>
/// Marks a sliding door. PanelBinder registers every one in the scene as a click target when it has
/// no valid binding of its own.
/// </summary>
public class SlidingDoorController : MonoBehaviour
{
}
