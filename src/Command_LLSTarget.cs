/*
 * A command that, when clicked, plays a tick sound and starts map targeting with targetingParams,
 * then passes the chosen target's cell to action.
 */
using System;
using Verse;
using Verse.Sound;
using Verse.AI;
using Verse.AI.Group;
using RimWorld;
using UnityEngine;

namespace LotusLandStory
{
	internal class Command_LLSTarget : Command
	{
		public Action<LocalTargetInfo> action;

		public TargetingParameters targetingParams;
		
		public override void ProcessInput(Event ev)
		{
			base.ProcessInput(ev);
			SoundDefOf.TickTiny.PlayOneShotOnCamera(null);
			Find.Targeter.BeginTargeting(this.targetingParams, delegate(LocalTargetInfo target)
			{
				// Only the cell is forwarded, so picking a thing acts on the cell it stands on.
				this.action(target.Cell);
			}, null, null, null);
		}
		
		public override bool InheritInteractionsFrom(Gizmo other)
		{
			return false;
		}
	}
}
