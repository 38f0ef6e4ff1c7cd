// Stand-in of the game's EnvMan: the environment (weather), time of day and wind, each of which can be forced.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Naturally the environment walks through m_environments, one every m_environmentDuration
/// seconds of game time; the day lasts m_dayLengthSec and starts at m_startDayFraction; the wind
/// turns slowly. m_debugEnv forces the environment, m_debugTimeOfDay holds the time at
/// m_debugTime (0..1), SetDebugWind forces the wind.
/// </summary>
public partial class EnvMan : MonoBehaviour
{
    public static EnvMan instance;

    public List<EnvSetup> m_environments = new List<EnvSetup>();
    public string m_debugEnv = string.Empty;
    public bool m_debugTimeOfDay;
    public float m_debugTime = 0.5f;
    public float m_dayLengthSec = 1200f;
    public float m_startDayFraction = 0.3f;
    public float m_environmentDuration = 600f;

    private bool m_debugWind;
    private float m_debugWindAngle;
    private float m_debugWindIntensity;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void SetDebugWind(float angle, float intensity)
    {
        m_debugWind = true;
        m_debugWindAngle = angle;
        m_debugWindIntensity = Mathf.Clamp01(intensity);
    }

    public void ResetDebugWind()
    {
        m_debugWind = false;
    }

    public EnvSetup GetEnv(string name)
    {
        return m_environments.Find(e => e != null && e.m_name == name);
    }

    /// <summary>The forced environment when m_debugEnv names one, else the natural one.</summary>
    public EnvSetup GetCurrentEnvironment()
    {
        EnvSetup forced = string.IsNullOrEmpty(m_debugEnv) ? null : GetEnv(m_debugEnv);
        return forced ?? GetNaturalEnvironment();
    }

    public EnvSetup GetNaturalEnvironment()
    {
        if (m_environments.Count == 0) return null;
        return m_environments[(int)(Time.time / m_environmentDuration) % m_environments.Count];
    }

    /// <summary>0 = midnight, 0.5 = noon.</summary>
    public float GetDayFraction()
    {
        return m_debugTimeOfDay ? Mathf.Repeat(m_debugTime, 1f) : Mathf.Repeat(m_startDayFraction + Time.time / m_dayLengthSec, 1f);
    }

    /// <summary>The direction the wind blows to, in degrees around the up axis (0 = +z).</summary>
    public float GetWindAngle()
    {
        return m_debugWind ? m_debugWindAngle : Mathf.Repeat(Time.time * 0.5f, 360f);
    }

    public Vector3 GetWindDir()
    {
        float radians = GetWindAngle() * Mathf.Deg2Rad;
        return new Vector3(Mathf.Sin(radians), 0f, Mathf.Cos(radians));
    }

    /// <summary>0..1.</summary>
    public float GetWindIntensity()
    {
        return m_debugWind ? m_debugWindIntensity : 0.5f + 0.25f * Mathf.Sin(Time.time / 60f);
    }

    public bool IsWindForced() => m_debugWind;
}
