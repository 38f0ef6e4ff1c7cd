// Stand-in of the game's HitData: one hit's damage.
public partial class HitData
{
    public partial struct DamageTypes
    {
        public float m_damage;

        public float GetTotalDamage() => m_damage;
    }

    public DamageTypes m_damage;

    public float GetTotalDamage() => m_damage.GetTotalDamage();
}
