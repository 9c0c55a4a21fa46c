// Plain stand-in game: loads a mod folder as the game does at start, makes one empty map and plays it
// by typed commands, one a line. Not the game: it does the game's part that the mod needs, no more.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RimWorld;
using UnityEngine;
using Verse;

static class Program
{
	private static readonly Map map = new Map(50, 50);
	private static List<Gizmo> gizmos = new List<Gizmo>();

	private static void Main(string[] args)
	{
		string folder = args.Length > 0 ? args[0] : ".";
		LoadedModManager.LoadMod(folder);
		Console.WriteLine("Loaded mod " + XDocument.Load(Path.Combine(folder, "About", "About.xml")).Root.Element("name").Value);
		string line;
		while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
		{
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			try
			{
				if (words.Length > 0)
				{
					Run(words);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.GetType().Name + ": " + e.Message);
			}
		}
	}

	private static void Run(string[] w)
	{
		switch (w[0])
		{
			case "pawn":
				Pawn pawn = new Pawn(w[1], !w.Contains("animal"), !w.Contains("nofood"));
				GenSpawn.Spawn(pawn, Cell(w[2]), map);
				Console.WriteLine("Spawned " + pawn.LabelShort + " at " + pawn.Position);
				break;
			case "wear":
				ThingDef def = DefDatabase<ThingDef>.GetNamed(w[2]) ?? throw new ArgumentException("no gear " + w[2]);
				Pawn(w[1]).apparel.Wear((Apparel)ThingMaker.MakeThing(def));
				Console.WriteLine(w[1] + " wears " + w[2]);
				break;
			case "drop":
				Pawn dropper = Pawn(w[1]);
				foreach (Apparel apparel in dropper.apparel.WornApparel.ToList())
				{
					dropper.apparel.Remove(apparel);
					GenSpawn.Spawn(apparel, dropper.Position, map);
					Console.WriteLine(w[1] + " drops " + apparel.def.defName);
				}
				break;
			case "select":
				Find.Selector.ClearSelection();
				foreach (string name in w.Skip(1))
				{
					Find.Selector.Select(Pawn(name));
				}
				Console.WriteLine("Selected " + string.Join(", ", w.Skip(1)));
				break;
			case "draft":
			case "undraft":
				Pawn(w[1]).Drafted = w[0] == "draft";
				Console.WriteLine(w[1] + (w[0] == "draft" ? " drafted" : " undrafted"));
				break;
			case "need":
				Need need = (w[2] == "rest" ? Pawn(w[1]).needs.rest : w[2] == "food" ? Pawn(w[1]).needs.food : throw new ArgumentException("no need " + w[2]))
					?? throw new ArgumentException(w[1] + " has no " + w[2] + " need");
				need.CurLevel = float.Parse(w[3], CultureInfo.InvariantCulture);
				Console.WriteLine(w[1] + " " + w[2] + " " + need.CurLevel.ToString("0.00"));
				break;
			case "hp":
				Apparel gear = AllGear().FirstOrDefault(a => a.def.defName == w[1]) ?? throw new ArgumentException("no gear " + w[1]);
				gear.HitPoints = int.Parse(w[2]);
				Console.WriteLine(w[1] + " hit points " + gear.HitPoints);
				break;
			case "tick":
				int ticks = int.Parse(w[1]);
				for (int i = 0; i < ticks; i++)
				{
					map.MapTick();
				}
				Console.WriteLine("Ticked " + ticks);
				break;
			case "gizmos":
				// Only the gizmos of worn apparel of selected pawns are listed, unlike the game,
				// whose gizmo grid also shows the pawn's own gizmos, such as the draft toggle.
				gizmos = Find.Selector.SelectedObjects.OfType<Pawn>().SelectMany(p => p.apparel.WornApparel).SelectMany(a => a.GetWornGizmos()).ToList();
				Console.WriteLine(gizmos.Count + " gizmos");
				for (int i = 0; i < gizmos.Count; i++)
				{
					Command command = (Command)gizmos[i];
					Console.WriteLine(i + ": " + command.defaultLabel + " - " + command.defaultDesc + " [" + command.icon?.name + "]");
				}
				break;
			case "click":
				((Command)gizmos[int.Parse(w[1])]).ProcessInput(new Event());
				Console.WriteLine("Clicked " + w[1]);
				break;
			case "target":
				Console.WriteLine(Find.Targeter.TargetCell(Cell(w[1])) ? "Targeted " + w[1] : "Nothing to target");
				break;
			case "look":
				Look();
				break;
			default:
				Console.WriteLine("Unknown command: " + w[0]);
				break;
		}
	}

	private static void Look()
	{
		foreach (Pawn p in map.mapPawns.AllPawnsSpawned)
		{
			Console.WriteLine(p.LabelShort + " at " + p.Position + ", rest " + p.needs.rest.CurLevel.ToString("0.00")
				+ ", food " + (p.needs.food?.CurLevel.ToString("0.00") ?? "none") + (p.Drafted ? ", drafted" : ", undrafted")
				+ ", mental state " + (p.mindState.mentalStateHandler.CurStateDef?.defName ?? "none")
				+ ", hediffs [" + string.Join("; ", p.health.hediffSet.hediffs.Select(h => h.def + " " + h.Part + " " + h.Severity)) + "]"
				+ ", jobs ended [" + string.Join(", ", p.jobs.endedJobs) + "]");
		}
		foreach (Apparel gear in AllGear())
		{
			Console.WriteLine(gear.def.defName + (gear.Wearer != null ? " worn by " + gear.Wearer.LabelShort : " at " + gear.Position)
				+ ", hit points " + gear.HitPoints + "/" + gear.MaxHitPoints);
		}
		foreach (WeatherEvent_LightningStrike strike in map.weatherManager.eventHandler.LiveEvents.OfType<WeatherEvent_LightningStrike>())
		{
			Console.WriteLine("Lightning strike at " + strike.strikeLoc);
		}
		foreach (Skyfaller skyfaller in map.things.OfType<Skyfaller>())
		{
			Console.WriteLine("Skyfaller " + skyfaller.def.defName + " at " + skyfaller.Position);
		}
		foreach (PowerBeam beam in map.things.OfType<PowerBeam>())
		{
			Console.WriteLine("Power beam at " + beam.Position + ", duration " + beam.duration
				+ ", instigator " + (beam.instigator as Pawn)?.LabelShort + (beam.started ? ", started" : ", not started"));
		}
	}

	private static IEnumerable<Apparel> AllGear() =>
		map.things.OfType<Apparel>().Concat(map.mapPawns.AllPawnsSpawned.SelectMany(p => p.apparel.WornApparel));

	private static Pawn Pawn(string name) =>
		map.mapPawns.AllPawnsSpawned.FirstOrDefault(p => p.LabelShort == name) ?? throw new ArgumentException("no pawn " + name);

	private static IntVec3 Cell(string text)
	{
		string[] parts = text.Split(',');
		if (parts.Length != 2)
		{
			throw new ArgumentException("bad cell " + text);
		}
		return new IntVec3(int.Parse(parts[0]), 0, int.Parse(parts[1]));
	}
}
