/*
 * Gives a piece of apparel two targeted area attacks, lightning barrages and meteorite barrages,
 * each with its own cooldown. Tuning comes from CompProperties_LightningMeteoriteApparel and is
 * copied into fields at SpawnSetup and again on the first worn tick. When an attack is ready,
 * GetWornGizmos offers a targeting command that spends rest and arms a countdown, and Tick then
 * fires one strike every few ticks at a random cell around the target. When it is on cooldown, a
 * second command spends food, or the item's own hit points for pawns with no food need, to make it
 * ready at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Verse;
using Verse.Sound;
using Verse.AI;
using RimWorld;
using RimWorld.Planet;

namespace LotusLandStory
{
	/// <summary>
	/// StaticConstructorOnStartup has the game run the static texture lookups below during startup,
	/// so the four icon fields are filled before any gizmo is built.
	/// </summary>
	[StaticConstructorOnStartup]
	public class LightningMeteoriteApparel : RimWorld.Apparel
	{
		/// <summary>
		/// Cooldown counters: each counts up while the item is worn and the attack is not yet
		/// ready, and the attack is ready once it reaches its cooldown; taking the item off resets
		/// both to 0.
		/// </summary>
		private int ticksOfLightningStrike;
		private int ticksOfMeteoriteImpact;

		/// <summary>
		/// Target cells saved by the targeting commands; Tick reads them for every strike of a
		/// running barrage.
		/// </summary>
		private IntVec3 lightningStrikeCell;
		private IntVec3 meteoriteImpactCell;
		
		/// <summary>
		/// The defaults below match those in CompProperties_LightningMeteoriteApparel and are
		/// overwritten from the def's props.
		/// </summary>
		private float ChanceGetBrainHurt = 0.05f;

        /// <summary>
        /// canTargetLocations lets the player pick a bare cell; the command only uses the target's
        /// cell in any case.
        /// </summary>
        private TargetingParameters lightningStrikeTarget = new TargetingParameters
        {
            canTargetLocations = true
        };
        
        private int TicksLightningStrikeCoolDown = 1500;

		private float LightningStrikeRadius = 5f;

		private int LightningStrikeTimes = 10;

		private int TicksBetweenLightningStrikes = 6;

		/// <summary>
		/// Fraction of the wearer's max rest spent per lightning barrage; the wearer needs strictly
		/// more than that amount to cast.
		/// </summary>
		private float RestLightningStrikeCost = 0.1f;

		/// <summary>
		/// Fraction of max food paid to skip the lightning cooldown.
		/// </summary>
		private float FoodLightningStrikeResetCost = 0.2f;
        
        private TargetingParameters meteoriteImpactTarget = new TargetingParameters
        {
            canTargetLocations = true
        };
        
        private int TicksMeteoriteImpactCoolDown = 2400;

		private float MeteoriteImpactRadius = 10f;

		private int MeteoriteImpactTimes = 8;

		private int TicksBetweenMeteoriteImpacts = 12;

		private float RestMeteoriteImpactCost = 0.1f;

		private float FoodMeteoriteImpactResetCost = 0.2f;

		/// <summary>
		/// Ticks left in a running barrage, set to times × spacing at cast: 10 × 6 = 60 ticks for
		/// lightning and 8 × 12 = 96 for meteorites with the defaults.
		/// </summary>
		private int ticksLightningStriking;

		private int ticksMeteoriteImpacting;

		/// <summary>
		/// Ticks since the last strike of a barrage; a strike fires and this resets to 0 when it
		/// reaches the spacing.
		/// </summary>
		private int ticksToNextLightningStrike;

		private int ticksToNextMeteoriteImpact;

		/// <summary>
		/// Starts true on every new instance, so DataFresh runs once on the first tick the item is
		/// worn after it is created or loaded.
		/// </summary>
		private bool canFreshNow = true;

		public static Texture2D LLSLightningStrikeOn = ContentFinder<Texture2D>.Get("LotusLandStoryUI/LightningStrikeOn", true);

        public static Texture2D LLSLightningStrikeOff = ContentFinder<Texture2D>.Get("LotusLandStoryUI/LightningStrikeOff", true);

		public static Texture2D LLSMeteoriteImpactOn = ContentFinder<Texture2D>.Get("LotusLandStoryUI/MeteoriteImpactOn", true);
		
        public static Texture2D LLSMeteoriteImpactOff = ContentFinder<Texture2D>.Get("LotusLandStoryUI/MeteoriteImpactOff", true);

		/// <summary>
		/// Copies every tuning value from the comp's props into this item's fields; if the props
		/// are not CompProperties_LightningMeteoriteApparel, the defaults stay and an error is
		/// logged.
		/// </summary>
		public override void SpawnSetup(Map map, bool respawningAfterLoad)
		{
			base.SpawnSetup(map, respawningAfterLoad);
            Comp_LightningMeteoriteApparel compThingData = base.GetComp<Comp_LightningMeteoriteApparel>();
			if (compThingData.props is CompProperties_LightningMeteoriteApparel properties)
			{
				this.ChanceGetBrainHurt = properties.chanceGetBrainHurt;

				this.TicksLightningStrikeCoolDown = properties.ticksLightningStrikeCoolDown;
				this.LightningStrikeRadius = properties.lightningStrikeRadius;
				this.LightningStrikeTimes = properties.lightningStrikeTimes;
				this.TicksBetweenLightningStrikes = properties.ticksBetweenLightningStrikes;
				this.RestLightningStrikeCost = properties.restLightningStrikeCost;
				this.FoodLightningStrikeResetCost = properties.foodLightningStrikeResetCost;

				this.TicksMeteoriteImpactCoolDown = properties.ticksMeteoriteImpactCoolDown;
				this.MeteoriteImpactRadius = properties.meteoriteImpactRadius;
				this.MeteoriteImpactTimes = properties.meteoriteImpactTimes;
				this.TicksBetweenMeteoriteImpacts = properties.ticksBetweenMeteoriteImpacts;
				this.RestMeteoriteImpactCost = properties.restMeteoriteImpactCost;
				this.FoodMeteoriteImpactResetCost = properties.foodMeteoriteImpactResetCost;
			}
			else
			{
				Log.Error("Apparel has no valid CompProperty");
			}
		}
        
        /// <summary>
        /// Repeats the copy done in SpawnSetup, then clears canFreshNow so it runs only once; props
        /// of the wrong type leave the values as they are without logging, and the flag is still
        /// cleared.
        /// </summary>
        private void DataFresh()
        {
            Comp_LightningMeteoriteApparel compThingData = base.GetComp<Comp_LightningMeteoriteApparel>();
			if (compThingData.props is CompProperties_LightningMeteoriteApparel properties)
			{
				this.ChanceGetBrainHurt = properties.chanceGetBrainHurt;

				this.TicksLightningStrikeCoolDown = properties.ticksLightningStrikeCoolDown;
				this.LightningStrikeRadius = properties.lightningStrikeRadius;
				this.LightningStrikeTimes = properties.lightningStrikeTimes;
				this.TicksBetweenLightningStrikes = properties.ticksBetweenLightningStrikes;
				this.RestLightningStrikeCost = properties.restLightningStrikeCost;
				this.FoodLightningStrikeResetCost = properties.foodLightningStrikeResetCost;

				this.TicksMeteoriteImpactCoolDown = properties.ticksMeteoriteImpactCoolDown;
				this.MeteoriteImpactRadius = properties.meteoriteImpactRadius;
				this.MeteoriteImpactTimes = properties.meteoriteImpactTimes;
				this.TicksBetweenMeteoriteImpacts = properties.ticksBetweenMeteoriteImpacts;
				this.RestMeteoriteImpactCost = properties.restMeteoriteImpactCost;
				this.FoodMeteoriteImpactResetCost = properties.foodMeteoriteImpactResetCost;
            }
            this.canFreshNow = false;
        }

		/// <summary>
		/// Cooldowns and barrages advance only while worn; the early return also pauses a running
		/// barrage and leaves canFreshNow pending until someone wears the item.
		/// </summary>
		public override void Tick()
		{
			base.Tick();
			if (this.Wearer == null)
			{
				ticksOfLightningStrike = 0;
				ticksOfMeteoriteImpact = 0;
				return;
			}
            // The counter stops rising once it reaches the cooldown, so it stays at ready until a
            // cast sets it back to 0.
            if (!IsLightningStrikeOn())
			{
                ticksOfLightningStrike++;
            }
			if (!IsMeteoriteImpactOn())
			{
				ticksOfMeteoriteImpact++;
            }
			// Trace with defaults: a cast sets 60, the gap counter reaches 6 on ticks 6, 12, … 60,
			// giving 10 strikes and ending at 0. The cooldown counter runs alongside, since the
			// cast already zeroed it.
			if (ticksLightningStriking > 0)
			{
				ticksLightningStriking--;
				ticksToNextLightningStrike++;
				if (ticksToNextLightningStrike >= TicksBetweenLightningStrikes)
				{
					ticksToNextLightningStrike = 0;
					DoLightningStrike(lightningStrikeCell);
				}
			}
			if (ticksMeteoriteImpacting > 0)
			{
				ticksMeteoriteImpacting--;
				ticksToNextMeteoriteImpact++;
				if (ticksToNextMeteoriteImpact >= TicksBetweenMeteoriteImpacts)
				{
					ticksToNextMeteoriteImpact = 0;
                    DoMeteoriteImpact(meteoriteImpactCell);
				}
			}
			if (canFreshNow)
			{
				DataFresh();
			}
        }
        
        /// <summary>
        /// Yields nothing unless the wearer is drafted and is the only selected thing. For each
        /// attack exactly one of two commands appears, the targeting command when ready or the
        /// reset when on cooldown, and both share one hotkey: Misc8 for lightning, Misc9 for
        /// meteorites.
        /// </summary>
        public override IEnumerable<Gizmo> GetWornGizmos()
		{
			if (Find.Selector.SingleSelectedThing == this.Wearer && this.Wearer.Drafted)
			{
				if (IsLightningStrikeOn())
				{
				yield return new Command_LLSTarget
                    {
                        targetingParams = lightningStrikeTarget,
						action = delegate(LocalTargetInfo target)
						{
							// Needs strictly more rest than the cost: with max 1.0 and cost 0.1
							// the level must be above 0.1 and drops by 0.1. A pawn with no rest
							// need always gets the refusal message.
							if (this.Wearer != null && this.Wearer.needs.rest != null && this.Wearer.needs.rest.CurLevel > this.Wearer.needs.rest.MaxLevel * this.RestLightningStrikeCost)
							{
								this.Wearer.needs.rest.CurLevel = this.Wearer.needs.rest.CurLevel - this.Wearer.needs.rest.MaxLevel * this.RestLightningStrikeCost;
								// Arming the barrage and zeroing the cooldown counter happen
								// together, so Tick starts firing on the next tick while this
								// gizmo gives way to the reset command.
								ticksLightningStriking = this.LightningStrikeTimes * this.TicksBetweenLightningStrikes;
								lightningStrikeCell = target.Cell;
								this.ticksOfLightningStrike = 0;
							}
							else
                            {
                                Messages.Message("LLSNoEnoughRestToDoLightningStrike".Translate(), this.Wearer, MessageTypeDefOf.NegativeEvent);
                            }
						},
                        defaultLabel = "LLSLightningStrikeOnLabel".Translate(),
                        defaultDesc = "LLSLightningStrikeOnDESC".Translate(),
						icon = LLSLightningStrikeOn,
						hotKey = KeyBindingDefOf.Misc8
					};
				}
				if (!IsLightningStrikeOn())
				{
                    yield return new Command_Action
					{
                        action = delegate
						{
                            // Pawns without a food need pay with the item itself: 40 hit points
                            // per reset, and the item vanishes at 0 or below.
                            if (this.Wearer.needs.food == null)
							{
								this.HitPoints -= 40;
                                this.ticksOfLightningStrike = this.TicksLightningStrikeCoolDown;
								// Both payment paths make the same ChanceGetBrainHurt roll for 1
								// to 5 flame damage to the wearer's brain, skipped if no brain
								// part is found.
								if (Rand.Chance(this.ChanceGetBrainHurt))
                                {
									BodyPartRecord brain = this.Wearer.health.hediffSet.GetBrain();
                                    if (brain != null)
									{
										this.Wearer.TakeDamage(new DamageInfo(DamageDefOf.Flame, Rand.RangeInclusive(1, 5), -1f, this.Wearer, brain, def, DamageInfo.SourceCategory.ThingOrUnknown));
                                    }
                                }
								if (this.HitPoints <= 0)
                                {
                                    // Destroyed last, so the brain damage above still finds
                                    // the Wearer.
                                    this.Destroy(DestroyMode.Vanish);
                                }
                            }
							else if (this.Wearer != null && this.Wearer.needs.food.CurLevel > this.Wearer.needs.food.MaxLevel * this.FoodLightningStrikeResetCost)
							{
								// Setting the counter straight to the cooldown makes
								// IsLightningStrikeOn true at once, and Tick then holds it there.
								this.Wearer.needs.food.CurLevel = this.Wearer.needs.food.CurLevel - this.Wearer.needs.food.MaxLevel * this.FoodLightningStrikeResetCost;
								this.ticksOfLightningStrike = this.TicksLightningStrikeCoolDown;
								if (Rand.Chance(this.ChanceGetBrainHurt))
								{
									BodyPartRecord brain2 = this.Wearer.health.hediffSet.GetBrain();
									if (brain2 != null)
									{
										this.Wearer.TakeDamage(new DamageInfo(DamageDefOf.Flame, Rand.RangeInclusive(1, 5), -1f, this.Wearer, brain2, def, DamageInfo.SourceCategory.ThingOrUnknown));
									}
								}
							}
                            else
                            {
								Messages.Message("LLSNoEnoughFoodToReset".Translate(), this.Wearer, MessageTypeDefOf.NegativeEvent);
							}
                        },
						defaultLabel = "LLSLightningStrikeOffLabel".Translate(),
                        defaultDesc = "LLSLightningStrikeOffDESC".Translate(),
                        icon = LLSLightningStrikeOff,
                        hotKey = KeyBindingDefOf.Misc8
					};
				}
				if (IsMeteoriteImpactOn())
				{
                    yield return new Command_LLSTarget
					{
                        targetingParams = meteoriteImpactTarget,
						action = delegate(LocalTargetInfo target)
						{
							// Same rest check as the lightning command with the meteorite cost;
							// the barrage lasts MeteoriteImpactTimes ×
							// TicksBetweenMeteoriteImpacts ticks.
							if (this.Wearer != null && this.Wearer.needs.rest != null && this.Wearer.needs.rest.CurLevel > this.Wearer.needs.rest.MaxLevel * this.RestMeteoriteImpactCost)
							{
								this.Wearer.needs.rest.CurLevel = this.Wearer.needs.rest.CurLevel - this.Wearer.needs.rest.MaxLevel * this.RestMeteoriteImpactCost;
								ticksMeteoriteImpacting = this.MeteoriteImpactTimes * this.TicksBetweenMeteoriteImpacts;
								meteoriteImpactCell = target.Cell;
								this.ticksOfMeteoriteImpact = 0;
							}
							else
                            {
                                Messages.Message("LLSNoEnoughRestToDoMeteoriteImpact".Translate(), this.Wearer, MessageTypeDefOf.NegativeEvent);
                            }
                        },
                        defaultLabel = "LLSMeteoriteImpactOnLabel".Translate(),
                        defaultDesc = "LLSMeteoriteImpactOnDESC".Translate(),
						icon = LLSMeteoriteImpactOn,
						hotKey = KeyBindingDefOf.Misc9
					};
				}
				if (!IsMeteoriteImpactOn())
				{
                    yield return new Command_Action
					{
                        action = delegate
						{
                            // Mirrors the lightning reset: item hit points when there is no food
                            // need, otherwise food, with the same brain-damage roll; only the
                            // counter and cost fields differ.
                            if (this.Wearer.needs.food == null)
							{
								this.HitPoints -= 40;
                                this.ticksOfMeteoriteImpact = this.TicksMeteoriteImpactCoolDown;
								if (Rand.Chance(this.ChanceGetBrainHurt))
                                {
									BodyPartRecord brain = this.Wearer.health.hediffSet.GetBrain();
                                    if (brain != null)
									{
										this.Wearer.TakeDamage(new DamageInfo(DamageDefOf.Flame, Rand.RangeInclusive(1, 5), -1f, this.Wearer, brain, def, DamageInfo.SourceCategory.ThingOrUnknown));
                                    }
                                }
								if (this.HitPoints <= 0)
                                {
                                    this.Destroy(DestroyMode.Vanish);
                                }
                            }
							else if (this.Wearer != null && this.Wearer.needs.food.CurLevel > this.Wearer.needs.food.MaxLevel * this.FoodMeteoriteImpactResetCost)
							{
								this.Wearer.needs.food.CurLevel = this.Wearer.needs.food.CurLevel - this.Wearer.needs.food.MaxLevel * this.FoodMeteoriteImpactResetCost;
								this.ticksOfMeteoriteImpact = this.TicksMeteoriteImpactCoolDown;
								if (Rand.Chance(this.ChanceGetBrainHurt))
								{
									BodyPartRecord brain2 = this.Wearer.health.hediffSet.GetBrain();
									if (brain2 != null)
									{
										this.Wearer.TakeDamage(new DamageInfo(DamageDefOf.Flame, Rand.RangeInclusive(1, 5), -1f, this.Wearer, brain2, def, DamageInfo.SourceCategory.ThingOrUnknown));
									}
								}
							}
                            else
                            {
								Messages.Message("LLSNoEnoughFoodToReset".Translate(), this.Wearer, MessageTypeDefOf.NegativeEvent);
							}
                        },
						defaultLabel = "LLSMeteoriteImpactOffLabel".Translate(),
                        defaultDesc = "LLSMeteoriteImpactOffDESC".Translate(),
						icon = LLSMeteoriteImpactOff,
						hotKey = KeyBindingDefOf.Misc9
					};
				}
			}
			yield break;
		}

		/// <summary>
		/// Ready once the counter has reached the cooldown; with a cooldown of 0 the attack is
		/// always ready.
		/// </summary>
		private bool IsLightningStrikeOn()
		{
			if (ticksOfLightningStrike >= TicksLightningStrikeCoolDown)
            {
                return true;
            }
            return false;
		}
		
		private bool IsMeteoriteImpactOn()
		{
			if (ticksOfMeteoriteImpact >= TicksMeteoriteImpactCoolDown)
            {
                return true;
            }
            return false;
		}

		/// <summary>
		/// Picks a random cell within the radius around the target; index 0 of the radial pattern
		/// is the target itself, so the offset is skipped for it. A cell off the map gets no strike.
		/// </summary>
		private void DoLightningStrike(IntVec3 cell)
		{
			int cellCount = GenRadial.NumCellsInRadius(LightningStrikeRadius);
			// Rand.Range with ints leaves out the upper bound, so each cell of the radial pattern
			// within the radius, the centre included, is equally likely.
			int cellIndex = Rand.Range(0, cellCount);
			if (cellIndex > 0)
			{
				cell += GenRadial.RadialPattern[cellIndex];
			}
			if (!cell.InBounds(base.MapHeld))
			{
				return;
			}
			// MapHeld is the wearer's map while the item is worn, so strikes land on the map the
			// wearer stands on.
			base.MapHeld.weatherManager.eventHandler.AddEvent(new WeatherEvent_LightningStrike(base.MapHeld, cell));
		}
        
		/// <summary>
		/// Same cell choice as DoLightningStrike over the larger meteorite radius, then drops an
		/// LLSFlareIncoming skyfaller there; off-map picks are skipped, so a barrage near an edge
		/// can land fewer than MeteoriteImpactTimes impacts.
		/// </summary>
		private void DoMeteoriteImpact(IntVec3 cell)
        {
            int cellCount = GenRadial.NumCellsInRadius(MeteoriteImpactRadius);
			int cellIndex = Rand.Range(0, cellCount);
			if (cellIndex > 0)
			{
				cell += GenRadial.RadialPattern[cellIndex];
			}
			if (!cell.InBounds(base.MapHeld))
			{
				return;
			}
			SkyfallerMaker.SpawnSkyfaller(LLSThingDefOf.LLSFlareIncoming, cell, base.MapHeld);
        }
	}
}
