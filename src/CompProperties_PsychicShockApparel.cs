/*
 * Holds the tuning values for the psychic-shock apparel: cooldown ticks, shock radius,
 * brain-injury chance, and the rest and food fractions that each action costs.
 */
using Verse;
using RimWorld;

namespace LotusLandStory
{
    public class CompProperties_PsychicShockApparel: CompProperties
    {
        // CD
        public int ticksCoolDownPsychicShock = 3000;
        // 范围
        public float radiusPsychicShock = 10f;
        // 回合概率
        public float chanceGetBrainHurt = 0.1f;
        // 心理冲击消耗
        public float doShockRestCost = 0.2f;
        // 消耗食物重置
        public float resetFoodCost = 0.4f;

        public CompProperties_PsychicShockApparel()
        {
            // Binds these props to the repair comp, which PsychicShockApparel looks up to read the
            // values.
            this.compClass = typeof(Comp_PsychicShockApparel);
        }
    }
}
