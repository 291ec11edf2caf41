// Stand-in for UnityEngine.Random: a seedable generator (fixed default seed, so runs repeat).
namespace UnityEngine
{
	public static class Random
	{
		static readonly object gate = new object();
		static int currentSeed;
		static System.Random rng = new System.Random(0);

		public static int seed
		{
			get { lock (gate) return currentSeed; }
			set { lock (gate) { currentSeed = value; rng = new System.Random(value); } }
		}

		/// <summary>A float in [0, 1].</summary>
		public static float value
		{
			get { lock (gate) return (float)rng.NextDouble(); }
		}

		/// <summary>An int in [min, max): the maximum is excluded (min when max &lt;= min).</summary>
		public static int Range(int min, int max)
		{
			if (max <= min) return min;
			lock (gate) return rng.Next(min, max);
		}

		/// <summary>A float in [min, max].</summary>
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}
	}
}
