// Stand-in for the game's world-builder SDK: map cells, coordinates and the game's map settings.
using System;

namespace com.zennedex.empire.common.game.map
{
    public class CLoc
    {
        public int x, y;

        public CLoc(int x, int y)
        {
            this.x = x; this.y = y;
        }

        public CLoc(CLoc loc) : this(loc.x, loc.y)
        {
        }

        public CLoc copy()
        {
            return new CLoc(this);
        }
    }

    /// <summary>
    /// One cell of the finished map: its terrain letter and resource value.
    /// </summary>
    public class CMapLocation
    {
        public string terrainType_;
        public uint resources_;
    }

    /// <summary>
    /// Size, wrap flags and coordinate helpers of a map; cells are row-major.
    /// </summary>
    public class CMapUtility
    {
        public readonly int width_, height_;
        public readonly bool hwrap_, vwrap_;

        public CMapUtility(int width, bool hwrap, int height, bool vwrap)
        {
            width_ = width; hwrap_ = hwrap; height_ = height; vwrap_ = vwrap;
        }

        public int XY2MAP(int x, int y)
        {
            return y * width_ + x;
        }

        public bool validLoc(int x, int y)
        {
            return x >= 0 && x < width_ && y >= 0 && y < height_;
        }

        public int hwash(int x)
        {
            return hwrap_ ? wash(x, width_) : x;
        }

        public int vwash(int y)
        {
            return vwrap_ ? wash(y, height_) : y;
        }

        /// <summary>
        /// The larger of the two axis distances, taken across the wrap where the map wraps.
        /// </summary>
        public int getLocRange(int x1, int y1, int x2, int y2)
        {
            return Math.Max(axisRange(x1 - x2, width_, hwrap_), axisRange(y1 - y2, height_, vwrap_));
        }

        public int getLocRange(CLoc a, CLoc b)
        {
            return getLocRange(a.x, a.y, b.x, b.y);
        }

        private static int wash(int v, int size)
        {
            return ((v % size) + size) % size;
        }

        private static int axisRange(int d, int size, bool wrap)
        {
            d = Math.Abs(d);
            return wrap ? Math.Min(d, size - d) : d;
        }
    }

    /// <summary>
    /// What the game asks of a map: its player positions and their starting cities.
    /// </summary>
    public class CGameMapParameters
    {
        public int numPositions_;
        public int[] numStartingCities_;
        public bool needImportant_;
        public int numImportant_;
        public bool needCapitals_;
    }
}
