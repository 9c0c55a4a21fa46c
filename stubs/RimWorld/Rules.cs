// Plain stand-in for the game's cells and chance, written from the mod's calls; not the game.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
	public struct IntVec3 : IEquatable<IntVec3>
	{
		public int x;
		public int y;
		public int z;

		public IntVec3(int newX, int newY, int newZ)
		{
			x = newX;
			y = newY;
			z = newZ;
		}

		public int LengthHorizontalSquared => x * x + z * z;

		public bool InHorDistOf(IntVec3 otherLoc, float maxDist) => (this - otherLoc).LengthHorizontalSquared <= maxDist * maxDist;

		public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z);

		public static IntVec3 operator -(IntVec3 a, IntVec3 b) => new IntVec3(a.x - b.x, a.y - b.y, a.z - b.z);

		public static bool operator ==(IntVec3 a, IntVec3 b) => a.Equals(b);

		public static bool operator !=(IntVec3 a, IntVec3 b) => !a.Equals(b);

		public bool Equals(IntVec3 other) => x == other.x && y == other.y && z == other.z;

		public override bool Equals(object obj) => obj is IntVec3 other && Equals(other);

		public override int GetHashCode() => (x * 397 + y) * 397 + z;

		public override string ToString() => "(" + x + ", " + y + ", " + z + ")";
	}

	public static class GenGrid
	{
		public static bool InBounds(this IntVec3 c, Map map) => c.x >= 0 && c.z >= 0 && c.x < map.Size.x && c.z < map.Size.z;
	}

	public static class GenRadial
	{
		private const int MaxRadius = 50;

		/// <summary>Every offset within MaxRadius, ordered by distance: the centre first.</summary>
		public static readonly IntVec3[] RadialPattern =
			(from x in Enumerable.Range(-MaxRadius, 2 * MaxRadius + 1)
			 from z in Enumerable.Range(-MaxRadius, 2 * MaxRadius + 1)
			 let cell = new IntVec3(x, 0, z)
			 where cell.LengthHorizontalSquared <= MaxRadius * MaxRadius
			 orderby cell.LengthHorizontalSquared
			 select cell).ToArray();

		public static int NumCellsInRadius(float radius) => RadialPattern.Count(cell => cell.LengthHorizontalSquared <= radius * radius);
	}

	public static class Rand
	{
		/// <summary>
		/// Seed swaps in a new System.Random, so a given seed yields other values than the same
		/// seed in the game's own generator.
		/// </summary>
		private static Random random = new Random();

		public static int Seed
		{
			set { random = new Random(value); }
		}

		public static bool Chance(float chance) => random.NextDouble() < chance;

		/// <summary>From min up to max, max left out.</summary>
		public static int Range(int min, int max) => random.Next(min, max);

		public static int RangeInclusive(int min, int max) => random.Next(min, max + 1);
	}

	public static class GenCollection
	{
		public static bool TryRandomElement<T>(this IEnumerable<T> source, out T result)
		{
			List<T> list = source.ToList();
			if (list.Count == 0)
			{
				result = default(T);
				return false;
			}
			result = list[Rand.Range(0, list.Count)];
			return true;
		}
	}
}
