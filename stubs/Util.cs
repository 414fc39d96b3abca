// Stand-in for the game's world-builder SDK: random draws, weighted tables and text helpers.
using System;
using System.Globalization;

namespace com.zennedex.empire.common.util.random
{
    public class CRandom
    {
        private readonly Random random_ = new Random();

        /// <summary>
        /// 0 to n - 1; 0 when n is 0, and an ArgumentOutOfRangeException for a negative n.
        /// </summary>
        public int nextInt(int n)
        {
            return random_.Next(n);
        }
    }

    /// <summary>
    /// Weighted draw over n entries. The caller fills table and keeps tot as their sum, or calls
    /// recalc_ptab.
    /// </summary>
    public class CProbTbl
    {
        public readonly int n;
        public readonly int[] table;
        public int tot = 0;
        private readonly CRandom random_;

        public CProbTbl(int n, CRandom random)
        {
            this.n = n;
            table = new int[n];
            random_ = random;
        }

        /// <summary>
        /// Draws index i with chance table[i] / tot.
        /// </summary>
        public int rand_tab()
        {
            int r = random_.nextInt(tot);
            for (int i = 0; i < n; i++)
            {
                r -= table[i];
                if (r < 0) return i;
            }
            throw new InvalidOperationException("Nothing left to draw");
        }

        public void recalc_ptab()
        {
            tot = 0;
            foreach (int t in table) tot += t;
        }
    }
}

namespace com.zennedex.empire.common.util.xml
{
    public static class EncodeUtil
    {
        /// <summary>
        /// Rounds half up, so 2.5 gives 3.
        /// </summary>
        public static int round(float f)
        {
            return (int)Math.Floor(f + 0.5f);
        }

        public static bool fromBoolString(string s)
        {
            return string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
        }

        public static int parseInt(string s)
        {
            return int.Parse(s, CultureInfo.InvariantCulture);
        }
    }
}
