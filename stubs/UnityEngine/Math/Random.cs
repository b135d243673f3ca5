// Stand-in for Unity's UnityEngine.Random: random numbers from one seeded generator, so runs repeat unless reseeded.

namespace UnityEngine
{
	public static class Random
	{
		private const int DefaultSeed = 0;

		private static readonly object s_Lock = new object();
		/// <summary>
		/// The fixed seed makes every run repeat, unlike Unity, which seeds differently at each
		/// start and throws when Random is used off the main thread.
		/// </summary>
		private static System.Random s_Rng = new System.Random(DefaultSeed);

		public static void InitState(int seed)
		{
			lock (s_Lock)
			{
				s_Rng = new System.Random(seed);
			}
		}

		// A float in [0, 1], both ends included.
		public static float value
		{
			get
			{
				lock (s_Lock)
				{
					return s_Rng.Next(0, 16777217) / 16777216f;
				}
			}
		}

		private static double NextDouble()
		{
			lock (s_Lock)
			{
				return s_Rng.NextDouble();
			}
		}

		public static float Range(float minInclusive, float maxInclusive)
		{
			return minInclusive + (maxInclusive - minInclusive) * value;
		}

		public static int Range(int minInclusive, int maxExclusive)
		{
			if (maxExclusive <= minInclusive)
			{
				return minInclusive;
			}
			lock (s_Lock)
			{
				return s_Rng.Next(minInclusive, maxExclusive);
			}
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 p = new Vector3((float)(NextDouble() * 2 - 1), (float)(NextDouble() * 2 - 1), (float)(NextDouble() * 2 - 1));
					if (p.sqrMagnitude <= 1f)
					{
						return p;
					}
				}
			}
		}
	}
}
