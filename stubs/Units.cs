// Stand-in for the game's world-builder SDK: cities and units, and the game's unit table.
using System.Collections.Generic;

namespace com.zennedex.empire.common.game.proc
{
    /// <summary>
    /// A city or unit placed by the builder; owner_ is -1 while unowned.
    /// </summary>
    public class TempUnitStruct
    {
        public int lx_, ly_;
        public string utype_;
        public short owner_ = -1;
        public int prod_eff_;
        public string spec_;
        public bool is_capital_, is_important_;
    }

    public interface UnitQueryI
    {
        List<string> produceables();

        bool canMove(string terrainType);
    }

    public interface WBQueryI
    {
        UnitQueryI getUnitInfo(string type);
    }

    /// <summary>
    /// Plain stand-in for the game's unit table: a city "CI" that produces a land, a sea and an
    /// air unit, each of which can enter the terrain letters of its kind.
    /// </summary>
    public class CUnitTable : WBQueryI
    {
        private const string LAND = "CLHFRWMKVP";
        private const string SEA = "CSA";
        private const string AIR = "CLHFRWMKVPSA";

        private readonly Dictionary<string, CUnitInfo> units_ = new Dictionary<string, CUnitInfo>
        {
            { "CI", new CUnitInfo("", "IN", "DE", "FI") },
            { "IN", new CUnitInfo(LAND) },
            { "DE", new CUnitInfo(SEA) },
            { "FI", new CUnitInfo(AIR) },
        };

        public UnitQueryI getUnitInfo(string type)
        {
            return units_[type];
        }

        private class CUnitInfo : UnitQueryI
        {
            private readonly string terrains_;
            private readonly List<string> produces_;

            public CUnitInfo(string terrains, params string[] produces)
            {
                terrains_ = terrains;
                produces_ = new List<string>(produces);
            }

            public List<string> produceables()
            {
                return produces_;
            }

            public bool canMove(string terrainType)
            {
                return terrains_.Contains(terrainType);
            }
        }
    }
}
