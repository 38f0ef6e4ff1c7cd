// Stand-in of the game's CharacterDrop: what a creature leaves when it dies.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class CharacterDrop : MonoBehaviour
{
    [Serializable]
    public partial class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1;
        public int m_amountMax = 1;
        public float m_chance = 1f;
        public bool m_levelMultiplier = true;
    }

    public List<Drop> m_drops = new List<Drop>();

    /// <summary>Drops each item whose chance comes up, at the creature's feet.</summary>
    public void OnDeath()
    {
        Character character = GetComponent<Character>();
        int multiplier = character != null ? Mathf.Max(1, character.GetLevel()) : 1;
        foreach (Drop drop in m_drops)
        {
            if (drop == null || drop.m_prefab == null || UnityEngine.Random.value > drop.m_chance)
            {
                continue;
            }
            int amount = UnityEngine.Random.Range(drop.m_amountMin, drop.m_amountMax + 1) * (drop.m_levelMultiplier ? multiplier : 1);
            ItemDrop item = drop.m_prefab.GetComponent<ItemDrop>();
            if (item != null)
            {
                ItemDrop.ItemData data = item.m_itemData.Clone();
                data.m_dropPrefab = drop.m_prefab;
                ItemDrop.DropItem(data, amount, transform.position + Vector3.up * 0.5f, Quaternion.identity);
            }
            else
            {
                for (int i = 0; i < amount; i++)
                {
                    Instantiate(drop.m_prefab, transform.position + Vector3.up * 0.5f, Quaternion.identity);
                }
            }
        }
    }
}
