/*
 * Def-side tuning for LightningMeteoriteApparel, which copies each field into its own fields; the
 * constructor binds these props to Comp_LightningMeteoriteApparel. Costs are fractions of the
 * wearer's max rest or food, and timings are in ticks.
 */
using Verse;

namespace LotusLandStory
{
	public class CompProperties_LightningMeteoriteApparel : CompProperties
	{
		public CompProperties_LightningMeteoriteApparel()
		{
			this.compClass = typeof(Comp_LightningMeteoriteApparel);
		}

		public float chanceGetBrainHurt = 0.05f;

        
		public int ticksLightningStrikeCoolDown = 1500;

		public float lightningStrikeRadius = 5f;

		public int lightningStrikeTimes = 10;

		public int ticksBetweenLightningStrikes = 6;

		public float restLightningStrikeCost = 0.1f;

		public float foodLightningStrikeResetCost = 0.2f;
        
      
		public int ticksMeteoriteImpactCoolDown = 2400;

		public float meteoriteImpactRadius = 10f;

		public int meteoriteImpactTimes = 8;

		public int ticksBetweenMeteoriteImpacts = 12;

		public float restMeteoriteImpactCost = 0.1f;

		public float foodMeteoriteImpactResetCost = 0.2f;
    }
}
