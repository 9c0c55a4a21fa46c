/*
 * Slowly repairs unworn power beam apparel: a tick counter runs up, and once it reaches the
 * interval the item regains one hit point and the counter restarts.
 */
using RimWorld;
using Verse;

namespace LotusLandStory
{
    public class Comp_PowerBeamApparel : ThingComp
    {
        private int ticksBetweenReHit = 600;

        private int ticksOfReHit = 0;

        public override void CompTick()
        {
            base.CompTick();
            // The counter keeps climbing while worn or at full health, so damaged apparel taken
            // off after a long wear repairs on its first unworn tick.
            if (!CanDoReHit())
            {
                ticksOfReHit++;
            }
            if (CanDoReHit())
            {
                ticksOfReHit = 0;
                parent.HitPoints++;
            }
        }

        private bool CanDoReHit()
        {
            if (parent is Apparel apparel && apparel.Wearer == null && ticksOfReHit >= ticksBetweenReHit && parent.HitPoints < parent.MaxHitPoints)
            {
                return true;
            }
            return false;
        }
    }
}
