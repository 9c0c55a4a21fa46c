/*
 * Psychic-shock apparel whose drafted wearer can either trigger a shock on a chosen cell or, while
 * the shock cools down, pay to make it ready at once. Tick counts ticksOfShock up while the
 * apparel is worn until it reaches TicksCoolDownPsychicShock, and GetWornGizmos reads that counter
 * to offer the shock button when ready and the reset button otherwise. The shock costs rest,
 * clears the counter and drives nearby pawns into mental states or psychic shock. The reset costs
 * food, or 60 hit points when the wearer has no food need, sets the counter to the cooldown and
 * may burn the brain. Tuning values come from CompProperties_PsychicShockApparel, copied on spawn
 * and again on the first worn tick.
 */
using System.Linq;
using RimWorld;
using Verse;
using UnityEngine;
using System.Collections.Generic;

namespace LotusLandStory
{
    [StaticConstructorOnStartup]
    public class PsychicShockApparel : Apparel
    {
        /// <summary>
        /// Ticks counted while worn, and the shock is ready once this reaches
        /// TicksCoolDownPsychicShock. Taking the apparel off or using the shock sets it back to 0,
        /// while a reset jumps it straight to the cooldown value.
        /// </summary>
        private int ticksOfShock = 0;
        // CD
        private int TicksCoolDownPsychicShock = 3000;
        // 范围
        private float RadiusPsychicShock = 10f;
        // 回合概率
        private float ChanceGetBrainHurt = 0.1f;
        // 心理冲击消耗
        private float DoShockRestCost = 0.2f;
        // 消耗食物重置
        private float ResetFoodCost = 0.4f;
        // 是否可以刷新
        private bool canFreshNow = true;

        /// <summary>
        /// Copies the tuning values from the comp's props over the field defaults. If the props are
        /// of another type, the defaults stay and an error is logged.
        /// </summary>
        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            Comp_PsychicShockApparel comp = this.GetComp<Comp_PsychicShockApparel>();
            if (comp.props is CompProperties_PsychicShockApparel properties)
            {
                this.TicksCoolDownPsychicShock = properties.ticksCoolDownPsychicShock;
                this.RadiusPsychicShock = properties.radiusPsychicShock;
                this.ChanceGetBrainHurt = properties.chanceGetBrainHurt;
                this.DoShockRestCost = properties.doShockRestCost;
                this.ResetFoodCost = properties.resetFoodCost;
            }
            else
            {
                Log.Error("Apparel has no valid CompProperty");
            }
        }

        /// <summary>
        /// Repeats the copy from SpawnSetup without logging on a mismatch, then clears canFreshNow
        /// so that Tick calls it only once per instance.
        /// </summary>
        private void DataFresh()
        {
            Comp_PsychicShockApparel comp = this.GetComp<Comp_PsychicShockApparel>();
            if (comp.props is CompProperties_PsychicShockApparel properties)
            {
                this.TicksCoolDownPsychicShock = properties.ticksCoolDownPsychicShock;
                this.RadiusPsychicShock = properties.radiusPsychicShock;
                this.ChanceGetBrainHurt = properties.chanceGetBrainHurt;
                this.DoShockRestCost = properties.doShockRestCost;
                this.ResetFoodCost = properties.resetFoodCost;
            }
            this.canFreshNow = false;
        }

        public override void Tick()
        {
            base.Tick();
            // Unworn apparel restarts its cooldown, so a pawn who puts it on must wait the full
            // cooldown again.
            if (this.Wearer == null)
            {
                // 重置CD
                this.ticksOfShock = 0;
                return;
            }
            // CD冷却
            if (!(this.CanDoPsychicShock()))
            {
                this.ticksOfShock++;
            }

            // Runs after the cooldown step, on the first tick the apparel is worn.
            if (this.canFreshNow)
            {
                this.DataFresh();
            }
        }

        /// <summary>
        /// These load in static field initializers, and StaticConstructorOnStartup has the game run
        /// them at startup, when texture loading is allowed.
        /// </summary>
        public static Texture2D LLSPsychicShockOn = ContentFinder<Texture2D>.Get("LotusLandStoryUI/PsychicShockOn");
        public static Texture2D LLSPsychicShockOff = ContentFinder<Texture2D>.Get("LotusLandStoryUI/PsychicShockOff");
        public override IEnumerable<Gizmo> GetWornGizmos()
        {
            // Buttons appear only when the wearer alone is selected and drafted. The two
            // CanDoPsychicShock checks are opposites, so exactly one of the two buttons shows,
            // both on the same hotkey.
            if (Find.Selector.SingleSelectedThing == this.Wearer)
            {
                if (this.Wearer.Drafted)
                {
                    if (CanDoPsychicShock())
                    {
                        yield return new Command_LLSTarget
                        {
                            targetingParams = this.rangePsychicShockTarget,
                            action = delegate (LocalTargetInfo target)
                            {
                                // Rest must stay above the cost: with MaxLevel 1 and
                                // DoShockRestCost 0.2, a CurLevel of 0.5 passes and drops to 0.3,
                                // while 0.2 fails and only shows the message.
                                if (Wearer != null && Wearer.needs.rest != null && Wearer.needs.rest.CurLevel > Wearer.needs.rest.MaxLevel * DoShockRestCost)
                                {
                                    // 重置 冲击波
                                    ticksOfShock = 0;

                                    // 减少 消耗
                                    Wearer.needs.rest.CurLevel -= Wearer.needs.rest.MaxLevel * DoShockRestCost;

                                    // 精神状态
                                    var randomMentalStateDefList = new List<MentalStateDef>();
                                    // Three candidate states, one picked at random for each
                                    // affected humanlike pawn.
                                    randomMentalStateDefList.Add(MentalStateDefOf.Berserk);
                                    randomMentalStateDefList.Add(MentalStateDefOf.WanderSad);
                                    randomMentalStateDefList.Add(MentalStateDefOf.WanderPsychotic);

                                    // 遍历 日他 Pawn
                                    foreach (Pawn pawn in from x in this.Wearer.MapHeld.mapPawns.AllPawnsSpawned
                                                          where target.Cell.InHorDistOf(x.Position, RadiusPsychicShock)
                                                          select x)
                                    {
                                        // Every spawned pawn within RadiusPsychicShock of the
                                        // target cell is affected, including the wearer if in
                                        // range.
                                        if (!(pawn.Dead))
                                        {
                                            // Humanlike pawns get a random mental state on a 90%
                                            // roll. Non-humanlike pawns, and humanlike ones on the
                                            // other 10%, get a PsychicShock hediff instead.
                                            if (Rand.Chance(0.9f) && pawn.RaceProps.Humanlike)
                                            {
                                                MentalStateDef result;
                                                randomMentalStateDefList.TryRandomElement<MentalStateDef>(out result);
                                                // Falls back to Berserk when no element was picked.
                                                if (result != null)
                                                {
                                                    pawn.mindState.mentalStateHandler.TryStartMentalState(result);
                                                }
                                                else
                                                {
                                                    pawn.mindState.mentalStateHandler.TryStartMentalState(MentalStateDefOf.Berserk);
                                                }
                                            }
                                            else
                                            {
                                                Hediff hediff = HediffMaker.MakeHediff(HediffDefOf.PsychicShock, pawn);
                                                BodyPartRecord result;
                                                // Puts the hediff on a random part tagged
                                                // ConsciousnessSource. If the body has none, result
                                                // stays null and the hediff is added without a part.
                                                pawn.RaceProps.body.GetPartsWithTag("ConsciousnessSource").TryRandomElement<BodyPartRecord>(out result);
                                                pawn.health.AddHediff(hediff, result);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    Messages.Message("LLSNoEnoughRestToDoPsychicShock".Translate(), this.Wearer, MessageTypeDefOf.NegativeEvent);
                                }
                            },
                            defaultLabel = "LLSPsychicShockOnLabel".Translate(),
                            defaultDesc = "LLSPsychicShockOnDESC".Translate(),
                            icon = LLSPsychicShockOn,
                            hotKey = KeyBindingDefOf.Misc8
                        };
                    }
                    // The reset button shows while the shock is cooling down and makes it ready
                    // immediately instead of waiting out the remaining ticks.
                    if (!CanDoPsychicShock())
                    {
                        // 重置按钮
                        yield return new Command_Action
                        {
                            action = delegate
                            {
                                // Pawns without a food need pay 60 hit points instead of food.
                                // Otherwise food must exceed the cost: with MaxLevel 1 and
                                // ResetFoodCost 0.4, a CurLevel of 0.6 passes and falls to 0.2.
                                if (this.Wearer.needs.food == null)
                                {
                                    // 减少耐久
                                    this.HitPoints -= 60;
                                    // 重置 冲击波
                                    this.ResetPsychicShockState();
                                    // 概率损伤脑袋
                                    if (Rand.Chance(this.ChanceGetBrainHurt))
                                    {
                                        // On a ChanceGetBrainHurt roll, 10% by default, the wearer
                                        // takes 1 to 5 flame damage to the brain with itself as
                                        // instigator. Pawns without a brain take no damage.
                                        BodyPartRecord brain = this.Wearer.health.hediffSet.GetBrain();
                                        if (brain != null)
                                        {
                                            this.Wearer.TakeDamage(new DamageInfo(DamageDefOf.Flame, Rand.RangeInclusive(1, 5), -1f, this.Wearer, brain, this.def, DamageInfo.SourceCategory.ThingOrUnknown));
                                        }
                                    }
                                    if(this.HitPoints <= 0)
                                    {
                                        // Gear is destroyed at zero durability once the reset and
                                        // the brain burn above are done.
                                        this.Destroy();
                                    }
                                }
                                else if (this.Wearer != null && this.Wearer.needs.food.CurLevel > this.Wearer.needs.food.MaxLevel * ResetFoodCost)
                                {
                                    // 减少 营养 Food
                                    this.Wearer.needs.food.CurLevel -= this.Wearer.needs.food.MaxLevel * ResetFoodCost;
                                    // 重置 冲击波
                                    this.ResetPsychicShockState();
                                    // 概率损伤脑袋
                                    if (Rand.Chance(this.ChanceGetBrainHurt))
                                    {
                                        // Same brain roll as in the hit-point branch.
                                        BodyPartRecord brain = this.Wearer.health.hediffSet.GetBrain();
                                        if (brain != null)
                                        {
                                            this.Wearer.TakeDamage(new DamageInfo(DamageDefOf.Flame, Rand.RangeInclusive(1, 5), -1f, this.Wearer, brain, this.def, DamageInfo.SourceCategory.ThingOrUnknown));
                                        }
                                    }
                                }
                                else
                                {
                                    // Reached when food is at or below the cost; nothing is spent
                                    // and the cooldown is unchanged.
                                    Messages.Message("LLSNoEnoughFoodToReset".Translate(), this.Wearer, MessageTypeDefOf.NegativeEvent);
                                }
                            },
                            defaultLabel = "LLSPsychicShockOffLabel".Translate(),
                            defaultDesc = "LLSPsychicShockOffDESC".Translate(),
                            icon = LLSPsychicShockOff,
                            hotKey = KeyBindingDefOf.Misc8
                        };
                    }
                }
            }
            yield break;
        }

        /// <summary>
        /// True once the counter has reached the configured cooldown, which with the default 3000
        /// means 3000 worn ticks after a shock.
        /// </summary>
        private bool CanDoPsychicShock()
        {
            if (this.ticksOfShock >= this.TicksCoolDownPsychicShock)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void ResetPsychicShockState()
        {
            // Setting the counter to exactly the cooldown makes CanDoPsychicShock true at once and
            // stops Tick from counting further.
            this.ticksOfShock = this.TicksCoolDownPsychicShock;
        }

        /// <summary>
        /// Lets the shock target any map cell rather than only things.
        /// </summary>
        private TargetingParameters rangePsychicShockTarget = new TargetingParameters
        {
            canTargetLocations = true
        };
    }
}
