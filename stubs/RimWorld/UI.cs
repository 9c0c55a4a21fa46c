// Plain stand-in for the game's interface and Unity's, written from the mod's calls; not the game.
// The player's clicks come from the caller: ProcessInput for a gizmo, Targeter.TargetCell for a cell.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Verse
{
	[AttributeUsage(AttributeTargets.Class)]
	public class StaticConstructorOnStartupAttribute : Attribute { }

	public abstract class Gizmo
	{
		/// <summary>Whether this gizmo merges with like gizmos of other selected things.</summary>
		public virtual bool InheritInteractionsFrom(Gizmo other) => true;
	}

	public class Command : Gizmo
	{
		public string defaultLabel;
		public string defaultDesc;
		public Texture2D icon;
		public KeyBindingDef hotKey;

		public virtual void ProcessInput(Event ev) { }
	}

	public class Command_Action : Command
	{
		public Action action;

		public override void ProcessInput(Event ev)
		{
			base.ProcessInput(ev);
			action();
		}
	}

	public class TargetingParameters
	{
		public bool canTargetLocations;
	}

	public struct LocalTargetInfo
	{
		public IntVec3 Cell;

		public static implicit operator LocalTargetInfo(IntVec3 c) => new LocalTargetInfo { Cell = c };
	}

	public static class Find
	{
		public static Selector Selector { get; } = new Selector();
		public static Targeter Targeter { get; } = new Targeter();
	}

	public class Selector
	{
		public List<object> SelectedObjects = new List<object>();

		public Thing SingleSelectedThing => SelectedObjects.Count == 1 ? SelectedObjects[0] as Thing : null;

		public void Select(object obj) => SelectedObjects.Add(obj);

		public void ClearSelection() => SelectedObjects.Clear();
	}

	public class Targeter
	{
		private TargetingParameters targetParams;
		private Action<LocalTargetInfo> action;

		public void BeginTargeting(TargetingParameters targetParams, Action<LocalTargetInfo> action, Pawn caster = null, Action actionWhenFinished = null, Texture2D mouseAttachment = null)
		{
			this.targetParams = targetParams;
			this.action = action;
		}

		/// <summary>The player picks a cell: the targeting's action runs with it where cells may be targeted.</summary>
		public bool TargetCell(IntVec3 cell)
		{
			Action<LocalTargetInfo> picked = action;
			if (picked == null || !targetParams.canTargetLocations)
			{
				return false;
			}
			action = null;
			picked(cell);
			return true;
		}
	}

	public static class Messages
	{
		public static List<string> received = new List<string>();

		public static void Message(string text, Thing lookTargets, MessageTypeDef def)
		{
			received.Add(text);
			Console.WriteLine("Message: " + text);
		}
	}

	public static class Log
	{
		public static List<string> errors = new List<string>();

		public static void Error(string text)
		{
			errors.Add(text);
			Console.WriteLine("Error: " + text);
		}
	}
}

namespace Verse.Sound
{
	/// <summary>Sound is a device here: nothing is played.</summary>
	public static class SoundStarter
	{
		public static void PlayOneShotOnCamera(this SoundDef soundDef, Map onlyThisMap = null) { }
	}
}

namespace UnityEngine
{
	public class Texture2D
	{
		public string name;
	}

	public class Event { }
}
