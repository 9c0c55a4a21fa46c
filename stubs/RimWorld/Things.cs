// Plain stand-in for the game's things and maps, written from the mod's calls; not the game.
// The game's own damage, fire, drawing and sound are not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

namespace Verse
{
	public enum DestroyMode { Vanish }

	public class Thing
	{
		public ThingDef def;
		public IntVec3 Position;
		public int HitPoints;
		public bool Destroyed;

		public Map Map { get; private set; }

		public bool Spawned => Map != null;

		public virtual Map MapHeld => Map;

		public int MaxHitPoints => def.MaxHitPoints;

		public virtual void SpawnSetup(Map map, bool respawningAfterLoad)
		{
			Map = map;
			map.things.Add(this);
		}

		/// <summary>
		/// Unlike the game, which logs an error for a thing that is not spawned, this throws a
		/// NullReferenceException then, because Map is null.
		/// </summary>
		public void DeSpawn()
		{
			Map.things.Remove(this);
			Map = null;
		}

		public virtual void Destroy(DestroyMode mode = DestroyMode.Vanish)
		{
			if (Spawned)
			{
				DeSpawn();
			}
			Destroyed = true;
		}

		/// <summary>
		/// Subtracts the amount straight from hit points, with no armour or damage worker as in the
		/// game.
		/// </summary>
		public virtual void TakeDamage(DamageInfo dinfo)
		{
			HitPoints -= (int)dinfo.Amount;
			if (HitPoints <= 0)
			{
				Destroy();
			}
		}

		public virtual void Tick() { }
	}

	public class ThingWithComps : Thing
	{
		public List<ThingComp> comps = new List<ThingComp>();

		public T GetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();

		public override void Tick()
		{
			foreach (ThingComp comp in comps)
			{
				comp.CompTick();
			}
		}
	}

	public class ThingComp
	{
		public ThingWithComps parent;
		public CompProperties props;

		public virtual void CompTick() { }
	}

	public static class ThingMaker
	{
		/// <summary>Makes an instance of the def's thingClass, with one comp per comps entry and full hit points.</summary>
		public static Thing MakeThing(ThingDef def)
		{
			Thing thing = (Thing)Activator.CreateInstance(def.thingClass);
			thing.def = def;
			thing.HitPoints = thing.MaxHitPoints;
			if (thing is ThingWithComps withComps)
			{
				foreach (CompProperties props in def.comps)
				{
					ThingComp comp = (ThingComp)Activator.CreateInstance(props.compClass);
					comp.parent = withComps;
					comp.props = props;
					withComps.comps.Add(comp);
				}
			}
			return thing;
		}
	}

	public static class GenSpawn
	{
		public static Thing Spawn(ThingDef def, IntVec3 loc, Map map) => Spawn(ThingMaker.MakeThing(def), loc, map);

		/// <summary>
		/// There is no bounds check here, unlike the game, which logs an error and spawns nothing
		/// outside the map.
		/// </summary>
		public static Thing Spawn(Thing thing, IntVec3 loc, Map map)
		{
			thing.Position = loc;
			thing.SpawnSetup(map, false);
			return thing;
		}
	}

	public struct DamageInfo
	{
		public enum SourceCategory { ThingOrUnknown }

		public DamageInfo(DamageDef def, float amount, float angle = -1f, Thing instigator = null, BodyPartRecord hitPart = null, ThingDef weapon = null, SourceCategory category = SourceCategory.ThingOrUnknown)
		{
			Def = def;
			Amount = amount;
			Instigator = instigator;
			HitPart = hitPart;
			Weapon = weapon;
		}

		public DamageDef Def { get; }
		public float Amount { get; }
		public Thing Instigator { get; }
		public BodyPartRecord HitPart { get; }
		public ThingDef Weapon { get; }
	}

	public class Map
	{
		public IntVec3 Size;
		public List<Thing> things = new List<Thing>();
		public MapPawns mapPawns;
		public WeatherManager weatherManager = new WeatherManager();

		public Map(int sizeX, int sizeZ)
		{
			Size = new IntVec3(sizeX, 0, sizeZ);
			mapPawns = new MapPawns(this);
		}

		/// <summary>One game tick: the spawned things whose def ticks normally, pawns among them.</summary>
		public void MapTick()
		{
			foreach (Thing thing in things.ToList())
			{
				if (thing.Map == this && thing.def.tickerType == TickerType.Normal)
				{
					thing.Tick();
				}
			}
		}
	}

	public class MapPawns
	{
		private readonly Map map;

		public MapPawns(Map map)
		{
			this.map = map;
		}

		public List<Pawn> AllPawnsSpawned => map.things.OfType<Pawn>().ToList();
	}

	public class WeatherManager
	{
		public WeatherEventHandler eventHandler = new WeatherEventHandler();
	}

	public class WeatherEventHandler
	{
		public List<WeatherEvent> LiveEvents = new List<WeatherEvent>();

		public void AddEvent(WeatherEvent newEvent) => LiveEvents.Add(newEvent);
	}

	public abstract class WeatherEvent
	{
		public Map map;

		protected WeatherEvent(Map map)
		{
			this.map = map;
		}
	}
}

namespace RimWorld
{
	public class Apparel : ThingWithComps
	{
		public Pawn Wearer { get; internal set; }

		public override Map MapHeld => Map ?? Wearer?.MapHeld;

		public override void Destroy(DestroyMode mode = DestroyMode.Vanish)
		{
			Wearer?.apparel.Remove(this);
			base.Destroy(mode);
		}

		/// <summary>
		/// Yields nothing, unlike the game, whose apparel yields its comps' worn gizmos; gear shows
		/// gizmos here only through its own override.
		/// </summary>
		public virtual IEnumerable<Gizmo> GetWornGizmos()
		{
			yield break;
		}
	}

	/// <summary>Keeps what it was given and whether its strike started; the beam's fire and damage are not rebuilt.</summary>
	public class PowerBeam : ThingWithComps
	{
		public int duration;
		public Thing instigator;
		public ThingDef weaponDef;
		public bool started;

		public void StartStrike() => started = true;
	}

	/// <summary>Stays where it was spawned; its fall and impact are not rebuilt.</summary>
	public class Skyfaller : ThingWithComps { }

	public static class SkyfallerMaker
	{
		public static Skyfaller SpawnSkyfaller(ThingDef skyfaller, IntVec3 pos, Map map) => (Skyfaller)GenSpawn.Spawn(skyfaller, pos, map);
	}

	/// <summary>Keeps the cell it strikes; the flash, fire and damage are not rebuilt.</summary>
	public class WeatherEvent_LightningStrike : WeatherEvent
	{
		public IntVec3 strikeLoc;

		public WeatherEvent_LightningStrike(Map map, IntVec3 forcedStrikeLoc) : base(map)
		{
			strikeLoc = forcedStrikeLoc;
		}
	}
}
