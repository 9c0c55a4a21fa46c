/*
 * Apparel that lets a drafted wearer jump to a chosen cell once a tick counter reaches a cooldown,
 * paying a fraction of maximum rest. Before the counter is ready, a reset gizmo makes it ready at
 * once by spending food, or 40 of the apparel's hit points if the wearer has no food need, with a
 * chance of flame damage to the brain. Tunable values come from CompProperties_TransferApparel:
 * they are copied on spawn and again on the first worn tick. The comp restores hit points slowly
 * while the item lies unworn.
 */
using System.Collections.Generic;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.Sound;
using RimWorld;
using RimWorld.Planet;

namespace LotusLandStory
{
    [StaticConstructorOnStartup]
    public class TransferApparel : Apparel
    {
        /// <summary>
        /// Only cell targets are enabled, so the action's target is used as a map cell.
        /// </summary>
        private TargetingParameters transferTarget = new TargetingParameters
        {
            canTargetLocations = true
        };
        private float ChanceGetBrainHurt = 0.05f;
        /// <summary>
        /// Counts up while worn and not ready, stops at the cooldown, drops to zero after a
        /// transfer or when unworn, and is set straight to the cooldown by a reset.
        /// </summary>
        private int ticksOfTransfer;
        private int TicksTransferCoolDown = 600;
        private float RestTransferCost = 0.1f;
        private float FoodResetCost = 0.2f;
        /// <summary>
        /// DataFresh clears this, so the copy of properties in Tick runs only once per instance.
        /// </summary>
        private bool canFreshNow = true;

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            Comp_TransferApparel tempComp = base.GetComp<Comp_TransferApparel>();
            // If the props are of another type, an error is logged and the field defaults stay in
            // use.
            if (tempComp.props is CompProperties_TransferApparel properties)
            {
                ChanceGetBrainHurt = properties.chanceGetBrainHurt;
                TicksTransferCoolDown = properties.ticksTransferCoolDown;
                RestTransferCost = properties.restTransferCost;
                FoodResetCost = properties.foodResetCost;
            }
            else
            {
                Log.Error("Apparel has no valid CompProperty");
                return;
            }
        }
        /// <summary>
        /// Same copy as SpawnSetup but silent; the flag is cleared even when the props do not
        /// match.
        /// </summary>
        public void DataFresh()
        {
            Comp_TransferApparel tempComp = base.GetComp<Comp_TransferApparel>();
            if (tempComp.props is CompProperties_TransferApparel properties)
            {
                ChanceGetBrainHurt = properties.chanceGetBrainHurt;
                TicksTransferCoolDown = properties.ticksTransferCoolDown;
                RestTransferCost = properties.restTransferCost;
                FoodResetCost = properties.foodResetCost;
            }
            canFreshNow = false;
        }
        public override void Tick()
        {
            base.Tick();
            // Taking the apparel off zeroes the counter, so with a cooldown of 600 the wearer
            // waits 600 worn ticks again.
            if (Wearer == null)
            {
                ticksOfTransfer = 0;
                return;
            }
            // Incrementing only while not ready keeps the counter from growing past the cooldown.
            if (!IsTransferOn())
            {
                ticksOfTransfer++;
            }
            if (canFreshNow)
            {
                DataFresh();
            }
        }
        /// <summary>
        /// Loaded in the static initializer, which StaticConstructorOnStartup runs on the main
        /// thread after content loads.
        /// </summary>
        public static Texture2D LLSTransferOn = ContentFinder<Texture2D>.Get("LotusLandStoryUI/TransferOn", true);
        public static Texture2D LLSTransferOff = ContentFinder<Texture2D>.Get("LotusLandStoryUI/TransferOff", true);
        public override IEnumerable<Gizmo> GetWornGizmos()
        {
            // Gizmos appear only when the wearer is the single selected thing.
            if (Find.Selector.SingleSelectedThing != Wearer)
            {
                yield break;
            }
            if (Wearer.Drafted)
            {
                if (IsTransferOn())
                {
                    yield return new Command_LLSTarget
                    {
                        targetingParams = transferTarget,
                        action = delegate (LocalTargetInfo target)
                        {
                            // Rest must be strictly above the cost: with MaxLevel 1 and cost 0.1,
                            // CurLevel 0.35 passes and drops to 0.25, while 0.1 fails.
                            if (Wearer != null && Wearer.needs.rest != null && Wearer.needs.rest.CurLevel > Wearer.needs.rest.MaxLevel * RestTransferCost)
                            {
                                Wearer.needs.rest.CurLevel -= Wearer.needs.rest.MaxLevel * RestTransferCost;
                                ticksOfTransfer = 0;
                                Wearer.Position = target.Cell;
                                // The current job is force-ended after the move so the pawn does
                                // not keep acting on its old position.
                                Wearer.jobs.EndCurrentJob(JobCondition.InterruptForced, true);
                            }
                            else
                            {
                                Messages.Message("LLSNoEnoughRestToDoTransfer".Translate(), Wearer, MessageTypeDefOf.NegativeEvent);
                            }
                        },
                        defaultLabel = "LLSTransferOnLabel".Translate(),
                        defaultDesc = "LLSTransferOnDESC".Translate(),
                        icon = LLSTransferOn,
                        hotKey = KeyBindingDefOf.Misc8
                    };
                }
                else
                {
                    Command_Action commandReset = new Command_Action();
                    commandReset.action = delegate
                    {
                        // Pawns without a food need pay with the apparel's own hit points instead.
                        if (Wearer.needs.food == null)
                        {
                            HitPoints -= 40;
                            // Setting the counter equal to the cooldown makes IsTransferOn true
                            // immediately.
                            ticksOfTransfer = TicksTransferCoolDown;
                            if (Verse.Rand.Chance(ChanceGetBrainHurt))
                            {
                                BodyPartRecord brain = Wearer.health.hediffSet.GetBrain();
                                if (brain != null)
                                {
                                    // Deals 1 to 5 flame damage to the brain, with the wearer as
                                    // instigator.
                                    Wearer.TakeDamage(new DamageInfo(DamageDefOf.Flame, Verse.Rand.RangeInclusive(1, 5), -1, Wearer, brain, def, DamageInfo.SourceCategory.ThingOrUnknown));
                                }
                            }
                            // Destroyed once the 40-point charge leaves it at zero or below.
                            if (HitPoints <= 0)
                            {
                                Destroy(DestroyMode.Vanish);
                            }
                        }
                        else
                        {
                            // Food must be strictly above the cost: with MaxLevel 1 and cost 0.2,
                            // CurLevel 0.5 leaves 0.3.
                            if (Wearer != null && Wearer.needs.food.CurLevel > Wearer.needs.food.MaxLevel * FoodResetCost)
                            {
                                Wearer.needs.food.CurLevel -= Wearer.needs.food.MaxLevel * FoodResetCost;
                                ticksOfTransfer = TicksTransferCoolDown;
                                if (Verse.Rand.Chance(ChanceGetBrainHurt))
                                {
                                    BodyPartRecord brain = Wearer.health.hediffSet.GetBrain();
                                    if (brain != null)
                                    {
                                        Wearer.TakeDamage(new DamageInfo(DamageDefOf.Flame, Verse.Rand.RangeInclusive(1, 5), -1, Wearer, brain, def, DamageInfo.SourceCategory.ThingOrUnknown));
                                    }
                                }
                            }
                            else
                            {

                                Messages.Message("LLSNoEnoughFoodToReset".Translate(), Wearer, MessageTypeDefOf.NegativeEvent);
                            }
                        }
                    };
                    commandReset.defaultLabel = "LLSTransferOffLabel".Translate();
                    commandReset.defaultDesc = "LLSTransferOffDESC".Translate();
                    commandReset.icon = LLSTransferOff;
                    commandReset.hotKey = KeyBindingDefOf.Misc8;
                    yield return commandReset;
                }
            }
            yield break;
        }
        private bool IsTransferOn()
        {
            // A counter equal to the cooldown already counts as ready.
            if (ticksOfTransfer >= TicksTransferCoolDown)
            {
                return true;
            }
            return false;
        }
    }
    public class Comp_TransferApparel : ThingComp
    {
        /// <summary>
        /// Ticks between each restored hit point.
        /// </summary>
        private int ticksBetweenReHit = 600;
        private int ticksOfReHit;
        public override void CompTick()
        {
            base.CompTick();
            // Both checks run in the same tick. With an interval of 600, the counter reaches 600
            // and is reset there, restoring one hit point every 600 ticks. While the item is worn
            // or at full health the counter keeps rising, so the first repair after it is dropped
            // can happen at once.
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
            // Only unworn apparel below its maximum hit points qualifies.
            Apparel apparel = parent as Apparel;

            if (apparel != null && apparel.Wearer == null)
            {
                if (ticksOfReHit >= ticksBetweenReHit && parent.HitPoints < parent.MaxHitPoints)
                {
                    return true;
                }
            }
            return false;
        }
    }
    public class CompProperties_TransferApparel : CompProperties
    {
        public float chanceGetBrainHurt = 0.05f;
        public int ticksTransferCoolDown = 600;
        public float restTransferCost = 0.1f;
        public float foodResetCost = 0.2f;

        /// <summary>
        /// Setting compClass here lets a def attach the comp through this props entry alone.
        /// </summary>
        public CompProperties_TransferApparel()
        {
            compClass = typeof(Comp_TransferApparel);
        }
    }
    /// <summary>
    /// RimWorld fills this field at startup with the ThingDef whose defName matches the field name.
    /// </summary>
    [DefOf]
    public static class LLSThingDefOf
    {
        public static ThingDef LLSFlareIncoming;
    }
}
