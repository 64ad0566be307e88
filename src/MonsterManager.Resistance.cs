namespace LorleLia
{
    public partial class MonsterManager
    {
        /// <summary>
        /// A creature immune to spirit damage becomes resistant to it. Any other setting stays.
        /// </summary>
        private void changeSpiritResistance(Humanoid humanoid)
        {
            if (humanoid.m_damageModifiers.m_spirit == HitData.DamageModifier.Immune)
                humanoid.m_damageModifiers.m_spirit = HitData.DamageModifier.Resistant;
        }
    }
}
