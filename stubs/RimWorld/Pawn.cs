// Plain stand-in for the game's pawns, written from the mod's calls; not the game.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse.AI;

namespace Verse
{
	public class Pawn : ThingWithComps
	{
		public string LabelShort;
		public bool Drafted;
		public bool Dead;
		public Pawn_NeedsTracker needs = new Pawn_NeedsTracker();
		public Pawn_HealthTracker health;
		public RaceProperties RaceProps;
		public Pawn_MindState mindState = new Pawn_MindState();
		public Pawn_JobTracker jobs = new Pawn_JobTracker();
		public Pawn_ApparelTracker apparel;

		/// <summary>A colonist or an animal with rest and food at full; hasFood false leaves it without a food need.</summary>
		public Pawn(string name, bool humanlike = true, bool hasFood = true)
		{
			LabelShort = name;
			def = new ThingDef { defName = humanlike ? "Human" : "Animal", thingClass = typeof(Pawn), tickerType = TickerType.Normal };
			HitPoints = MaxHitPoints;
			RaceProps = new RaceProperties { Humanlike = humanlike };
			health = new Pawn_HealthTracker(this);
			apparel = new Pawn_ApparelTracker(this);
			if (!hasFood)
			{
				needs.food = null;
			}
		}

		public override void Tick()
		{
			base.Tick();
			foreach (Apparel worn in apparel.WornApparel.ToList())
			{
				worn.Tick();
			}
		}

		/// <summary>Leaves an injury of the damage's hediff on the hit part, the amount as its severity.</summary>
		public override void TakeDamage(DamageInfo dinfo)
		{
			health.AddHediff(new Hediff { def = dinfo.Def.hediff, Severity = dinfo.Amount }, dinfo.HitPart);
		}
	}

	public class Need
	{
		public float MaxLevel = 1f;
		private float curLevel = 1f;

		public float CurLevel
		{
			get => curLevel;
			set => curLevel = Math.Max(0f, Math.Min(value, MaxLevel));
		}
	}

	public class Pawn_NeedsTracker
	{
		public Need rest = new Need();
		public Need food = new Need();
	}

	public class Pawn_ApparelTracker
	{
		private readonly Pawn pawn;
		public List<Apparel> WornApparel = new List<Apparel>();

		public Pawn_ApparelTracker(Pawn pawn)
		{
			this.pawn = pawn;
		}

		public void Wear(Apparel newApparel)
		{
			if (newApparel.Spawned)
			{
				newApparel.DeSpawn();
			}
			newApparel.Wearer = pawn;
			WornApparel.Add(newApparel);
		}

		public void Remove(Apparel ap)
		{
			WornApparel.Remove(ap);
			ap.Wearer = null;
		}
	}

	public class BodyPartRecord
	{
		public string label;
		public List<string> tags = new List<string>();

		public override string ToString() => label;
	}

	public class BodyDef
	{
		public List<BodyPartRecord> AllParts = new List<BodyPartRecord>
		{
			new BodyPartRecord { label = "torso" },
			new BodyPartRecord { label = "brain", tags = { "ConsciousnessSource" } }
		};

		public IEnumerable<BodyPartRecord> GetPartsWithTag(string tag) => AllParts.Where(part => part.tags.Contains(tag));
	}

	public class RaceProperties
	{
		public bool Humanlike;
		public BodyDef body = new BodyDef();
	}

	public class Hediff
	{
		public HediffDef def;
		public Pawn pawn;
		public BodyPartRecord Part;
		public float Severity = 1f;
	}

	public static class HediffMaker
	{
		public static Hediff MakeHediff(HediffDef def, Pawn pawn, BodyPartRecord partRecord = null) => new Hediff { def = def, pawn = pawn, Part = partRecord };
	}

	public class HediffSet
	{
		private readonly Pawn pawn;
		public List<Hediff> hediffs = new List<Hediff>();

		public HediffSet(Pawn pawn)
		{
			this.pawn = pawn;
		}

		public BodyPartRecord GetBrain() => pawn.RaceProps.body.GetPartsWithTag("ConsciousnessSource").FirstOrDefault();
	}

	public class Pawn_HealthTracker
	{
		private readonly Pawn pawn;
		public HediffSet hediffSet;

		public Pawn_HealthTracker(Pawn pawn)
		{
			this.pawn = pawn;
			hediffSet = new HediffSet(pawn);
		}

		public void AddHediff(Hediff hediff, BodyPartRecord part = null)
		{
			hediff.pawn = pawn;
			hediff.Part = part;
			hediffSet.hediffs.Add(hediff);
		}
	}
}

namespace Verse.AI
{
	public enum JobCondition { InterruptForced }

	public class Pawn_JobTracker
	{
		/// <summary>How each ended job ended, kept so that it can be seen.</summary>
		public List<JobCondition> endedJobs = new List<JobCondition>();

		public void EndCurrentJob(JobCondition condition, bool startNewJob = true) => endedJobs.Add(condition);
	}

	public class Pawn_MindState
	{
		public MentalStateHandler mentalStateHandler = new MentalStateHandler();
	}

	public class MentalStateHandler
	{
		public MentalStateDef CurStateDef;

		public bool TryStartMentalState(MentalStateDef stateDef)
		{
			CurStateDef = stateDef;
			return true;
		}
	}
}

namespace Verse.AI.Group
{
	/// <summary>Only so that the namespace the mod imports exists; nothing of it is called.</summary>
	public class Lord { }
}

namespace RimWorld.Planet
{
	/// <summary>Only so that the namespace the mod imports exists; nothing of it is called.</summary>
	public class World { }
}
