/*
 * Repairs apparel lying unworn by one hit point every 600 ticks until it is full. The counter also
 * climbs while the item is worn or at full health, so the first repair after a damaged item is
 * taken off comes at once.
 */
using Verse;
using RimWorld;

namespace LotusLandStory
{
    public class Comp_LightningMeteoriteApparel : ThingComp
    {
        private int ticksOfReHit;
        private int ticksBetweenReHit = 600;

        public override void CompTick()
        {
            base.CompTick();
            if (!CanDoReHit())
            {
                ticksOfReHit++;
            }
            if (CanDoReHit())
            {
                ticksOfReHit = 0;
                this.parent.HitPoints++;
            }
        }

        private bool CanDoReHit()
        {
            Apparel apparel = this.parent as Apparel;
            if (apparel != null && apparel.Wearer == null && ticksOfReHit >= ticksBetweenReHit && this.parent.HitPoints < this.parent.MaxHitPoints)
            {
                return true;
            }
            return false;
        }
    }
}
