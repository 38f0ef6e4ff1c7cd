// Stand-in of the game's Ragdoll: the body a character leaves when it dies, removed after m_ttl seconds.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Ragdoll : MonoBehaviour
{
    public float m_ttl = 8f;

    [NonSerialized] private ZNetView m_nview;
    [NonSerialized] private float m_age;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        m_age = 0f;
    }

    private void Update()
    {
        m_age += Time.deltaTime;
        if (m_age >= m_ttl && m_nview != null && m_nview.IsValid() && m_nview.IsOwner() && ZNetScene.instance != null)
        {
            ZNetScene.instance.Destroy(gameObject);
        }
    }
}
