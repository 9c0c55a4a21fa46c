/*
 * Slowly repairs unworn, damaged apparel by one hit point every 600 ticks, counting ticks in its
 * own field.
 */
using RimWorld;
using Verse;

namespace LotusLandStory
{
    public class Comp_PsychicShockApparel: ThingComp
    {
        private int ticksBetweenReHit = 600; // 10s
        private int ticksOfReHit = 0;

        public override void CompTick()
        {
            base.CompTick();
            // The counter also grows while the apparel is worn or undamaged, so apparel taken off
            // while damaged with 600 or more banked ticks repairs on that very tick.
            if(!(this.CanDoReHit()))
            {
                this.ticksOfReHit++;
            }
            // This is checked again after the increment so that the tick reaching 600 repairs at
            // once: starting from 0, the 600th increment makes the check true.
            if(CanDoReHit())
            {
                // 重置
                ticksOfReHit = 0;
                // 恢复 Repair1Point
                this.parent.HitPoints += 1;
            }
        }

        private bool CanDoReHit()
        {
            Apparel apparel = this.parent as Apparel;
            if(apparel != null && apparel.Wearer == null && ticksOfReHit >= this.ticksBetweenReHit && this.parent.HitPoints < this.parent.MaxHitPoints)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
