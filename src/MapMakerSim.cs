/*
 * Cell records and sea/continent region counters for map building, plus a factory that hands out
 * TheMapMaker's hints and a new TheMapMaker. ASeaCont.add tags an Altitude with its region id and
 * counts it.
 */
using com.zennedex.empire.common.game.hints;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.worldbuild.common.proc;
using WBSimUtils;

namespace WBSimUtils
{
    public class Altitude
    {
        public int row, col, f;
        public string type;
        public bool contProc = false;
        public int cont, sea;

        /// <summary>
        /// Arguments are column first, then row. A new cell starts with type "S", unprocessed, with
        /// cont and sea at -1 for unassigned.
        /// </summary>
        public Altitude(int c, int r, int a)
        {
            row = r; col = c; f = a;
            this.type = "S";
            this.contProc = false;
            this.cont = -1; this.sea = -1;
        }

        /// <summary>
        /// Keeps only position and f, so type, contProc, cont and sea revert to constructor
        /// defaults.
        /// </summary>
        public Altitude locCopy()
        {
            return new Altitude(col, row, f);
        }
    }

    public class ASeaCont
    {
        public readonly int id_;
        public readonly bool sea_;
        public int size = 0;
        public bool port = false;

        public ASeaCont(int id, bool sea)
        {
            id_ = id;
            sea_ = sea;
        }

        /// <summary>
        /// Calling this twice on one cell counts it twice in size.
        /// </summary>
        public void add(Altitude alt)
        {
            alt.contProc = true;
            size++;
            if (sea_) alt.sea = id_; else alt.cont = id_;
        }
    }

    public class TempLocValueStruct
    {
        public readonly CLoc loc_;
        public int value_ = 0;

        public TempLocValueStruct(CLoc loc)
        {
            this.loc_ = loc.copy();
        }
    }
}

public class MapMakerSim : CWorldBuilderFactory {
    public override CDLLHints getMapHints() {
        return TheMapMaker.getMapHints();
    }
    /// <summary>
    /// Each call builds a fresh instance.
    /// </summary>
    public override CMapMaker getMapMaker() {
        return new TheMapMaker();
    }
}
