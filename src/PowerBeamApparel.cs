/*
 * Wearable that lets a drafted, selected wearer call down a power beam, gated by a cooldown
 * counter. Tick counts ticksOfPowerBeam up while the item is worn and resets it when it is taken
 * off, and once the count reaches the cooldown IsPowerBeamOn reports it ready. GetWornGizmos then
 * offers either a targeted strike paid for with rest, or a reset that skips the cooldown, paid for
 * with food or, for wearers without a food need, with the item's own hit points. Tuning numbers
 * are copied from CompProperties_PowerBeamApparel into private fields.
 */
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;





namespace LotusLandStory
{
    /// <summary>
    /// The attribute makes the static texture fields below load during game startup.
    /// </summary>
    [StaticConstructorOnStartup]
    public class PowerBeamApparel : Apparel
    {
        public static Texture2D LLSPowerBeamOn = ContentFinder<Texture2D>.Get("LotusLandStoryUI/PowerBeamOn", true);

        public static Texture2D LLSPowerBeamOff = ContentFinder<Texture2D>.Get("LotusLandStoryUI/PowerBeamOff", true);

        /// <summary>
        /// Lets the strike target any map cell, not only things.
        /// </summary>
        private TargetingParameters powerBeamTarget = new TargetingParameters
        {
            canTargetLocations = true
        };

        /// <summary>
        /// Counts up toward TicksPowerBeamCoolDown; reaching it makes the beam ready, and firing
        /// sets it back to zero.
        /// </summary>
        private int ticksOfPowerBeam = 0;

        /// <summary>
        /// These defaults match the comp properties' defaults and stay in use until SpawnSetup or
        /// DataFresh copies the configured values.
        /// </summary>
        private float ChanceGetBrainHurt = 0.1f;

        private int TicksPowerBeamCoolDown = 3000;

        private float RestPowerBeamCost = 0.2f;

        private float FoodResetCost = 0.4f;

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            // GetComp is dereferenced directly, so the def must list the comp; props of another
            // type only log an error and leave the defaults.
            Comp_PowerBeamApparel powerBeamCompProperty = this.GetComp<Comp_PowerBeamApparel>();
            if (powerBeamCompProperty.props is CompProperties_PowerBeamApparel properties)
            {
                ChanceGetBrainHurt = properties.chanceGetBrainHurt;
                TicksPowerBeamCoolDown = properties.ticksPowerBeamCoolDown;
                RestPowerBeamCost = properties.restPowerBeamCost;
                FoodResetCost = properties.foodResetCost;
            }
            else
            {
                Log.Error("Apparel has no valid CompProperty");
            }
        }

        /// <summary>
        /// Makes DataFresh copy the comp values once, on the first tick with a wearer, after which
        /// the flag stays false.
        /// </summary>
        private bool canFreshNow = true;
        private void DataFresh()
        {
            Comp_PowerBeamApparel powerBeamCompProperty = this.GetComp<Comp_PowerBeamApparel>();
            if (powerBeamCompProperty.props is CompProperties_PowerBeamApparel properties)
            {
                ChanceGetBrainHurt = properties.chanceGetBrainHurt;
                TicksPowerBeamCoolDown = properties.ticksPowerBeamCoolDown;
                RestPowerBeamCost = properties.restPowerBeamCost;
                FoodResetCost = properties.foodResetCost;
            }
            canFreshNow = false;
        }
        public override void Tick()
        {
            base.Tick();
            // Taking the apparel off drops all built-up charge, so re-equipping starts the full
            // cooldown again.
            if (Wearer == null)
            {
                ticksOfPowerBeam = 0;
                return;
            }
            // Counting stops at the cooldown value, so the counter does not grow past it.
            if (!IsPowerBeamOn())
            {
                ticksOfPowerBeam++;
            }
            if (canFreshNow)
            {
                DataFresh();
            }
        }

        public override IEnumerable<Gizmo> GetWornGizmos()
        {
            // Commands appear only when the wearer alone is selected, and only while drafted.
            if (Find.Selector.SingleSelectedThing != Wearer)
            {
                yield break;
            }
            if (Wearer.Drafted)
            {
                if (IsPowerBeamOn())
                {
                    Command_LLSTarget commandPowerBeam = new Command_LLSTarget()
                    {
                        targetingParams = powerBeamTarget
                        ,
                        action = delegate (LocalTargetInfo target)
                        {
                            // The wearer needs more than the cost fraction of maximum rest: with
                            // cost 0.2 and maximum 1.0, a wearer at 0.5 fires and drops to 0.3,
                            // while one at exactly 0.2 gets the warning, as does any wearer
                            // without a rest need.
                            if (Wearer != null && Wearer.needs.rest != null && Wearer.needs.rest.CurLevel > Wearer.needs.rest.MaxLevel * RestPowerBeamCost)
                            {
                                Wearer.needs.rest.CurLevel -= Wearer.needs.rest.MaxLevel * RestPowerBeamCost;
                                ticksOfPowerBeam = 0;
                                // The cast relies on the PowerBeam def spawning a PowerBeam; the
                                // strike lasts 600 ticks and credits the wearer and this apparel's
                                // def.
                                PowerBeam powerBeam = (PowerBeam)GenSpawn.Spawn(ThingDefOf.PowerBeam, target.Cell, Wearer.MapHeld);
                                powerBeam.duration = 600;
                                powerBeam.instigator = Wearer;
                                powerBeam.weaponDef = def;
                                powerBeam.StartStrike();
                            }
                            else
                            {
                                Messages.Message(Translator.Translate("LLSNoEnoughRestToDoPowerBeam"), Wearer, MessageTypeDefOf.NegativeEvent);
                            }

                        },
                        defaultLabel = Translator.Translate("LLSPowerBeamOnLabel"),
                        defaultDesc = Translator.Translate("LLSPowerBeamOnDESC"),
                        icon = LLSPowerBeamOn,
                        hotKey = KeyBindingDefOf.Misc8
                    };
                    yield return commandPowerBeam;
                }
                if (!IsPowerBeamOn())
                {
                    Command_Action commandReset = new Command_Action()
                    {
                        action = delegate ()
                        {
                            // Wearers with no food need pay with the apparel instead: 100 hit
                            // points per reset, and the item is destroyed once it falls to zero or
                            // below.
                            if (Wearer.needs.food == null)
                            {
                                HitPoints -= 100;
                                ticksOfPowerBeam = TicksPowerBeamCoolDown;
                                // Each reset, however paid, has ChanceGetBrainHurt odds of dealing
                                // 1 to 5 flame damage to the wearer's brain, skipped if no brain
                                // part is found.
                                if (Rand.Chance(ChanceGetBrainHurt))
                                {
                                    BodyPartRecord brain = Wearer.health.hediffSet.GetBrain();
                                    if (brain != null)
                                    {
                                        Wearer.TakeDamage(new DamageInfo(DamageDefOf.Flame, Rand.RangeInclusive(1, 5), -1f, Wearer, brain, def));
                                    }
                                }
                                if (HitPoints <= 0)
                                {
                                    this.Destroy();
                                }
                            }
                            else if (Wearer != null && Wearer.needs.food.CurLevel > Wearer.needs.food.MaxLevel * FoodResetCost)
                            {
                                Wearer.needs.food.CurLevel -= Wearer.needs.food.MaxLevel * FoodResetCost;
                                // Setting the counter straight to the cooldown makes the strike
                                // command available on the next gizmo pass.
                                ticksOfPowerBeam = TicksPowerBeamCoolDown;
                                if (Rand.Chance(ChanceGetBrainHurt))
                                {
                                    BodyPartRecord brain2 = Wearer.health.hediffSet.GetBrain();
                                    if (brain2 != null)
                                    {
                                        Wearer.TakeDamage(new DamageInfo(DamageDefOf.Flame, Rand.RangeInclusive(1, 5), -1f, Wearer, brain2, def));
                                    }
                                }
                            }
                            else
                            {
                                Messages.Message(Translator.Translate("LLSNoEnoughFoodToReset"), Wearer, MessageTypeDefOf.NegativeEvent);
                            }
                        },
                        defaultLabel = Translator.Translate("LLSPowerBeamOffLabel"),
                        defaultDesc = Translator.Translate("LLSPowerBeamOffDESC"),
                        icon = LLSPowerBeamOff,
                        hotKey = KeyBindingDefOf.Misc8
                    };
                    yield return commandReset;
                }
            }
        }

        /// <summary>
        /// Ready once the counter has reached the cooldown, 3000 ticks by default.
        /// </summary>
        private bool IsPowerBeamOn()
        {
            if (ticksOfPowerBeam >= TicksPowerBeamCoolDown)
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
