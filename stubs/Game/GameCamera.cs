// Stand-in of the game's GameCamera: follows the local player's eyes, or flies free when detached.
using UnityEngine;

/// <summary>
/// The main camera. Attached, it sits at the local player's eyes and looks where the
/// player faces; in free fly it stays where it is and W/A/S/D move it along its own axes.
/// </summary>
public partial class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    public bool m_freeFly;
    public float m_freeFlySpeed = 20f;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void LateUpdate()
    {
        if (m_freeFly)
        {
            Vector3 move = Vector3.zero;
            if (ZInput.GetKey(KeyCode.W, false)) move += transform.forward;
            if (ZInput.GetKey(KeyCode.S, false)) move -= transform.forward;
            if (ZInput.GetKey(KeyCode.D, false)) move += transform.right;
            if (ZInput.GetKey(KeyCode.A, false)) move -= transform.right;
            transform.position += move * (m_freeFlySpeed * Time.unscaledDeltaTime);
            return;
        }
        Player player = Player.m_localPlayer;
        if (player == null) return;
        transform.position = player.GetEyePoint();
        transform.rotation = player.transform.rotation;
    }

    public static bool InFreeFly() => instance != null && instance.m_freeFly;

    /// <summary>Detaches the camera (free fly) or attaches it back to the player.</summary>
    public void ToggleFreeFly()
    {
        m_freeFly = !m_freeFly;
    }
}
