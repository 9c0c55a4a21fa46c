/*
 * Holds the tunable numbers for the power beam apparel and makes Comp_PowerBeamApparel the comp
 * class that carries them.
 */
using Verse;

namespace LotusLandStory
{
    public class CompProperties_PowerBeamApparel : CompProperties
    {
        public float chanceGetBrainHurt = 0.1f;

        public int ticksPowerBeamCoolDown = 3000;

        public float restPowerBeamCost = 0.2f;

        public float foodResetCost = 0.4f ;
        

        public CompProperties_PowerBeamApparel()
        {
            this.compClass = typeof(Comp_PowerBeamApparel);
        }
    }
}
