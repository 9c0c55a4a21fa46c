// Plain stand-in for the game's defs, written from the mod's calls; not the game.
using System;
using System.Collections.Generic;
using Verse;

namespace Verse
{
	public class Def
	{
		public string defName;

		public override string ToString() => defName;
	}

	public enum TickerType { Never, Normal }

	public class GraphicData
	{
		public string texPath;
	}

	public class ThingDef : Def
	{
		public Type thingClass = typeof(ThingWithComps);
		public List<CompProperties> comps = new List<CompProperties>();
		public TickerType tickerType;
		public Dictionary<string, float> statBases = new Dictionary<string, float>();
		public GraphicData graphicData;

		public int MaxHitPoints => statBases.TryGetValue("MaxHitPoints", out float points) ? (int)points : 100;
	}

	public class CompProperties
	{
		public Type compClass = typeof(ThingComp);
	}

	public class HediffDef : Def { }

	/// <summary>The injury hediff that this damage leaves on a pawn.</summary>
	public class DamageDef : Def
	{
		public HediffDef hediff;
	}

	public class MentalStateDef : Def { }
	public class KeyBindingDef : Def { }
	public class SoundDef : Def { }
	public class MessageTypeDef : Def { }

	public static class KeyBindingDefOf
	{
		public static KeyBindingDef Misc8 = new KeyBindingDef { defName = "Misc8" };
		public static KeyBindingDef Misc9 = new KeyBindingDef { defName = "Misc9" };
	}

	public static class DefDatabase<T> where T : Def
	{
		public static T GetNamed(string defName)
		{
			// Searches only the loaded mod's defs, unlike the game's database, which also holds
			// the game's own defs, so the DefOf instances below are never found here; a name first
			// matched by a def of another type also gives null and an error.
			T def = LoadedModManager.defs.Find(d => d.defName == defName) as T;
			if (def == null)
			{
				Log.Error("No " + typeof(T).Name + " named " + defName);
			}
			return def;
		}
	}
}

namespace RimWorld
{
	/// <summary>Marks a class whose static def fields the loading fills by name.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class DefOfAttribute : Attribute { }

	// The game's own defs that the mod reads: plain instances with those names.
	public static class ThingDefOf
	{
		public static ThingDef PowerBeam = new ThingDef { defName = "PowerBeam", thingClass = typeof(PowerBeam) };
	}

	public static class DamageDefOf
	{
		public static DamageDef Flame = new DamageDef { defName = "Flame", hediff = new HediffDef { defName = "Burn" } };
	}

	public static class HediffDefOf
	{
		public static HediffDef PsychicShock = new HediffDef { defName = "PsychicShock" };
	}

	public static class MentalStateDefOf
	{
		public static MentalStateDef Berserk = new MentalStateDef { defName = "Berserk" };
		public static MentalStateDef WanderSad = new MentalStateDef { defName = "WanderSad" };
		public static MentalStateDef WanderPsychotic = new MentalStateDef { defName = "WanderPsychotic" };
	}

	public static class SoundDefOf
	{
		public static SoundDef TickTiny = new SoundDef { defName = "TickTiny" };
	}

	public static class MessageTypeDefOf
	{
		public static MessageTypeDef NegativeEvent = new MessageTypeDef { defName = "NegativeEvent" };
	}
}
