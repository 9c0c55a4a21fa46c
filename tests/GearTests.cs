using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LotusLandStory;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays the repo's own mod folder on the stand-in game, as the game and the player do.</summary>
public class GearTests
{
	/// <summary>
	/// Ability names that build the keyed text keys: "PowerBeam" gives LLSPowerBeamOnLabel,
	/// LLSPowerBeamOffDESC and LLSNoEnoughRestToDoPowerBeam, among others.
	/// </summary>
	private static readonly string[] Abilities = { "Transfer", "PowerBeam", "PsychicShock", "LightningStrike", "MeteoriteImpact" };
	/// <summary>
	/// The cell every Click offers: 15 cells from Ann's (10, 10) on both axes, about 21.2 cells
	/// away.
	/// </summary>
	private static readonly IntVec3 Target = new IntVec3(25, 0, 25);

	/// <summary>
	/// Set by Load and used by Spawn, Tick and the assertions, so each test calls Load before
	/// anything else.
	/// </summary>
	private Map map;

	private Map Load()
	{
		string folder = AppContext.BaseDirectory;
		// Stops at the first folder holding About/About.xml; if there is none, GetDirectoryName
		// reaches null above the root and Path.Combine throws.
		while (!File.Exists(Path.Combine(folder, "About", "About.xml")))
		{
			folder = Path.GetDirectoryName(folder);
		}
		// These lists and the selection outlive a test, so they are cleared before loading, which
		// leaves any errors the loading logs for the test to see.
		Log.errors.Clear();
		Messages.received.Clear();
		Find.Selector.ClearSelection();
		LoadedModManager.LoadMod(folder);
		return map = new Map(50, 50);
	}

	private static ThingDef Def(string defName) => DefDatabase<ThingDef>.GetNamed(defName);

	/// <summary>
	/// Sets a field on the def's first comp properties by reflection. Gear made afterwards gets
	/// that same object as its props, and the next Load builds the defs anew from XML, so the
	/// change lasts for one test. A wrong field name gives a NullReferenceException.
	/// </summary>
	private static void SetProp(string defName, string field, object value)
	{
		CompProperties props = Def(defName).comps[0];
		props.GetType().GetField(field).SetValue(props, value);
	}

	private Pawn Spawn(string name, int x, int z, bool humanlike = true, bool hasFood = true) =>
		(Pawn)GenSpawn.Spawn(new Pawn(name, humanlike, hasFood), new IntVec3(x, 0, z), map);

	/// <summary>A drafted, alone selected colonist wearing new gear of the def, after the given ticks.</summary>
	private (Pawn, Apparel) Wearer(string defName, int ticks, bool hasFood = true)
	{
		Pawn pawn = Spawn("Ann", 10, 10, true, hasFood);
		Apparel gear = (Apparel)ThingMaker.MakeThing(Def(defName));
		pawn.apparel.Wear(gear);
		Find.Selector.ClearSelection();
		Find.Selector.Select(pawn);
		pawn.Drafted = true;
		Tick(ticks);
		return (pawn, gear);
	}

	private void Tick(int ticks)
	{
		for (int i = 0; i < ticks; i++)
		{
			map.MapTick();
		}
	}

	/// <summary>
	/// Every worn gizmo is cast to Command, so a gizmo of any other kind throws
	/// InvalidCastException.
	/// </summary>
	private static List<Command> Gizmos(Pawn pawn) => pawn.apparel.WornApparel.SelectMany(a => a.GetWornGizmos()).Cast<Command>().ToList();

	/// <summary>
	/// Matches on the translated label; a key missing from the keyed text logs an error and then
	/// matches only a label equal to the key. Null when nothing matches.
	/// </summary>
	private static Command Gizmo(Pawn pawn, string labelKey) => Gizmos(pawn).FirstOrDefault(c => c.defaultLabel == labelKey.Translate());

	/// <summary>Clicks the gizmo and, for a targeted one, picks the target cell.</summary>
	private static void Click(Pawn pawn, string labelKey)
	{
		// A missing gizmo gives a NullReferenceException here. For a gizmo that begins no
		// targeting, TargetCell does nothing unless a targeting from an earlier click is still
		// pending.
		Gizmo(pawn, labelKey).ProcessInput(new Event());
		Find.Targeter.TargetCell(Target);
	}

	/// <summary>
	/// The flame damage's injury on the brain part; more than one of them makes SingleOrDefault
	/// throw.
	/// </summary>
	private static Hediff BrainBurn(Pawn pawn) => pawn.health.hediffSet.hediffs.SingleOrDefault(h => h.def == DamageDefOf.Flame.hediff && h.Part.label == "brain");

	[Fact]
	public void LoadingTheModFolderGivesTheGearItsClassesPropertiesTexturesAndKeys()
	{
		Load();
		var gear = new Dictionary<string, (Type, Type)>
		{
			["LLSTransferApparel"] = (typeof(TransferApparel), typeof(CompProperties_TransferApparel)),
			["LLSPowerBeamApparel"] = (typeof(PowerBeamApparel), typeof(CompProperties_PowerBeamApparel)),
			["LLSPsychicShockApparel"] = (typeof(PsychicShockApparel), typeof(CompProperties_PsychicShockApparel)),
			["LLSLightningMeteoriteApparel"] = (typeof(LightningMeteoriteApparel), typeof(CompProperties_LightningMeteoriteApparel)),
		};
		foreach (var (defName, (thingClass, propsClass)) in gear)
		{
			ThingDef def = Def(defName);
			Assert.Equal(thingClass, def.thingClass);
			Assert.Equal(propsClass, Assert.Single(def.comps).GetType());
			Assert.Equal(TickerType.Normal, def.tickerType);
			Assert.NotNull(ContentFinder<Texture2D>.Get(def.graphicData.texPath));
			// Every public static field of the gear class must be non-null once loading is done.
			foreach (FieldInfo icon in thingClass.GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				Assert.NotNull(icon.GetValue(null));
			}
		}
		// The DefOf field must hold the very instance loaded from XML.
		Assert.Same(Def("LLSFlareIncoming"), LLSThingDefOf.LLSFlareIncoming);
		Assert.Equal(typeof(Skyfaller), LLSThingDefOf.LLSFlareIncoming.thingClass);
		// Five abilities give four On/Off label and DESC keys each, plus one rest message each,
		// plus the food message: 26 keys.
		IEnumerable<string> keys = Abilities.SelectMany(a => new[] { "On", "Off" }.SelectMany(s => new[] { "LLS" + a + s + "Label", "LLS" + a + s + "DESC" }))
			.Concat(Abilities.Select(a => "LLSNoEnoughRestToDo" + a)).Append("LLSNoEnoughFoodToReset");
		Assert.All(keys, key => Assert.True(Translator.keyed.ContainsKey(key), key));
		// A DefOf field with no matching def logs an error without failing the load, so this check
		// catches it.
		Assert.Empty(Log.errors);
	}

	[Fact]
	public void TeleportMovesTheWearerForRestAndRestartsTheCooldown()
	{
		Load();
		(Pawn ann, _) = Wearer("LLSTransferApparel", 600);
		Click(ann, "LLSTransferOnLabel");
		Assert.Equal(Target, ann.Position);
		// Rest falls from full (1) to 0.9, compared to 4 decimal places.
		Assert.Equal(0.9f, ann.needs.rest.CurLevel, 4);
		Assert.Equal(JobCondition.InterruptForced, Assert.Single(ann.jobs.endedJobs));
		// Afterwards the Off gizmo is the only one, so the cooldown has begun again.
		Assert.Equal("LLSTransferOffLabel".Translate(), Assert.Single(Gizmos(ann)).defaultLabel);
	}

	[Fact]
	public void PowerBeamStrikesThePickedCell()
	{
		Load();
		(Pawn ann, Apparel gear) = Wearer("LLSPowerBeamApparel", 3000);
		Click(ann, "LLSPowerBeamOnLabel");
		PowerBeam beam = Assert.Single(map.things.OfType<PowerBeam>());
		Assert.Equal(Target, beam.Position);
		// The beam must carry a 600-tick duration, Ann as instigator and the gear's def as weapon,
		// and it must be started, not just spawned.
		Assert.Equal(600, beam.duration);
		Assert.Same(ann, beam.instigator);
		Assert.Same(gear.def, beam.weaponDef);
		Assert.True(beam.started);
		Assert.Equal(0.8f, ann.needs.rest.CurLevel, 4);
	}

	[Fact]
	public void PsychicShockBreaksOrShocksEveryLivingPawnInItsRadiusAlone()
	{
		Load();
		(Pawn ann, _) = Wearer("LLSPsychicShockApparel", 3000);
		// 20 pawns at x 20 to 24 and z 25 to 28: i = 19 gives (24, 28). The farthest from Target,
		// (20, 28), is about 5.8 cells away.
		List<Pawn> near = Enumerable.Range(0, 20).Select(i => Spawn("Near" + i, 20 + i / 4, 25 + i % 4)).ToList();
		// The animal stands 5 cells from Target, Dead 1 cell and Far 11 cells.
		Pawn animal = Spawn("Animal", 25, 30, false);
		Pawn dead = Spawn("Dead", 25, 26);
		dead.Dead = true;
		Pawn far = Spawn("Far", 25, 36);
		// Seeding just before the click fixes which pawns break and which are shocked, so the
		// Contains checks below repeat from run to run.
		Rand.Seed = 1;
		Click(ann, "LLSPsychicShockOnLabel");
		var states = new[] { MentalStateDefOf.Berserk, MentalStateDefOf.WanderSad, MentalStateDefOf.WanderPsychotic };
		foreach (Pawn pawn in near.Append(animal))
		{
			MentalStateDef state = pawn.mindState.mentalStateHandler.CurStateDef;
			Hediff shock = pawn.health.hediffSet.hediffs.SingleOrDefault();
			// Each pawn must have exactly one outcome: one of the three mental states with no
			// hediff, or no state and a psychic shock on the brain.
			Assert.True(state == null ? shock.def == HediffDefOf.PsychicShock && shock.Part.label == "brain" : states.Contains(state) && shock == null, pawn.LabelShort);
		}
		Assert.Contains(near, p => p.mindState.mentalStateHandler.CurStateDef != null);
		Assert.Contains(near, p => p.health.hediffSet.hediffs.Any());
		Assert.Null(animal.mindState.mentalStateHandler.CurStateDef);
		foreach (Pawn untouched in new[] { dead, far, ann })
		{
			Assert.Null(untouched.mindState.mentalStateHandler.CurStateDef);
			Assert.Empty(untouched.health.hediffSet.hediffs);
		}
		Assert.Equal(0.8f, ann.needs.rest.CurLevel, 4);
	}

	[Fact]
	public void LightningBarrageStrikesOnceEverySixTicksWithinItsRadius()
	{
		Load();
		(Pawn ann, _) = Wearer("LLSLightningMeteoriteApparel", 1500);
		Click(ann, "LLSLightningStrikeOnLabel");
		// This is the live list itself, so it grows as the later ticks run.
		List<WeatherEvent> strikes = map.weatherManager.eventHandler.LiveEvents;
		Tick(6);
		Assert.Single(strikes);
		// After 206 ticks, one strike every 6 ticks would make 34, so exactly 10 means the barrage
		// stops after ten strikes.
		Tick(200);
		Assert.Equal(10, strikes.Count);
		Assert.All(strikes.Cast<WeatherEvent_LightningStrike>(), s => Assert.True(s.strikeLoc.InHorDistOf(Target, 5f), s.strikeLoc.ToString()));
		Assert.Equal(0.9f, ann.needs.rest.CurLevel, 4);
	}

	[Fact]
	public void MeteoriteBarrageDropsTheDefsNumberOfFlaresWithinItsRadius()
	{
		Load();
		// 300 flares one tick apart can all land within the 400 ticks below; the 2400 ticks before
		// the click are the cooldown paired with MeteoriteImpact.
		SetProp("LLSLightningMeteoriteApparel", "meteoriteImpactTimes", 300);
		SetProp("LLSLightningMeteoriteApparel", "ticksBetweenMeteoriteImpacts", 1);
		(Pawn ann, _) = Wearer("LLSLightningMeteoriteApparel", 2400);
		Click(ann, "LLSMeteoriteImpactOnLabel");
		Tick(400);
		List<Skyfaller> flares = map.things.OfType<Skyfaller>().ToList();
		Assert.Equal(300, flares.Count);
		Assert.All(flares, f => Assert.Same(LLSThingDefOf.LLSFlareIncoming, f.def));
		Assert.All(flares, f => Assert.True(f.Position.InHorDistOf(Target, 10f), f.Position.ToString()));
		// At least one flare must land beyond 9 cells, so the spread reaches out to the 10-cell
		// edge.
		Assert.Contains(flares, f => !f.Position.InHorDistOf(Target, 9f));
	}

	[Theory]
	[InlineData("LLSTransferApparel", "Transfer", 0.2f)]
	[InlineData("LLSPowerBeamApparel", "PowerBeam", 0.4f)]
	[InlineData("LLSPsychicShockApparel", "PsychicShock", 0.4f)]
	[InlineData("LLSLightningMeteoriteApparel", "LightningStrike", 0.2f)]
	[InlineData("LLSLightningMeteoriteApparel", "MeteoriteImpact", 0.2f)]
	public void ResetPaysFoodAndMakesTheAbilityReadyOnlyWithEnoughFood(string defName, string ability, float foodCost)
	{
		Load();
		// A chance of 1 makes the brain burn certain whenever a reset goes through.
		SetProp(defName, "chanceGetBrainHurt", 1f);
		(Pawn ann, _) = Wearer(defName, 1);
		// Food exactly at the cost is refused: the message comes, food stays, no On gizmo appears
		// and no burn is given.
		ann.needs.food.CurLevel = foodCost;
		Click(ann, "LLS" + ability + "OffLabel");
		Assert.Equal("LLSNoEnoughFoodToReset".Translate(), Assert.Single(Messages.received));
		Assert.Equal(foodCost, ann.needs.food.CurLevel);
		Assert.Null(Gizmo(ann, "LLS" + ability + "OnLabel"));
		Assert.Empty(ann.health.hediffSet.hediffs);

		ann.needs.food.CurLevel = 1f;
		Click(ann, "LLS" + ability + "OffLabel");
		// With food at 1, the reset leaves 1 minus the cost, for example 0.6 after PowerBeam's
		// 0.4, and gives a burn of severity 1 to 5.
		Assert.Equal(1f - foodCost, ann.needs.food.CurLevel, 4);
		Assert.NotNull(Gizmo(ann, "LLS" + ability + "OnLabel"));
		Assert.InRange(BrainBurn(ann).Severity, 1f, 5f);
	}

	[Theory]
	[InlineData("LLSTransferApparel", "Transfer", 40)]
	[InlineData("LLSPowerBeamApparel", "PowerBeam", 100)]
	[InlineData("LLSPsychicShockApparel", "PsychicShock", 60)]
	[InlineData("LLSLightningMeteoriteApparel", "LightningStrike", 40)]
	[InlineData("LLSLightningMeteoriteApparel", "MeteoriteImpact", 40)]
	public void ResetWithoutAFoodNeedPaysTheGearsHitPointsAndDestroysItAtZero(string defName, string ability, int hitPointCost)
	{
		Load();
		SetProp(defName, "chanceGetBrainHurt", 1f);
		(Pawn ann, Apparel gear) = Wearer(defName, 1, hasFood: false);
		Click(ann, "LLS" + ability + "OffLabel");
		// With no food need, the reset is paid in gear hit points: if the def's maximum were 100,
		// Transfer's 40 would leave 60.
		Assert.Equal(gear.MaxHitPoints - hitPointCost, gear.HitPoints);
		Assert.NotNull(Gizmo(ann, "LLS" + ability + "OnLabel"));
		Assert.NotNull(BrainBurn(ann));

		ann.apparel.Remove(gear);
		// Hediffs are cleared first so that BrainBurn finds only the new burn, not two.
		ann.health.hediffSet.hediffs.Clear();
		gear = (Apparel)ThingMaker.MakeThing(Def(defName));
		// The hit points equal the cost, so paying them leaves 0, which destroys the gear and
		// takes it off Ann; the burn is still given.
		gear.HitPoints = hitPointCost;
		ann.apparel.Wear(gear);
		Tick(1);
		Click(ann, "LLS" + ability + "OffLabel");
		Assert.True(gear.Destroyed);
		Assert.Empty(ann.apparel.WornApparel);
		Assert.NotNull(BrainBurn(ann));
	}

	[Theory]
	[InlineData("LLSTransferApparel", "Transfer", 600, 0.1f)]
	[InlineData("LLSPowerBeamApparel", "PowerBeam", 3000, 0.2f)]
	[InlineData("LLSPsychicShockApparel", "PsychicShock", 3000, 0.2f)]
	[InlineData("LLSLightningMeteoriteApparel", "LightningStrike", 1500, 0.1f)]
	[InlineData("LLSLightningMeteoriteApparel", "MeteoriteImpact", 2400, 0.1f)]
	public void TooLittleRestGivesTheMessageAndChangesNothingElse(string defName, string ability, int coolDown, float restCost)
	{
		Load();
		(Pawn ann, _) = Wearer(defName, coolDown);
		// Bob stands on Target, so any beam, shock, strike or teleport there would show in the
		// checks below.
		Spawn("Bob", 25, 25);
		// Rest exactly at the cost is refused, just as food at the cost is refused in the reset
		// test.
		ann.needs.rest.CurLevel = restCost;
		int things = map.things.Count;
		Click(ann, "LLS" + ability + "OnLabel");
		// 300 ticks give any delayed strike, flare or beam time to appear before the checks that
		// nothing changed.
		Tick(300);
		Assert.Equal(("LLSNoEnoughRestToDo" + ability).Translate(), Assert.Single(Messages.received));
		Assert.Equal(restCost, ann.needs.rest.CurLevel);
		Assert.NotNull(Gizmo(ann, "LLS" + ability + "OnLabel"));
		Assert.Equal(new IntVec3(10, 0, 10), ann.Position);
		Assert.Empty(ann.jobs.endedJobs);
		Assert.Equal(things, map.things.Count);
		Assert.Empty(map.weatherManager.eventHandler.LiveEvents);
		Assert.All(map.mapPawns.AllPawnsSpawned, p => Assert.Null(p.mindState.mentalStateHandler.CurStateDef));
	}

	[Theory]
	[InlineData("LLSTransferApparel")]
	[InlineData("LLSPowerBeamApparel")]
	[InlineData("LLSPsychicShockApparel")]
	[InlineData("LLSLightningMeteoriteApparel")]
	public void GizmosShowOnlyForADraftedWearerWhoAloneIsSelected(string defName)
	{
		Load();
		(Pawn ann, _) = Wearer(defName, 1);
		Assert.NotEmpty(Gizmos(ann));
		ann.Drafted = false;
		// Undrafting alone hides the gizmos.
		Assert.Empty(Gizmos(ann));
		ann.Drafted = true;
		// A second selected pawn hides them even though Ann is still selected and drafted; an
		// empty selection hides them too.
		Find.Selector.Select(Spawn("Bob", 20, 20));
		Assert.Empty(Gizmos(ann));
		Find.Selector.ClearSelection();
		Assert.Empty(Gizmos(ann));
	}

	[Theory]
	[InlineData("LLSTransferApparel", "Transfer", "ticksTransferCoolDown", false)]
	[InlineData("LLSTransferApparel", "Transfer", "ticksTransferCoolDown", true)]
	[InlineData("LLSPowerBeamApparel", "PowerBeam", "ticksPowerBeamCoolDown", false)]
	[InlineData("LLSPowerBeamApparel", "PowerBeam", "ticksPowerBeamCoolDown", true)]
	[InlineData("LLSPsychicShockApparel", "PsychicShock", "ticksCoolDownPsychicShock", false)]
	[InlineData("LLSPsychicShockApparel", "PsychicShock", "ticksCoolDownPsychicShock", true)]
	[InlineData("LLSLightningMeteoriteApparel", "LightningStrike", "ticksLightningStrikeCoolDown", false)]
	[InlineData("LLSLightningMeteoriteApparel", "LightningStrike", "ticksLightningStrikeCoolDown", true)]
	public void CooldownTakesTheDefsTicksCountsOnlyWhileWornAndStartsOverWhenTakenOff(string defName, string ability, string coolDownField, bool spawnedFirst)
	{
		Load();
		// With a 10-tick cooldown, two spells of 9 worn ticks with 5 unworn ticks between add up
		// to 18 yet leave it unready, so taking the gear off starts the count over; 10 worn ticks
		// at the end make it ready.
		SetProp(defName, coolDownField, 10);
		Pawn ann = Spawn("Ann", 10, 10);
		ann.Drafted = true;
		Find.Selector.Select(ann);
		Apparel gear = (Apparel)ThingMaker.MakeThing(Def(defName));
		if (spawnedFirst)
		{
			GenSpawn.Spawn(gear, ann.Position, map);
			// 20 ticks lying on the ground come first and must not count toward the cooldown.
			Tick(20);
		}
		for (int wearing = 0; wearing < 2; wearing++)
		{
			ann.apparel.Wear(gear);
			Tick(9);
			Assert.Null(Gizmo(ann, "LLS" + ability + "OnLabel"));
			ann.apparel.Remove(gear);
			GenSpawn.Spawn(gear, ann.Position, map);
			Tick(5);
		}
		ann.apparel.Wear(gear);
		Tick(10);
		Assert.NotNull(Gizmo(ann, "LLS" + ability + "OnLabel"));
		// Wear despawns the lying gear each time, and nothing may log an error along the way.
		Assert.Empty(Log.errors);
	}

	[Theory]
	[InlineData("LLSTransferApparel")]
	[InlineData("LLSPowerBeamApparel")]
	[InlineData("LLSPsychicShockApparel")]
	[InlineData("LLSLightningMeteoriteApparel")]
	public void UnwornDamagedGearRepairsOnePointEvery600TicksUpToItsMaximum(string defName)
	{
		Load();
		(Pawn ann, Apparel worn) = Wearer(defName, 0);
		// Gear Ann wears at 10 hit points must still be at 10 after 2400 ticks: only unworn gear
		// repairs.
		worn.HitPoints = 10;
		Apparel gear = (Apparel)GenSpawn.Spawn(Def(defName), new IntVec3(5, 0, 5), map);
		gear.HitPoints = gear.MaxHitPoints - 2;
		// 599 ticks leave the lying gear 2 short and the 600th adds 1; 1800 more ticks would add
		// 3, but the gear stops at its maximum.
		Tick(599);
		Assert.Equal(gear.MaxHitPoints - 2, gear.HitPoints);
		Tick(1);
		Assert.Equal(gear.MaxHitPoints - 1, gear.HitPoints);
		Tick(1800);
		Assert.Equal(gear.MaxHitPoints, gear.HitPoints);
		Assert.Equal(10, worn.HitPoints);
	}
}
