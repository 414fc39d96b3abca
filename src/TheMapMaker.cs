/*
 * Builds a random world map for the game and hands the finished terrain, cities and resources to
 * the caller. A grid of Altitude cells gets random elevations, which are cut into terrain letters
 * by percentile; rivers, forest, swamps, peaks, hills, coastal shallows and border edges are then
 * added in turn. After that, cells are grouped into land and sea regions, cities and resources are
 * scattered, each position gets a starting city, and the result goes to the callback. prepare must
 * run before buildWorld, because it reads the hints and sets the dimension fields that every stage
 * uses. The stages share state through altMap_, conts, seas, cities_, resources_ and the inherited
 * random_ generator, and they run in a fixed order because each reads letters that earlier stages
 * wrote.
 */
namespace WBSimUtils
{
/*
 * This class builds a Simple Random World Map.
 * 
 */
    using System;
    using System.Collections.Generic;
    using com.zennedex.common.thread;
    using com.zennedex.empire.common.game.hints;
    using com.zennedex.empire.common.game.map;
    using com.zennedex.empire.common.game.proc;
    using com.zennedex.empire.common.util.random;
    using com.zennedex.empire.common.util.xml;
    using com.zennedex.empire.worldbuild.common.classic;
    using com.zennedex.empire.worldbuild.common.proc;
    using EmpireCommon.com.zennedex.empire.common.game.hints;
	/// <summary>
	/// Most fields used here but not declared here, such as mapUtil_, random_, distributor_,
	/// callback_, logger_, cities_, units_, mapLocs_, unitData_ and mparams_, come from CMapMaker;
	/// prepare copies the dimensions from mapUtil_ into local fields before any build step reads
	/// them.
	/// </summary>
	public class TheMapMaker : CMapMaker
	{
        /// <summary>
        /// Turns a milestone on the 0 to MSTONE_TOTAL scale into a percent string for progress
        /// messages; for example mstone(2500) gives 100 * 2500 / 10000 = 25, shown as "25%".
        /// </summary>
        protected String mstone(float f)
        {
            return Convert.ToString(EncodeUtil.round(100 * f / MSTONE_TOTAL)) + "%";
        }
        /// <summary>
        /// Default wetness, and the bound on each of the two draws worldBuild adds when wetness_ is
        /// zero; a higher wetness_ raises the sea share in fill_map and the amount of river and
        /// forest.
        /// </summary>
        private const int WETNESS = 50;

        /// <summary>
        /// Default roughness; worldBuild sums two draws up to this value, and lay_land also uses it
        /// as the altitude midpoint and as the divisor that scales the number of landform strokes.
        /// </summary>
        private const int ROUGHNESS = 50;

        const int prValue_ = 50;
		
        /// <summary>
        /// Total cell count, width times height.
        /// </summary>
        private int mapa_size;
        /// <summary>
        /// Cell count without the outer ring of a non-wrapping map; fill_map uses it to turn
        /// percentages into cell counts.
        /// </summary>
        private int mapa_size_eff;
        /// <summary>
        /// First and last columns that fill_map jitters and counts into its histogram.
        /// </summary>
        private int mapa_scol;
        private int mapa_ecol;
        /// <summary>
        /// Number of land cells, summed from the land regions by get_map_stat; lay_cities divides
        /// by it.
        /// </summary>
        private int mapa_land;
       
		/*
		 * Default values
		 */
        private const int PRVALUE = 50;

        /// <summary>
        /// Serves as the 100-point scale across the file: percent divisor, altitude ceiling, chance
        /// denominator and default city efficiency.
        /// </summary>
        private const int CITYBASEEFF = 100;
        /// <summary>
        /// Default spread of city efficiency around the base, and default chance in percent that a
        /// city gets a special product.
        /// </summary>
        private const int CITYVAREFF = 30;
        private const int CITYSPECPERCENT = 10;
		/*
		 * Current values
		 */
        private int roughness_ = ROUGHNESS;
        private int wetness_ = WETNESS;
        /// <summary>
        /// Set by fill_map to the number of land cells; sizes the river, forest and city counts.
        /// </summary>
        private int land_total_ = 0;
        /// <summary>
        /// When set, the extra terrain steps are skipped (swamps, peaks, hills, shallows and wet
        /// rough), leaving only the letters S, L, R, M, F, V, C and E.
        /// </summary>
        private bool do311TerrainOnly_ = false;
        private bool allowResources_ = false;
        private int cityBaseEff_ = CITYBASEEFF;
        private int cityVarEff_ = CITYVAREFF;
        private int citySpecPerc_ = CITYSPECPERCENT;
        /// <summary>
        /// Resource value base and spread; prepare resets them to RESBASE and RESVAR.
        /// </summary>
        private int resBase_ = RESBASE;
        private int resVar_ = RESVAR;
        /*
         * Hints keys
         */
        private const int RESBASE = 200;
        private const int RESVAR = 20;

        /// <summary>
        /// Keys under which the city efficiency and specialization hints are stored in getMapHints
        /// and read back in prepare.
        /// </summary>
        private const String CITYBASEEFF_ATTR = "CBE";
        private const String CITYSPECPERCENT_ATTR = "CSP";

		/**
		* mstone declarations
		*/
		protected const float MSTONE_TOTAL = 10000.0F;
		
		/// <summary>
		/// Key of the boolean classic-terrain hint.
		/// </summary>
		private const String DO311SET = "311";
        /// <summary>
        /// Counter passed to the city container hint and incremented on each getMapHints call, so
        /// every call gets a different value.
        /// </summary>
        private static uint sigs_ = 0;

        /// <summary>
        /// Extra attempt budget for the random placement loops, so they end even when few cells
        /// qualify.
        /// </summary>
        private const int TRIES = 10000;

        /// <summary>
        /// Terrain classes returned by icon_type; several letters share one class.
        /// </summary>
        private const int CITY = 0;
        private const int SEA = 1;
        private const int CLEAR = 2;
        private const int FOREST = 3;
        private const int MOUNT = 4;
        private const int RIVER = 5;
        private const int ROUGH = 6;
        private const int EDGE = 7;

        /// <summary>
        /// Used three ways: as the length of the city-count tables in select_cities (indexes 0 to
        /// 10), as the centre index of the 21 by 21 lake search window, and as the spread of the
        /// wet-band draws in fill_map.
        /// </summary>
        private const int LOOK_SIZE = 11;
        /// <summary>
        /// Most steps one river may record; reaching it makes lay_rivers undo that river.
        /// </summary>
        private const int MX_RIVER = 200;
        /// <summary>
        /// The centre sits at LOOK_SIZE, so offsetting by LAKE_LOOK + 1 maps window index 11 back
        /// onto the start cell.
        /// </summary>
        private const int LAKE_LOOK = 10;
        /// <summary>
        /// Side of the lake search window; lay_cities2 also passes it as the stop count, so a
        /// result above 20 means the search reached its cap.
        /// </summary>
        private const int MX_LAKE = 21;

        /// <summary>
        /// Describes the options on offer: a boolean for classic terrain at top level, and a "CITY"
        /// container holding a numeric base-efficiency hint given CITYBASEEFF and a range hint
        /// passed 0, CITYBASEEFF and CITYSPECPERCENT; prepare reads them back by the same keys.
        /// </summary>
        public static CDLLHints getMapHints()
        {
            CDLLHints rval = new CDLLHints(new CDLLInfo("SIM", "Simple World Builder", "A Simple Map Maker with no real options. Just grab and go.", "Version 1.0"));
            
             CDLLBoolHintInfo b = new CDLLBoolHintInfo(DO311SET, "Use Classic Terrain", "Use Classic Empire Deluxe Terrain Only", false);
                rval.addInfo(b);
            
            List<CDLLHintInfo> city = new List<CDLLHintInfo>();
            /*
             * Hints Defs
             */
            // Numerics and Numeric Ranges            
            CDLLNumericValueHintInfo c = new CDLLNumericValueHintInfo(CITYBASEEFF_ATTR, "City Base Efficiency", "Base efficiency for distribution", CITYBASEEFF, true);
            
            city.Add(c);
            CDLLNumericRangeValueHintInfo d = new CDLLNumericRangeValueHintInfo(CITYSPECPERCENT_ATTR, "Percentage Special", "Chance of a city specializing in production", 0, CITYBASEEFF, CITYSPECPERCENT);
            city.Add(d);
            rval.addInfo(new CDLLContainerHintInfo("CITY", "City Data", "Variables that effect the cities placed on the map", sigs_++, city));
            return rval;
        }

        /// <summary>
        /// Entry point used by the base class; all work happens in worldBuild.
        /// </summary>
        protected override void buildWorld()
        {
            worldBuild();
        }

        /// <summary>
        /// Must run before buildWorld. After the base prepare it reads the hints, clamps them and
        /// derives the size fields. For example, a base efficiency hint of 20 makes the 30-point
        /// spread too large, so cityVarEff_ becomes (int)(0.8 * 20) = 16 and efficiencies stay
        /// between 5 and 35.
        /// </summary>
        public override void prepare(int mapWidth, bool horzWrap, int mapHeight, bool vertWrap,
              CDLLHints hints, CGameMapParameters mparams, WBQueryI unitData, StringPollerI distributor,
              MapCallbackI callback, string logpath, string logname, int logLevel)
        {
            base.prepare(mapWidth, horzWrap, mapHeight, vertWrap, hints, mparams,
                 unitData, distributor, callback, logpath, logname, logLevel);
            do311TerrainOnly_ = EncodeUtil.fromBoolString(hints.getValue(DO311SET));
            allowResources_ = true;
            resBase_ = RESBASE;
            resVar_ = RESVAR;
            if (resBase_ < 1) resBase_ = 1;
            // Keeps the spread below the base so that base minus spread stays above zero; with 200
            // and 20 nothing changes.
            if (resVar_ >= resBase_) resVar_ = (int)(0.8 * resBase_);
            cityBaseEff_ = EncodeUtil.parseInt(hints.getValue(CITYBASEEFF_ATTR));
            if (cityBaseEff_ < 1) cityBaseEff_ = 1;
            if (cityVarEff_ >= cityBaseEff_) cityVarEff_ = (int)(0.8 * cityBaseEff_);
            citySpecPerc_ = EncodeUtil.parseInt(hints.getValue(CITYSPECPERCENT_ATTR));
            // The specialization chance is a percentage, clamped to 0 through 100.
            if (citySpecPerc_ > CITYBASEEFF) citySpecPerc_ = CITYBASEEFF; else if (citySpecPerc_ < 0) citySpecPerc_ = 0;
            mapa_size = mapUtil_.width_ * mapUtil_.height_;
            mapa_n_col = mapUtil_.width_;
            mapa_n_row = mapUtil_.height_;
            // Both wrap flags are set false here, so the non-wrapping branch below runs, and every
            // helper that tests mapa_hwrap or mapa_vwrap clamps instead of wrapping, whatever
            // mapUtil_ reports.
            mapa_vwrap = false;
			mapa_hwrap = false;
             if (mapa_hwrap)
            {
                mapa_scol = 0;
                mapa_ecol = mapUtil_.width_ - 1;
                mapa_size_eff = mapa_size - (2 * mapUtil_.width_);
            }
            else
            {
                // The usable interior skips the outer ring: on a 100 by 60 map that is columns 1
                // to 98, and 6000 - 2 * (100 + 58) = 5684 = 98 * 58 interior cells.
                mapa_scol = 1;
                mapa_ecol = mapUtil_.width_ - 2;
                mapa_size_eff = mapa_size - (2 * (mapUtil_.width_ + (mapUtil_.height_ - 2)));
            }
            mapa_land = 0;
            
        }
        /*
       * Here is the build world routine
       * */
        private void worldBuild()
        {
            // Runs the stages in a fixed order because each reads letters that earlier ones wrote:
            // rivers need land from lay_land, swamps need rivers, hills need mountains and peaks,
            // shallows need clear land, regions need edges, and cities need regions. select_cities
            // must follow init_cityprod, because it overwrites the efficiency and product of each
            // chosen start. Any exception, including icon_type meeting an unknown letter, lands in
            // the catch; if it comes before the callback, gotMapAndCities is never called.
            try
            {
                if (distributor_ != null) distributor_.addMessage("Please wait while building world . . ." + mstone(0));
                // Sum of two draws of 0 to 50, so 0 to 100, leaning toward 50.
                roughness_ = random_.nextInt(ROUGHNESS + 1) + random_.nextInt(ROUGHNESS + 1);
                // On a first build wetness_ still holds WETNESS, so the second form applies and
                // gives 0 to 98.
                if (wetness_ == 0) wetness_ = random_.nextInt(WETNESS + 1) + random_.nextInt(WETNESS + 1);
                else wetness_ = random_.nextInt(wetness_) + random_.nextInt(wetness_);
                // Every cell starts as sea 'S' at altitude 0. fill_map only assigns letters from
                // the third row and column inward, so the outer two rings stay sea until lay_edges
                // marks the outermost one.
                altMap_ = new Altitude[mapa_size];
                for (int i = 0; i < mapa_size; i++)
                {
                    int col = i % mapUtil_.width_;
                    int row = i / mapUtil_.width_;
                    Altitude a = new Altitude(col, row, 0);
                    altMap_[i] = a;
                    a.type = "S";
                }
                lay_land();
               
                if (distributor_ != null) distributor_.addMessage("Building the rivers . . ." + mstone(500));
                lay_rivers();
                if (distributor_ != null) distributor_.addMessage("Adding the forest . . ." + mstone(1000));
                lay_forest();
               
                lay_swamps();
                lay_peaks();
                lay_hill();
                lay_shallow();
                if (distributor_ != null) distributor_.addMessage("Edging . . ." + mstone(1500));
                lay_edges();
                if (distributor_ != null) distributor_.addMessage("Building continents . . ." + mstone(2000));
                // Groups cells into land and sea regions before cities are placed; lay_cities runs
                // it again itself.
                get_map_stat();
                if (distributor_ != null) distributor_.addMessage("Adding cities . . ." + mstone(2500));
                lay_cities();
                // Resources are drawn after the cities exist, and setGameMap then drops any that
                // fall on a city cell.
                doResources();
                if (distributor_ != null) distributor_.addMessage("Finalizing cities . . ." + mstone(8000));
                init_cityprod();
                select_cities();
                // Needs the owners set by select_cities, since it finds each position's capital by
                // owner.
                addExtraCityAssignments();
                
                // Copies the letters into mapLocs_ before the callback receives them.
                setGameMap();
                logger_.info("# cities: " + cities_.Count);
                callback_.gotMapAndCities(mapLocs_, cities_, units_, distributor_);
                if (distributor_ != null) distributor_.addMessage("Map Build Complete! " + mstone(MSTONE_TOTAL));
            }
            catch (Exception e)
            {
                logger_.info(e);
                if (distributor_ != null) distributor_.addMessage("Internal Error in Map Gen");
                if (distributor_ != null) distributor_.addMessage("MAP_FAIL");
            }
        }
        /// <summary>
        /// Gives each position extra cities and flags important ones. Unowned cities form a pool.
        /// Each position, in index order, takes numStartingCities_[i] - 1 cities (its start counts
        /// as the first), each time the pool city nearest its start, with ties going to the earlier
        /// city in the pool. Earlier positions therefore pick first, and the loop ends early once
        /// the pool is empty. For example, numStartingCities_ of 3 for position 0 hands it its two
        /// nearest free cities.
        /// </summary>
        private void addExtraCityAssignments()
        {
            if (mparams_.numPositions_ == 0) return;
            List<TempUnitStruct> ulist = new List<TempUnitStruct>();
            TempUnitStruct[] caps = new TempUnitStruct[mparams_.numPositions_];
            foreach (TempUnitStruct u in cities_)
            {
                // Owner -1 marks an unassigned city; any other owner is a position index, and that
                // city is recorded as the position's start.
                if (u.owner_ == -1)
                {
                    ulist.Add(u);
                }
                else
                {
                    caps[u.owner_] = u;
                }
            }
            for (int i = 0; i < mparams_.numPositions_ && ulist.Count > 0; i++)
            {
                for (int j = 1; j < mparams_.numStartingCities_[i]; j++)
                {
                    if (ulist.Count == 0) break;
                    // now assign a city to the current guy based on range to the capital
                    int minindex = 0;
                    TempUnitStruct minu = ulist[minindex];
                    int minrange = mapUtil_.getLocRange(minu.lx_, minu.ly_, caps[i].lx_, caps[i].ly_);
                    for (int k = 1; k < ulist.Count; k++)
                    {
                        TempUnitStruct u = ulist[k];
                        int urange = mapUtil_.getLocRange(u.lx_, u.ly_, caps[i].lx_, caps[i].ly_);
                        if (urange < minrange)
                        {
                            minu = u;
                            minindex = k;
                            minrange = urange;
                        }
                    }
                    minu.owner_ = (short)i;
                    ulist.RemoveAt(minindex);
                }
            }
            // now we handle the requirement that we need to have "important" cities for the guys
            if (mparams_.needImportant_)
            {
                // numImportant_ cities are flagged at random without repeats. They come from the
                // leftover pool when it is big enough, otherwise from all cities; when there are
                // fewer cities than needed, every city is flagged.
                List<TempUnitStruct> starters = null;
                int numneeded = mparams_.numImportant_;
                if (ulist.Count >= numneeded)
                {
                    // we can do this by just taking some from the cities left over from randomization
                    starters = new List<TempUnitStruct>(ulist);
                }
                else
                {
                    if (cities_.Count >= numneeded)
                    {
                        // We could run all the cities through the "in starting position" region test above
                        // and then chose ones out of them. But that seems an overkill, we'll just assign the cities
						starters = new List<TempUnitStruct>(cities_);
                    }
                    else
                    {
                        starters = new List<TempUnitStruct>(cities_);
                        numneeded = cities_.Count;
                    }
                }
                while (numneeded > 0)
                {
                    // Each pick is removed so no city is drawn twice; numneeded never exceeds
                    // starters.Count in any of the three cases above.
                    int guy = random_.nextInt(starters.Count);
                    TempUnitStruct u = starters[guy];
                    starters.RemoveAt(guy);
                    u.is_important_ = true;
                    numneeded--;
                }
            }
        }
		/**
		    * We build the map and place it into the mapLocs_ class member
		    * */
        private void setGameMap()
        {
           
            // Copies each cell's letter from altMap_ into mapLocs_ at the same index.
            for (int r = 0; r < mapUtil_.height_; r++)
            {
                for (int c = 0; c < mapUtil_.width_; c++)
                {
                    int mloc = mapUtil_.XY2MAP(c, r);
                    Altitude ar = altMap_[mloc];
                    mapLocs_[mloc].terrainType_ = ar.type;
                }
            }
            // A resource is stored on its cell unless that cell is a city; if two entries share a
            // cell, the later one wins.
            foreach (TempLocValueStruct l in resources_)
            {
                int mloc = mapUtil_.XY2MAP(l.loc_.x, l.loc_.y);
                if (mapLocs_[mloc].terrainType_ != "C") mapLocs_[mloc].resources_ = (uint)l.value_;
            }
        }
        private int LOC2MAP(Altitude loc)
        {
            // Row-major index: row 2, column 5 on a 100-wide map is 205.
            return loc.row * mapUtil_.width_ + loc.col;
        }
        /*
 * Returns the "type" needed for the icon, translating the map's type character
 * to the integer type.
 *
 * ARGS:
 *      1) 'type' char
 *
 * RETURNS:
 *      Integer icon type for map loc's display character.
 *
 * 'C' => city
 * 'L', 'H' => clear
 * 'S', 'A' => sea
 * 'F' => forest
 * 'R', 'W' => rough
 * 'M', 'K' => mount
 * 'V', 'P' => river
 * 'E' => edge
 */
        private int icon_type(String t)
        {
            // Any letter not listed throws, and worldBuild turns that into a failed build, so
            // every terrain letter written by a stage has to appear here.
            if (t == "C") return CITY;
            else if (t == "L" || t == "H") return CLEAR;
            else if (t == "S" || t == "A") return SEA;
            else if (t == "F") return FOREST;
            else if (t == "R" || t == "W") return ROUGH;
            else if (t == "M" || t == "K") return MOUNT;
            else if (t == "V" || t == "P") return RIVER;
            else if (t == "E") return EDGE;
            else throw new Exception("UNK: " + t);
        }
        private void lay_swamps()
        {
            // Turns some river cells 'V' into swamp 'P'. The chance starts at 5 and gains 5 for
            // each orthogonal neighbour that is sea or shallow; a draw of 0 to 99 at or below it
            // succeeds, so a river cell with two sea neighbours becomes swamp 16 times in 100.
            // Changes are gathered first and applied after the scan.
            if (do311TerrainOnly_) return;
            List<int> swampsToBuild = new List<int>();
            for (int i = 0; i < mapUtil_.width_; i++)
            {
                for (int j = 0; j < mapUtil_.height_; j++)
                {
                    if (altMap_[mapUtil_.XY2MAP(i, j)].type == "V")
                    {
                        // now we look around for sea
                        int ret = 5;
                        if (mapUtil_.validLoc((i - 1), j) && (altMap_[mapUtil_.XY2MAP((i - 1), (j))].type == "S" ||
                            altMap_[mapUtil_.XY2MAP((i - 1), (j))].type == "A")) ret += 5;
                        if (mapUtil_.validLoc((i + 1), j) && (altMap_[mapUtil_.XY2MAP((i + 1), (j))].type == "S" ||
                            altMap_[mapUtil_.XY2MAP((i + 1), (j))].type == "A")) ret += 5;
                        if (mapUtil_.validLoc((i), j + 1) && (altMap_[mapUtil_.XY2MAP((i), j + 1)].type == "S" ||
                            altMap_[mapUtil_.XY2MAP((i), j + 1)].type == "A")) ret += 5;
                        if (mapUtil_.validLoc((i), (j - 1)) && (altMap_[mapUtil_.XY2MAP((i), (j - 1))].type == "S" ||
                            altMap_[mapUtil_.XY2MAP((i), (j - 1))].type == "A")) ret += 5;
                        int val = random_.nextInt(CITYBASEEFF);
                        if (val <= ret) swampsToBuild.Add(mapUtil_.XY2MAP(i, j));
                    }
                }
            }
            foreach (int ix in swampsToBuild)
            {
                altMap_[ix].type = "P";
            }
        }

        /// <summary>
        /// Counts the sea and city cells connected to loc in any of the eight directions, returning
        /// early once the count reaches nstop. The search is a breadth-first flood over a 21 by 21
        /// window: look marks visited window cells as [col][row], look_c and look_r form the queue,
        /// and lookStatus walks it until it passes look_max. Cells outside the window are not
        /// followed, so the result covers only water inside the window.
        /// </summary>
        private int lake_size(Altitude loc, int nstop)
        {
            int[][] look = new int[MX_LAKE][];
            for (int i = 0; i < MX_LAKE; i++) look[i] = new int[MX_LAKE];
            int[] look_c = new int[MX_LAKE * MX_LAKE];
            int[] look_r = new int[MX_LAKE * MX_LAKE];
            int look_max = 0;

            // The start must be water or a city; any other cell reports size 0.
            if (icon_type(altMap_[LOC2MAP(loc)].type) != SEA && icon_type(altMap_[LOC2MAP(loc)].type) != CITY) return 0;
            for (int i = 0; i < MX_LAKE; i++)
            {
                for (int j = 0; j < MX_LAKE; j++) look[i][j] = 0;
            }

            // Window index i maps to map row staticRow + i, so the centre index 11 lands on
            // loc.row.
            int staticRow = loc.row - LAKE_LOOK - 1;
            int staticCol = loc.col - LAKE_LOOK - 1;

            look[LOOK_SIZE][LOOK_SIZE] = 1;
            look_c[0] = LOOK_SIZE;
            look_r[0] = LOOK_SIZE;
            int lookStatus = 0;
            int count = 1;
            while (!(lookStatus > look_max))
            {

                int curCol = look_c[lookStatus];
                int curRow = look_r[lookStatus];

                // The first eight entries of the offset tables are the eight neighbours.
                for (int i = 0; i <= 7; i++)
                {
                    int newCol = curCol + del_c[i];
                    int newRow = curRow + del_r[i];
                    if (newCol >= 0 && newCol < MX_LAKE && newRow >= 0 && newRow < MX_LAKE)
                        if (look[newCol][newRow] == 0)
                        {
                            look[newCol][newRow] = 1;
                            // Window cells that fall off the map are clamped onto its border by
                            // ONMAP_ROW and ONMAP_COL.
                            int nr = ONMAP_ROW(staticRow + newRow);
                            int nc = ONMAP_COL(staticCol + newCol);
                            int nt = icon_type(altMap_[mapUtil_.XY2MAP(nc, nr)].type);
                            if (nt == SEA || nt == CITY)
                            {
                                count++;
                                // The count stops as soon as it reaches nstop; callers only test
                                // whether the body reaches that size.
                                if (count >= nstop) return count;
                                look_max++;
                                look_c[look_max] = newCol;
                                look_r[look_max] = newRow;
                            }
                        } // checking on grid
                }
                lookStatus++;
            }
            return count;
        }

        /// <summary>
        /// Scatters forest 'F' over the land. The target is land_total_ * (1 + roughness_/8 +
        /// wetness_/8) / 100; with 2000 land cells and both values at 50 that is 2000 * 13 / 100 =
        /// 260. Each try picks an interior cell, skips sea and river, and accepts with chance v/6,
        /// where v is 1 plus the number of orthogonal neighbours that are not clear. A cell already
        /// forest still counts when picked again, and the loop stops after toLay + TRIES tries.
        /// </summary>
        private void lay_forest()
        {
            Altitude loc = new Altitude(0, 0, 0);
            Altitude adj = new Altitude(0, 0, 0);
            int toLay = ((land_total_ * (1 + roughness_ / 8 + wetness_ / 8)) / CITYBASEEFF);
            int tries_left = toLay + TRIES;
            while (toLay > 0 && tries_left-- != 0)
            {
                loc = random_loc_a(1);
                int type = icon_type(altMap_[LOC2MAP(loc)].type);
                int v = 1;
                if (type == SEA || type == RIVER) continue;
                // Even indexes 0, 2, 4 and 6 of the offset tables are the four orthogonal
                // neighbours.
                for (int i = 0; i < 8; i += 2)
                {
                    adj.row = mapUtil_.vwash(loc.row + del_r[i]);
                    adj.col = mapUtil_.hwash(loc.col + del_c[i]);
                    type = icon_type(altMap_[LOC2MAP(adj)].type);
                    if (type != CLEAR) v++;
                }
                if (random_.nextInt(6) < v)
                {
                    int l = LOC2MAP(loc);
                    altMap_[l].type = "F";
                    toLay--;
                }
            }
        }

        /// <summary>
        /// Records a city unit of type "CI" at (x, y), marks the cell 'C' and appends it to
        /// cities_. A city on a land region that touches sea marks that region as having a port,
        /// which lay_cities and lay_cities2 test.
        /// </summary>
        private void add_city(int x, int y)
        {
            TempUnitStruct city = new TempUnitStruct();
            city.lx_ = x;
            city.ly_ = y;
            city.utype_ = "CI";
            altMap_[mapUtil_.XY2MAP(x, y)].type = "C";
            cities_.Add(city);
            // do cont seas processing
            if (altMap_[mapUtil_.XY2MAP(x, y)].cont >= 0)
            {
                ASeaCont cont = (conts[altMap_[mapUtil_.XY2MAP(x, y)].cont]);
                if (nx_2_sea(x, y)) cont.port = true;
            }
        }

        /*
        * lays the mountain top tiles. Mountains change to 'Mountain Tops' with a chance
        * that grows with the number of adjacent Mountains.
        */
        private void lay_peaks()
        {
            // Each mountain's chance is 10 plus 20 for each orthogonal mountain neighbour, out of
            // 100; with two such neighbours, a draw of 0 to 99 at or below 50 succeeds 51 times in
            // 100. Only 'M' neighbours count, and changes are applied after the scan, so new peaks
            // do not alter other cells' odds.
            if (do311TerrainOnly_) return;
            List<int> k2Change = new List<int>();
            for (int i = 0; i < mapUtil_.width_; i++)
            {
                for (int j = 0; j < mapUtil_.height_; j++)
                {
                    if (altMap_[mapUtil_.XY2MAP(i, j)].type == "M")
                    {
                        // now we look around
                        int ret = 10;
                        if (mapUtil_.validLoc((i - 1), j) && altMap_[mapUtil_.XY2MAP((i - 1), (j))].type == "M") ret += 20;
                        if (mapUtil_.validLoc((i + 1), j) && altMap_[mapUtil_.XY2MAP((i + 1), (j))].type == "M") ret += 20;
                        if (mapUtil_.validLoc((i), j + 1) && altMap_[mapUtil_.XY2MAP((i), j + 1)].type == "M") ret += 20;
                        if (mapUtil_.validLoc((i), (j - 1)) && altMap_[mapUtil_.XY2MAP((i), (j - 1))].type == "M") ret += 20;
                        int val = random_.nextInt(CITYBASEEFF);
                        if (val <= ret)
                        {
                            k2Change.Add(mapUtil_.XY2MAP(i, j));
                        }
                    }
                }
            }
            foreach (int ix in k2Change)
            {
                altMap_[ix].type = "K";
            }
        }

        private void lay_shallow()
        {
            // Marks sea cells with clear land 'L' in any of the eight surrounding cells as shallow
            // 'A'. It runs after lay_hill, so clear cells already turned into hills 'H' no longer
            // make a coast, and forest, rough or swamp next to sea leave it deep.
            if (do311TerrainOnly_) return;
            List<int> coasts = new List<int>();
            for (int i = 0; i < mapUtil_.width_; i++)
            {
                for (int j = 0; j < mapUtil_.height_; j++)
                {
                    if (altMap_[mapUtil_.XY2MAP(i, j)].type == "S")
                    {
                        // now we look around
                        if ((mapUtil_.validLoc((i - 1), (j - 1)) && (altMap_[mapUtil_.XY2MAP((i - 1), (j - 1))].type == "L")) ||
                            (mapUtil_.validLoc((i - 1), j) && (altMap_[mapUtil_.XY2MAP((i - 1), (j))].type == "L")) ||
                            (mapUtil_.validLoc((i - 1), j + 1) && (altMap_[mapUtil_.XY2MAP((i - 1), (j + 1))].type == "L")) ||
                            (mapUtil_.validLoc((i), (j - 1)) && (altMap_[mapUtil_.XY2MAP((i), (j - 1))].type == "L")) ||
                            (mapUtil_.validLoc((i), (j)) && (altMap_[mapUtil_.XY2MAP((i), (j))].type == "L")) ||
                            (mapUtil_.validLoc((i), j + 1) && (altMap_[mapUtil_.XY2MAP((i), (j + 1))].type == "L")) ||
                            (mapUtil_.validLoc((i + 1), (j - 1)) && (altMap_[mapUtil_.XY2MAP((i + 1), (j - 1))].type == "L")) ||
                            (mapUtil_.validLoc((i + 1), j) && (altMap_[mapUtil_.XY2MAP((i + 1), (j))].type == "L")) ||
                            (mapUtil_.validLoc((i + 1), j + 1) && (altMap_[mapUtil_.XY2MAP((i + 1), (j + 1))].type == "L")))
                        {
                            coasts.Add(mapUtil_.XY2MAP(i, j));
                        }
                    }
                }
            }
            foreach (int ix in coasts)
            {
                altMap_[ix].type = "A"; // For accessible Sea
            }
        }

       

        private void lay_hill()
        {
            // Turns clear land orthogonally next to a mountain or peak into hill 'H'. Each
            // mountain gives each clear neighbour not yet chosen a coin flip, so a clear cell
            // beside two mountains gets two flips, a 3 in 4 chance. The dictionary keys keep a
            // cell from being added twice.
            if (do311TerrainOnly_) return;
            Dictionary<int, int> hillLocs = new Dictionary<int, int>();
            for (int i = 0; i < mapUtil_.width_; i++)
            {
                for (int j = 0; j < mapUtil_.height_; j++)
                {
                    if (altMap_[mapUtil_.XY2MAP(i, j)].type == "M" || altMap_[mapUtil_.XY2MAP(i, j)].type == "K")
                    {
                        // now we look around
                        if (mapUtil_.validLoc(i - 1, j) && (altMap_[mapUtil_.XY2MAP((i - 1), (j))].type == "L") && !hillLocs.ContainsKey(mapUtil_.XY2MAP((i - 1), j)))
                        {
                            if (random_.nextInt(2) == 0) hillLocs.Add(mapUtil_.XY2MAP((i - 1), (j)), 0);
                        }
                        if ( mapUtil_.validLoc((i + 1), j) && (altMap_[mapUtil_.XY2MAP((i + 1), (j))].type == "L")&& !hillLocs.ContainsKey(mapUtil_.XY2MAP((i + 1), j)))
                        {
                            if (random_.nextInt(2) == 0) hillLocs.Add(mapUtil_.XY2MAP((i + 1), (j)), 0); 
                        }
                        if ( mapUtil_.validLoc((i), j - 1) && (altMap_[mapUtil_.XY2MAP((i), (j - 1))].type == "L")&& !hillLocs.ContainsKey(mapUtil_.XY2MAP((i), j - 1)))
                        {
                            if (random_.nextInt(2) == 0) hillLocs.Add(mapUtil_.XY2MAP((i), (j - 1)),0);
                        }
                        if (mapUtil_.validLoc((i), j + 1) && (altMap_[mapUtil_.XY2MAP((i), (j + 1))].type == "L")&& !hillLocs.ContainsKey(mapUtil_.XY2MAP((i), j + 1)))
                        {
                            if (random_.nextInt(2) == 0) hillLocs.Add(mapUtil_.XY2MAP((i), (j + 1)), 0);
                        }
                        
                    }
                }
            }
            foreach (int ix in hillLocs.Keys)
            {
                altMap_[ix].type = "H";
            }
        }

        /*
        * Marks the map edges on the sides that do not wrap.
        */
        private void lay_edges()
        {
            // Uses mapUtil_'s wrap flags rather than the local ones. The border letters overwrite
            // whatever terrain was there, and later steps leave 'E' out of regions and city
            // placement.
            if (mapUtil_.hwrap_ && mapUtil_.vwrap_) return;
            if (!mapUtil_.hwrap_)
            {
                for (int j = 0; j < mapUtil_.height_; j++)
                {
                    altMap_[mapUtil_.XY2MAP(0, j)].type = "E";
                    altMap_[mapUtil_.XY2MAP(mapUtil_.width_ - 1, j)].type = "E";

                }

            }
            if (!mapUtil_.vwrap_)
            {
                for (int i = 0; i < mapUtil_.width_; i++)
                {
                    altMap_[mapUtil_.XY2MAP(i, 0)].type = "E";
                    altMap_[mapUtil_.XY2MAP(i, mapUtil_.height_ - 1)].type = "E";

                }

            }

        }

        private void get_map_stat()
        {
            // Splits the map into connected regions. Each cell not yet flagged contProc and not an
            // edge starts a new region: a sea region for 'S' or 'A', and a land region for any
            // other letter. findSisterLocs then grows the region through neighbours of the same
            // kind, using the stack list as a queue by taking from its front. Regions are appended
            // to seas and conts with their list index as id, and mapa_land ends as the total size
            // of all regions in conts.
            mapa_land = 0;
            int i = 0;
            List<Altitude> stack = new List<Altitude>();
            while (i < mapa_size)
            {
                Altitude ca = altMap_[i];
                if (ca.contProc) { }
                else
                {
                    ASeaCont cont = null;
                    if (ca.type == "E")
                    {
                        ca.contProc = true;
                    }
                    else if (ca.type == "S" || ca.type == "A")
                    {
                        cont = new ASeaCont(seas.Count, true);
                        seas.Add(cont);
                        cont.add(ca);
                        stack.Add(ca);
                    }
                    else
                    {
                        cont = new ASeaCont(conts.Count, false);
                        conts.Add(cont);
                        cont.add(ca);
                        stack.Add(ca);
                    }
                    while (stack.Count > 0)
                    {
                        Altitude ta = stack[0];
                        stack.RemoveAt(0);
                        findSisterLocs(cont, ta.row, ta.col, stack);
                    }
                }
                i++;

            }
            for (int j = 0; j < conts.Count; j++)
            {
                mapa_land += conts[j].size;
            }
        }

        /**
        * looks around a given row,col location
        * for land types and sea types and proccesses them
        * like they are all the same type
        */
        private void findSisterLocs(ASeaCont use,
                        int col, int row,
                        List<Altitude> stack)
        {
            // Visits the eight neighbours with wrapping; a neighbour joins the region and the
            // queue when it is unprocessed, is not an edge and matches the region's kind. Indexes
            // outside altMap_ are skipped.
            int i = 0;
            while (i < 8)
            {
                int r = mapUtil_.vwash(row + del_r[i]);
                int c = mapUtil_.hwash(col + del_c[i]);
                int l = mapUtil_.XY2MAP(r, c);
                if ((l < 0) || (l >= altMap_.Length)) { }
                else
                {
                    Altitude a = altMap_[l];
                    if (a.contProc || a.type == "E") { }
                    else if (use.sea_ && (a.type == "S" || a.type == "A"))
                    {
                        use.add(a);
                        stack.Add(a);
                    }
                    else if (!use.sea_ && (a.type != "S" && a.type != "A"))
                    {
                        use.add(a);
                        stack.Add(a);
                    }
                }
                i++;
            }
        }


        /// <summary>
        /// Picks a random cell kept eprot cells away from each non-wrapping border; with eprot 1 on
        /// a 100 by 60 map, rows run 1 to 58 and columns 1 to 98. Since prepare clears both wrap
        /// flags, the protected form is the one used.
        /// </summary>
        private Altitude random_loc_a(int eprot)
        {
            int row;
            if (mapa_vwrap)
                row = random_.nextInt(mapUtil_.height_);
            else
                row = eprot + random_.nextInt(mapUtil_.height_ - 2 * eprot);

            int col;

            if (mapa_hwrap)
                col = random_.nextInt(mapUtil_.width_);
            else
                col = eprot + random_.nextInt(mapUtil_.width_ - 2 * eprot);

            return new Altitude(col, row, 0);
        }

        /**
        * return the distance between two locations.
        */
        private int range(Altitude loc1, Altitude loc2)
        {
            // Distance as computed by mapUtil_.getLocRange.
            return mapUtil_.getLocRange(new CLoc(loc1.col, loc1.row), new CLoc(loc2.col, loc2.row));
        }

        /**
        * city/sea - looks around to see if a given col,row coord has
        * an adjascent Sea
        *
        * ARGS:
        *      1) col
        *      2) row
        *
        * RETURNS:
        *      True if their is an adjascent Sea
        */
        private bool nx_2_sea(int x, int y)
        {
            // Shallow 'A' counts as sea, and neighbours wrap through hwash and vwash.
            for (int i = 0; i <= 7; i++)
            {
                int s = mapUtil_.hwash(x + del_c[i]);
                int b = mapUtil_.vwash(y + del_r[i]);
                int c = mapUtil_.XY2MAP(s, b);
                if (altMap_[c].type == "S" || altMap_[c].type == "A") return true;
            }
            return false;
        }

        /// <summary>
        /// True when the unit type described by db can move onto at least one of the eight wrapped
        /// neighbours, judged by db.canMove on that cell's letter.
        /// </summary>
        private bool unit_can_move_out(int x, int y, UnitQueryI db)
        {
            for (int i = 0; i <= 7; i++)
            {
                int s = mapUtil_.hwash(x + del_c[i]);
                int b = mapUtil_.vwash(y + del_r[i]);
                int c = mapUtil_.XY2MAP(s, b);
                if (db.canMove(altMap_[c].type)) return true;
            }
            return false;
        }

        /// <summary>
        /// Inverse of the row-major index: on a 100-wide map, 250 is column 50, row 2.
        /// </summary>
        private int MAP2C(int l)
        {
            return l % mapUtil_.width_;
        }
        private int MAP2R(int l)
        {
            return l / mapUtil_.width_;
        }
        /// <summary>
        /// Scales value by a random factor from (100 - per)% to (100 + per)%, built from two draws
        /// so middle values come up more often. With value 40 and per 25, draws of 10 and 20 give
        /// 100 + 30 - 25 = 105, so 40 * 105 / 100 = 42.
        /// </summary>
        private int muddle(int value, int per)
        {
            return value * (CITYBASEEFF + random_.nextInt(per + 1) + random_.nextInt(per + 1) - per) / CITYBASEEFF;
        }

        /**
         * city land
         * places all cities, including Sea cities
         */

        private void lay_cities()
        {
            // Places cities by a weighted draw over the map. The target count is min(interior /
            // 50, land / 15), muddled by 25%, then kept to at least 10 and at most max(size / 200,
            // 200). On a 5684-cell interior with 2000 land cells that is min(113, 133) = 113
            // before muddling.
            CProbTbl table = null;

            int tot = Math.Min(mapa_size_eff / 50, land_total_ / 15);
            tot = muddle(tot, 25);
            tot = Math.Min(Math.Max(mapa_size / 200, 200), Math.Max(10, tot));
            logger_.info("W: " + wetness_ + " TL: " + tot + " FA: " + Math.Max(mapa_size / 200, 200) + " FB:" + Math.Max(10, tot));
            
            // A wetness_ above 90 replaces the land count with fake = interior / 10, 568 for a
            // 5684-cell interior, giving min(113, 37) = 37 before muddling.
            if (wetness_ != 0 && wetness_ > 90)
            {
                int fake = mapa_size_eff / 10;
                logger_.info("Land: " + land_total_ + "   Eff Sz:" +mapa_size_eff + " Fake:" + fake);

                int newtot = Math.Min(mapa_size_eff / 50, fake / 15);
                newtot = muddle(newtot, 25);
                newtot = Math.Min(Math.Max(mapa_size / 200, 200), Math.Max(10, newtot));
                logger_.info("W: " + wetness_ + " TL: " + newtot + " FA: " + Math.Max(mapa_size / 200, 200) + " FB:" + Math.Max(10, newtot));
                
               
                
                tot = newtot;
            }
            // reget continents if we did any movement
            get_map_stat();
            table = new CProbTbl(mapa_size, random_);
          
            // Weights: sea, edge, mountain and peak cells get 0, cells with a region index get
            // sea_tbl_val, and the rest get a quarter of it; table.tot holds their sum. With 2000
            // land cells, 32500 / 2001 = 16, so cells weigh 16 or 4.
            int sea_tbl_val = Math.Min(200, 32500 / (mapa_land + 1));
            int edge_sea_tbl_val = sea_tbl_val / 4;
            for (int i = 0; i < mapa_size; i++)
            {
                int t = icon_type(altMap_[i].type);
                if (t == SEA || t == EDGE)
                {
                    table.table[i] = 0;
                }
                else if (t == MOUNT)
                {
                    table.table[i] = 0;
                }
                else if (altMap_[i].cont >= 0)
                {
                    table.table[i] = sea_tbl_val;
                    table.tot += sea_tbl_val;
                }
                else
                {
                    table.table[i] = edge_sea_tbl_val;
                    table.tot += edge_sea_tbl_val;
                }
            }
            // single counts consecutive failed searches. It is reset to 100 unless the last pass
            // ended with sing_end, so after 99 failures in a row the rest of the count goes to
            // lay_cities2.
            bool sing_end = false;
            int single = CITYBASEEFF;
            int maxrun = tot;
            while (table.tot != 0 && tot != 0)
            {
                // Progress moves from 35% toward 75% as the remaining count falls.
                if (distributor_ != null) distributor_.addMessage("Adding Cities : " + mstone(3500 + (4000 * ((float)((maxrun - tot)) / maxrun))));

                if (!sing_end) single = CITYBASEEFF;
                sing_end = false;
                if (--single == 0)
                {
                    lay_cities2(tot);
                    break;
                }
                int r = table.rand_tab();
                int c = MAP2C(r);
                int cr = MAP2R(r);

                // The first city of a land region with no port yet must touch sea. If the drawn
                // cell does not, the search walks in one random direction for up to max(width,
                // height) - 1 steps, passing over cities, sea and mountains, and takes the first
                // other cell that touches sea. Reaching an edge or running out of steps sets
                // sing_end, and nothing is placed this pass.
                if (altMap_[r].cont >= 0 && !conts[altMap_[r].cont].port && !nx_2_sea(c, cr))
                { // must find new

                    int d = random_.nextInt(8);
                    int s = Math.Max(mapUtil_.width_, mapUtil_.height_);

                    while (!sing_end)
                    {
                        if (--s == 0)
                        {
                            sing_end = true;
                            break;

                        }
                        c = mapUtil_.hwash(c + del_c[d]);
                        cr = mapUtil_.vwash(cr + del_r[d]);
                        r = mapUtil_.XY2MAP(c, cr);
                        int typValue = icon_type(altMap_[r].type);
                        switch (typValue)
                        {
                            case EDGE:
                                sing_end = true;
                                continue;
                            case CITY:
                            case SEA:
                            case MOUNT:
                                continue;
                            default:
                                break;
                        }

                        if (!nx_2_sea(c, cr))
                        {
                            continue;
                        }
                        break;
                    }
                }
                // The placed cell's weight drops to 0, then nearby weights are cut over nested
                // squares of radius 1 to 4. Radius 1 zeroes every neighbour, and radii 2, 3 and 4
                // divide weights by 4, 3 and 2, never going below 1. Because the squares nest, a
                // cell two away with weight 16 becomes 16/4 = 4, then 4/3 = 1, then stays 1, while
                // a cell four away only halves to 8.
                if (!sing_end) // must be a valid place!
                {
                    c = MAP2C(r);
                    cr = MAP2R(r);
                    add_city(c, cr);
                    tot--;
                    if (altMap_[r].cont >= 0)
                        conts[altMap_[r].cont].port = true;
                    table.tot -= table.table[r];
                    table.table[r] = 0;
                    for (int rn = 1; rn < 5; rn++)
                    {
                        // we need to build the list of locs
                        List<KeyValuePair<int, int>> locsInLoop = get_locs_loop(c, cr, rn, false);
                        int cnt = locsInLoop.Count;
                        int remaining = 6 - rn;
                        while (cnt-- > 0)
                        {
                            r = mapUtil_.XY2MAP(locsInLoop[cnt].Key, locsInLoop[cnt].Value);
                            if (table.table[r] != 0)
                            {
                                int val = 0;
                                if (rn == 1)
                                {
                                    val = 0;
                                }
                                else
                                {
                                    val = Math.Max(1, table.table[r] / remaining);
                                }
                                table.tot -= table.table[r] - val;
                                table.table[r] = val;
                            }
                        }
                    }
                }
            }
            // Cities still missing go to lay_cities2 and then lay_cities3; neither call changes
            // tot, so when the first test holds, the second holds too.
            if (tot > 0)
            {
                lay_cities2(tot);
            }
            if (tot > 0)
            {
                // very very bad situation
                lay_cities3(tot);
            }

        }

        

        /// <summary>
        /// Returns the coordinates of the square of side 2 * rng + 1 around (cx, cy), keeping only
        /// cells that mapUtil_.validLoc accepts. For rng 1 around (5, 5) that is the nine cells
        /// from (4, 4) to (6, 6), centre included. With edge_flag set, cells whose mapLocs_ terrain
        /// is 'E' are left out; lay_cities runs before setGameMap writes mapLocs_ and passes false.
        /// </summary>
        public List<KeyValuePair<int, int>> get_locs_loop(int cx, int cy, int rng, bool edge_flag)
        {
            List<KeyValuePair<int, int>> locs = new List<KeyValuePair<int, int>>();
            // Three cases, rng == -1, 0 or nonneg
            if (rng <= 0)
            {
                locs.Add(new KeyValuePair<int, int>(cx, cy));
                return locs; // even if its invalid
            }
            // now its the complicated Loop Case
            int start_x = cx - rng;
            int start_y = cy - rng;

            int end_x = cx + rng;
            int end_y = cy + rng;
            for (int i = start_x; i <= end_x; i++)
            {
                for (int j = start_y; j <= end_y; j++)
                {
                    if (!mapUtil_.validLoc(i, j))
                    {
                        continue;
                    }
                    int mindx = mapUtil_.XY2MAP(i, j);
                    String typ = mapLocs_[mindx].terrainType_;
                    // dealing with edge cases
                    if (edge_flag && typ == "E") continue;
                    locs.Add(new KeyValuePair<int, int>(i, j));
                }
            }
            return locs;



        }


        /// <summary>
        /// Last-resort placement: any random interior cell that is not a city or an edge and has no
        /// city among its eight neighbours gets a city, whatever its terrain, sea and mountain
        /// included. It gives up after tolay + TRIES tries.
        /// </summary>
        private void lay_cities3(int tolay)
        {
            Altitude loc = new Altitude(0, 0, 0);
            Altitude adj = new Altitude(0, 0, 0); // whatever
            int tries_left = tolay + TRIES;
            while (tolay > 0 && tries_left-- != 0)
            {
                loc = random_loc_a(1);
                int type = icon_type(altMap_[LOC2MAP(loc)].type);
                if (type == CITY || type == EDGE) continue;
                bool wtc = false;

                for (int i = 0; i < 8; i++)
                {
                    adj.row = mapUtil_.vwash(loc.row + del_r[i]);
                    adj.col = mapUtil_.hwash(loc.col + del_c[i]);
                    type = icon_type(altMap_[LOC2MAP(adj)].type);
                    if (type == CITY) wtc = true;
                }
                if (wtc)
                {
                    continue;
                }

                add_city(loc.col, loc.row);
                tolay--;

            }
        }

        /// <summary>
        /// Fallback placement scored by surroundings. A random interior non-city cell starts with v
        /// = 4 if clear, 2 if rough and 1 otherwise. Each neighbouring sea adds 1, or 2 when
        /// lake_size finds more than 20 connected water cells, and each neighbouring river or swamp
        /// adds 1. The cell is kept only if its region already has a port or it borders such large
        /// water, no city is adjacent, and a draw of 0 to 11 falls below v. A clear cell beside one
        /// large-water cell has v = 6, a 1 in 2 chance.
        /// </summary>
        private void lay_cities2(int tolay)
        {
            Altitude loc = new Altitude(0, 0, 0);
            Altitude adj = new Altitude(0, 0, 0); // whatever
            int tries_left = tolay + TRIES;
            while (tolay > 0 && tries_left-- != 0)
            {
                loc = random_loc_a(1);
                int type = icon_type(altMap_[LOC2MAP(loc)].type);
                int v = 1; // nothing
                if (type == CITY) continue;
                if (type == ROUGH)
                {
                    v = 2;
                }
                else if (type == CLEAR)
                {
                    v = 4;
                }
                bool land = false;
                bool near_city = false; // for city checking
                if (altMap_[LOC2MAP(loc)].cont >= 0) land = conts[altMap_[LOC2MAP(loc)].cont].port;

                for (int i = 0; i < 8; i++)
                {
                    adj.row = mapUtil_.vwash(loc.row + del_r[i]);
                    adj.col = mapUtil_.hwash(loc.col + del_c[i]);
                    type = icon_type(altMap_[LOC2MAP(adj)].type);
                    // little extra test if its a lake
                    if (type == SEA)
                    {
                        // lake_size stops at MX_LAKE, so more than 20 means the water reached the
                        // search cap.
                        if (lake_size(adj, MX_LAKE) > 20)
                        {
                            land = true;
                            v++;
                        }
                        v++;
                    }
                    else if (type == RIVER)
                    {
                        v++;
                    }
                    else if (type == CITY)
                    {
                        near_city = true;
                    }
                }
                if (!land || near_city) continue;
                if (random_.nextInt(12) >= v) continue;
                add_city(loc.col, loc.row);
                tolay--;

            }
        }

        private void init_cityprod()
        {
            // Sets each city's efficiency to cityBaseEff_ plus or minus a draw below cityVarEff_,
            // 71 to 129 with 100 and 30. In 100 - citySpecPerc_ percent of cases the product is
            // "CNUT". Otherwise a random product the "CI" unit can make is chosen, but it is set
            // only if that product's unit can move onto a neighbour of the city.
            UnitQueryI ci_data = unitData_.getUnitInfo("CI");
            List<String> prods = ci_data.produceables();
            int i = 0;
            while (i < cities_.Count)
            {
                TempUnitStruct city = cities_[i];
                city.prod_eff_ = cityBaseEff_ + ((random_.nextInt(2) == 0) ? 1 : -1) * random_.nextInt(cityVarEff_);
                if (random_.nextInt(CITYBASEEFF) >= citySpecPerc_)
                {
                    city.spec_ = "CNUT";
                }
                else
                {
                    int ss = random_.nextInt(prods.Count);
                    String s = prods[ss];
                    if (unit_can_move_out(city.lx_, city.ly_, unitData_.getUnitInfo(s)))
                    {
                        city.spec_ = s;
                    }

                }
                i++;
            }
        }
        /**
         * picks the starting city of each position
         */

        private void select_cities()
        {
            // Picks one starting city per position. It counts the cities on each land region and
            // looks for a region size, in cities, shared by at least numPositions_ regions; when
            // one is found, every start is a coastal city on a different region of that size. Each
            // later pick is weighted by distance from the earlier starts, so positions spread out.
            int[] power = new int[LOOK_SIZE];
            bool[] bpower = new bool[LOOK_SIZE];
            for (int i = 0; i < LOOK_SIZE; i++)
            {
                power[i] = 0;
                bpower[i] = false;
            }
            int ncity = cities_.Count;
            logger_.info("N City: " + ncity);
            CProbTbl powerTable = new CProbTbl(LOOK_SIZE, random_);
            for (int i = 0; i < powerTable.n; i++) powerTable.table[i] = 0;
            Altitude[] starting_location = new Altitude[mparams_.numPositions_];
            int[] cityUsed = new int[conts.Count];
            for (int i = 0; i < conts.Count; i++) cityUsed[i] = 0;
            // cityUsed holds the number of cities on each land region.
            for (int i = 0; i < ncity; i++)
            {
                TempUnitStruct u = cities_[i];
                int contIdx = altMap_[mapUtil_.XY2MAP(u.lx_, u.ly_)].cont;
                if (contIdx >= 0) cityUsed[contIdx]++;
            }
            // power[n] sums the cities over regions with exactly n cities, with 10 meaning ten or
            // more, so power[n] / n is how many regions have n cities; three regions of three
            // cities give power[3] = 9, which is 3 regions.
            for (int i = 0; i < cityUsed.Length; i++)
            {
                if (cityUsed[i] > 0)
                {
                    if (cityUsed[i] > 9)
                    {
                        power[10] += cityUsed[i];
                    }
                    else
                    {
                        power[cityUsed[i]] += cityUsed[i];
                    }
                }
            }
            // Each size from 1 to 9 with enough regions for all positions becomes a choice; sizes
            // 2 to 4 weigh 10 and the others 1.
            for (int i = 1; i <= 9; i++)
            {
                if (power[i] / i >= mparams_.numPositions_)
                {
                    if (i >= 2 && i <= 4) powerTable.table[i] = 10;
                    else powerTable.table[i] = 1;
                    powerTable.tot += powerTable.table[i];
                }
            }
            bool own_continents = false;
            if (powerTable.tot != 0)
            {
                bpower[powerTable.rand_tab()] = true;
                own_continents = true;
            }
            else
            {
                // When no single size is enough, sizes from 2 upward are enabled together until
                // the regions found cover all positions; if sizes 2 to 9 still fall short,
                // own_continents stays false and every city is eligible.
                bpower[2] = true;
                int conts_found = power[2] / 2;
                for (int i = 3; i <= 9; i++)
                {
                    bpower[i] = true;
                    conts_found += power[i] / i;
                    if (conts_found >= mparams_.numPositions_)
                    {
                        own_continents = true;
                        break;
                    }
                }

            }

            CProbTbl cityTbl = new CProbTbl(ncity, random_);
            for (int i = 0; i < powerTable.n; i++) powerTable.table[i] = 0;
            for (int i = 0; i < ncity; i++)
            {
                TempUnitStruct u = cities_[i];
                int contIdx = altMap_[mapUtil_.XY2MAP(u.lx_, u.ly_)].cont;
                // With own_continents, a city is eligible only on a region of fewer than ten
                // cities whose size is enabled, and only if it touches sea.
                if (!own_continents || ((contIdx >= 0) && cityUsed[contIdx] < 10 && bpower[cityUsed[contIdx]] && nx_2_sea(u.lx_, u.ly_)))
                {
                    cityTbl.table[i] = 1;
                }
                else
                {
                    cityTbl.table[i] = 0;
                }
            }
            int placed = 0;
            for (int k = 0; k < mparams_.numPositions_; k++)
            {
                starting_location[k] = null;
                cityTbl.recalc_ptab();
                // When no eligible weight is left, every still unowned city is given weight 1 and
                // the table is recalculated.
                if (cityTbl.tot <= 0)
                {
                    for (int i = 0; i < ncity; i++)
                    {
                        TempUnitStruct u = cities_[i];
                        if (u.owner_ == -1)
                        {
                            cityTbl.table[i] = 1;
                        }
                    }
                    cityTbl.recalc_ptab();
                }

                int city = cityTbl.rand_tab();
                TempUnitStruct x = cities_[city];
                // The start is owned by position k with efficiency 100 and product "CNUT",
                // replacing what init_cityprod set.
                x.owner_ = (short)k;
                x.prod_eff_ = CITYBASEEFF;
                x.spec_ = "CNUT";
                x.is_capital_ = mparams_.needCapitals_;
                starting_location[k] = new Altitude(x.lx_, x.ly_, 0);
                placed++;
                if (placed >= mparams_.numPositions_) // done
                    break;
                cityTbl.table[city] = 0;
                int n_cont = altMap_[mapUtil_.XY2MAP(x.lx_, x.ly_)].cont;
                // With own continents, every other city on the chosen start's continent is taken
                // out, so no two positions start on the same continent.
                if (own_continents && n_cont >= 0)
                {
                    for (int j = 0; j < ncity; j++)
                    {
                        TempUnitStruct u = cities_[j];
                        int u_cont = altMap_[mapUtil_.XY2MAP(u.lx_, u.ly_)].cont;
                        if (n_cont == u_cont)
                        {
                            cityTbl.table[j] = 0;
                        }
                    }
                }
                // Each still eligible city gets the weight min(160, d * d / 100 + 1), where d is
                // its distance to the nearest start so far: 30 away gives 10, and 130 away gives
                // 170, capped to 160, so distant cities are likelier. Weights already at 0 stay 0.
                for (int j = 0; j < ncity; j++)
                {
                    TempUnitStruct u = cities_[j];
                    if (cityTbl.table[j] != 0)
                    {
                        cityTbl.table[j] = 160;
                        for (int m = 0; m <= k; m++)
                        {
                            if (starting_location[m] != null)
                            {
                                int dd = range(starting_location[m], new Altitude(u.lx_, u.ly_, 0));
                                dd = (dd * dd / CITYBASEEFF) + 1;
                                cityTbl.table[j] = Math.Min(cityTbl.table[j], dd);
                            }
                        }
                    }
                }
            }
        }

       /**
       * Gives the land form of the map.
       *
       * For this Check out the algorithm at
       * http://www.lcs.mit.edu/research/archives/1983/LCS/TR-327.pdf
       * for a more complete version, but we are making it simpler here.
       */
        public void lay_land()
        {
            
            // Each cell starts at a random altitude in a band around 50; scope = roughness_/2 +
            // 16, so roughness 50 gives scope 41 and altitudes 30 to 70. After smoothing, n
            // strokes are drawn, with n = 10 + size/300, increased by roughness_ * n / 50; a
            // 6000-cell map with roughness 50 gets 30 + 30 = 60 strokes.
            int scope = roughness_ / 2 + 16;
            int baseAlt = ROUGHNESS - scope / 2;

            for (int i = 0; i < mapa_size; i++)
                altMap_[i].f = baseAlt + random_.nextInt(scope);

            smooth_map();

            int n = 10 + (mapa_size / 300);
            n = n + (roughness_ * n / ROUGHNESS);

            // Stroke width: (columns + rows) / 25, kept within 3 to 8; 6 for a 100 by 60 map.
            int size = Math.Max(3, Math.Min(8, (mapa_n_col + mapa_n_row) / 25));

            // Offsets shared by all strokes, so the second endpoints lean the same way; with size
            // 6 they range from -3 to 2.
            int roff = (-size + random_.nextInt(size * 2)) / 2;
            int coff = (-size + random_.nextInt(size * 2)) / 2;


            for (int i = 0; i < n; i++)
            {
                // Each stroke joins two nearby endpoints and pulls the cells near that segment
                // toward a random height of 0 to 100.
                CLoc loc1 = random_loc(size);
                CLoc loc2 = new CLoc(0, 0);
                
                loc2.y = INMAP_ROW(loc1.y + roff - size / 4 + random_.nextInt(size / 2));
                loc2.x = INMAP_COL(loc1.x + coff - size / 4 + random_.nextInt(size / 2));

                int height = random_.nextInt(CITYBASEEFF + 1);

                int r = range(loc1, loc2);

                CLoc l1 = new CLoc(0, 0);
                l1.y = Math.Max(1, Math.Min(loc1.y, loc2.y) - size);

                // Rows stay within 1 to mapa_n_row - 2, so the border rows keep their start
                // values.
                int end_y =
                    Math.Min(mapa_n_row - 2, Math.Max(loc1.y, loc2.y) + size + 1);

                int scol = 0;
                int s1, e1;
                if (mapa_hwrap)
                {
                    scol = Math.Min(loc1.x, loc2.x) - size;
                    s1 = FIX_COL(loc1.x - size);
                    e1 = FIX_COLH(loc1.x + size + 1);
                }
                else
                {
                    scol = Math.Max(1, Math.Min(loc1.x, loc2.x) - size);
                    s1 = scol;
                    e1 = Math.Min(mapa_n_col - 2, Math.Max(loc1.x, loc2.x) + size) + 1;
                }
                // loc tracks the unwrapped column used for distances, while l1 holds the column
                // used to index altMap_.
                CLoc loc = new CLoc(l1);
                while (l1.y != end_y)
                {
                    loc.x = scol;
                    l1.x = s1;

                    while (l1.x != e1)
                    {
                        // d1 + d2 - r is 0 on the segment and grows away from it, tracing ellipses
                        // around the two endpoints; scaled by 100/size, cells below 100 are moved.
                        // With size 6, a cell on the segment gets j = 0 and takes the full height,
                        // and one with d1 + d2 - r = 3 gets j = 50 and moves halfway.
                        int j = range(loc, loc1) + range(loc, loc2) - r;
                        j = (j * CITYBASEEFF) / size;

                        if (j < CITYBASEEFF)
                        {

                            j = CITYBASEEFF - Math.Max(j, 0);
                            int l = altMap_[LOC2MAP(l1)].f;
                            l += (height - l) * j / CITYBASEEFF;
                            l = Math.Max(0, Math.Min(CITYBASEEFF, l));
                            altMap_[LOC2MAP(l1)].f = l;
                           
                        }
                        l1.x = FIX_COLH(l1.x + 1);
                        loc.x++;
                    }
                    l1.y++;
                    loc.y++;
                }
            }
            fill_map();
        }

        /// <summary>
        /// Clamps a row into 1 to mapa_n_row - 2.
        /// </summary>
        private int INMAP_ROW(int r)
        {
            return r < 1 ? 1 : r >= mapa_n_row - 1 ? mapa_n_row - 2 : r;
        }
        /// <summary>
        /// Wraps on a horizontally wrapping map; otherwise clamps into 1 to mapa_n_col - 2.
        /// </summary>
        private int INMAP_COL(int c)
        {
            return mapa_hwrap ? (c + mapa_n_col) % mapa_n_col : (c < 1) ? 1 : (c >= mapa_n_col - 1) ? mapa_n_col - 2 : c;
        }
        /// <summary>
        /// Wraps any column from -mapa_n_col upward.
        /// </summary>
        private int FIX_COL(int c)
        {
            return (c + mapa_n_col) % mapa_n_col;
        }
        /// <summary>
        /// Wraps only columns past the right side; negative input stays negative under C#'s %.
        /// </summary>
        private int FIX_COLH(int c)
        {
            return (c) % mapa_n_col;
        }
        /// <summary>
        /// Distance is the larger of the column and row differences, with the column difference
        /// taken the short way round on a wrapping map: (2, 3) to (7, 5) is 5, and columns 2 and 97
        /// on a 100-wide wrapping map are 5 apart.
        /// </summary>
        private int range(CLoc loc1, CLoc loc2)
        {
            int x1, y1;
            x1 = Math.Abs(loc1.x - loc2.x);
            y1 = Math.Abs(loc1.y - loc2.y);
            if (mapa_hwrap && x1 > mapa_n_col / 2)
            {
                x1 = mapa_n_col - x1;
            }
            return x1 > y1 ? x1 : y1;
        }

        /// <summary>
        /// Rows always stay eprot from the top and bottom; columns do so only when the map does not
        /// wrap.
        /// </summary>
        private CLoc random_loc(int eprot)
        {

            CLoc l = new CLoc(0, 0);
            l.y = eprot + random_.nextInt(mapa_n_row - eprot * 2);

            if (mapa_hwrap)
                l.x = random_.nextInt(mapa_n_col);
            else
                l.x = eprot + random_.nextInt(mapa_n_col - eprot * 2);

            return l;
        }

        /*
         * Used for smoothing the elevation map.
         */
        private void smooth_map()
        {
            // Replaces each interior cell with the average of itself and its four orthogonal
            // neighbours, in place and row by row, so cells to the left and above are already
            // smoothed when used; 40, 50, 60, 50 and 50 average to 50.
            for (int row = 1; row < mapa_n_row - 1; row++)
            {
                int index = CR2MAP(1, row);
                for (int col = 1; col < mapa_n_col - 1; col++, index++)
                {
                    altMap_[index].f =
                        (altMap_[index].f
                             + altMap_[index - 1].f
                             + altMap_[index + 1].f
                             + altMap_[index - mapa_n_col].f
                             + altMap_[index + mapa_n_col].f)
                            / 5;
                }
                if (mapa_hwrap)
                {
                    index = CR2MAP(0, row);
                    altMap_[index].f =
                        (altMap_[index].f
                             + altMap_[index - 1 + mapa_n_col].f
                             + altMap_[index + 1].f
                             + altMap_[index - mapa_n_col].f
                             + altMap_[index + mapa_n_col].f)
                            / 5;
                    index = CR2MAP(mapa_n_col, row);
                    altMap_[index].f =
                        (altMap_[index].f
                             + altMap_[index - 1].f
                             + altMap_[index + 1 - mapa_n_col].f
                             + altMap_[index - mapa_n_col].f
                             + altMap_[index + mapa_n_col].f)
                            / 5;
                }
            }
        }

        /// <summary>
        /// Row-major index using mapa_n_col.
        /// </summary>
        private int LOC2MAP(CLoc l)
        {
            return (l.y) * mapa_n_col + (l.x);
        }

        private int CR2MAP(int c, int r)
        {
            return (r) * mapa_n_col + (c);
        }

        /// <summary>
        /// Turns altitudes into terrain by percentile. It first jitters each interior cell by the
        /// difference of two draws below 1 + roughness_/15 (4 for roughness 50, so -3 to +3),
        /// clamps the result to 0 to 100 and builds a histogram. Walking the histogram upward sets
        /// sea_alt, clear_alt and rough_alt so that given shares of the interior fall below each;
        /// cells below sea_alt become sea, then clear, rough, and mountain above rough_alt.
        /// </summary>
        public void fill_map()
        {
            int[] histogram = new int[CITYBASEEFF + 1];
            for (int c = 0; c <= CITYBASEEFF; c++)
            {
                histogram[c] = 0;
            }
            int slant_const = 1 + (roughness_ / 15);
            for (int r = 1; r <= mapa_n_row - 2; r++)
            {
                for (int l = CR2MAP(mapa_scol, r), c = mapa_scol; c <= mapa_ecol; c++, l++)
                {
                    int t = altMap_[l].f + (random_.nextInt(slant_const) - random_.nextInt(slant_const));
                    t = Math.Min(CITYBASEEFF, Math.Max(0, t));
                    altMap_[l].f = t;
                    histogram[t]++;
                }
            }

            // Sea share in percent is the least of 70 + size/500, 90 and 50 + wetness_/2; a
            // 6000-cell map with wetness 50 gets min(82, 90, 75) = 75, so sea_alt is the first
            // altitude at which the running count reaches 75% of the interior.
            int ef1 = Math.Min(Math.Min(70 + (mapa_size / 500), 90), 50 + (wetness_ / 2));
            int ef2 = (mapa_size_eff * ef1) / CITYBASEEFF;
            int sea_alt = 0, temp = 0;
            while ((temp += histogram[sea_alt]) < ef2) sea_alt++;
            land_total_ = mapa_size_eff - temp;

            // Of the cells left, 90 - roughness_/8 minus a draw of 0 to 9 percent become clear (75
            // to 84 for roughness 50); the next threshold takes 85 - roughness_/8 minus a draw
            // percent of the rest as rough, and everything above is mountain.
            ef1 = 90 - roughness_ / 8 - random_.nextInt(10);
            ef2 = temp + ((mapa_size_eff - temp) * ef1) / CITYBASEEFF;
            int clear_alt = sea_alt + 1;
            while ((temp += histogram[clear_alt]) < ef2) clear_alt++;

            ef1 = 85 - roughness_ / 8 - random_.nextInt(10);
            ef2 = temp + ((mapa_size_eff - temp) * ef1) / CITYBASEEFF;
            int rough_alt = clear_alt + 1;
            while ((temp += histogram[rough_alt]) < ef2) rough_alt++;

            int cstart = 0;
            int cend = 0;
            if (mapa_hwrap)
            {
                cstart = 0;
                cend = mapa_n_col - 1;
            }
            else
            {
                cstart = 2;
                cend = mapa_n_col - 3;
            }

            // Wet bands sit 15 to 25 percent of the height from the top and the bottom. On a
            // 60-row map, a top value of 12 makes rough cells in rows 11 to 13 wet 'W' with a 1 in
            // 2 chance, and those in rows up to 10 always.
            float w1 = (15 + random_.nextInt(LOOK_SIZE)) / 100.0f * mapUtil_.height_;
            float w2 = mapUtil_.height_ - (15 + random_.nextInt(LOOK_SIZE)) / 100.0f * mapUtil_.height_;

            int rwetla = (int)w1, rwetlb = (int)w2;

            // Only rows and columns from 2 to size - 3 are assigned while wrapping is off, so the
            // two outer rings keep the sea letter set in worldBuild.
            for (int r = 2; r <= mapa_n_row - 3; r++)
            {
                for (int cc = cstart, l = CR2MAP(cstart, r);
                         cc <= cend; cc++, l++)
                {
                    // A cell whose four orthogonal neighbours all lie below sea level keeps its
                    // current letter three times in four, whatever its own height.
                    if (altMap_[CR2MAP(FIX_COL(cc - 1), r)].f < sea_alt &&
                        altMap_[CR2MAP(FIX_COL(cc + 1), r)].f < sea_alt &&
                        altMap_[CR2MAP(cc, (r - 1))].f < sea_alt &&
                        altMap_[CR2MAP(cc, (r + 1))].f < sea_alt &&
                        random_.nextInt(4) != 0)
                        continue; // prevent mounds of rock in sea
                    {
                        if (altMap_[l].f < sea_alt)
                        {
                            altMap_[l].type = "S";
                        }
                        else if (altMap_[l].f < clear_alt)
                        {
                            altMap_[l].type = "L";
                        }
                        else if (altMap_[l].f < rough_alt)
                        {
                            altMap_[l].type = "R";
                            if (!do311TerrainOnly_)
                            {
                                if ((r == rwetla) || (r == rwetla + 1) || (r == rwetla - 1))
                                {
                                    if (random_.nextInt(2) == 0) altMap_[l].type = ("W");
                                }
                                else if ((rwetla - 1) > r) altMap_[l].type = ("W");
                                else if ((r == rwetlb) || (r == rwetlb + 1) || (r == rwetlb - 1))
                                {
                                    if (random_.nextInt(2) == 0) altMap_[l].type = ("W");
                                }
                                else if (r > rwetlb) altMap_[l].type = ("W");

                            }
                        }
                        else
                        {
                            altMap_[l].type = "M";
                        }
                    }
                }

            }
        }

        /**
         * building rivers
         */

        public void lay_rivers()
        {
            // Lays rivers until land_total_ * (5 + wetness_/5) / 100 cells are river; 2000 land
            // cells at wetness 50 need 300. Each river starts at a random cell at least two from
            // the border that is neither water nor orthogonally next to water. It then walks
            // downhill one orthogonal step at a time, marking cells 'V', until it joins water.
            // Failed rivers are undone, and the method returns early when any attempt budget runs
            // out.
            CLoc[] river_turn = new CLoc[MX_RIVER];
            String[] river_terrain = new String[MX_RIVER];
            CLoc cur_river = null;
            int toLay = ((land_total_ * (5 + wetness_ / 5)) / CITYBASEEFF);
            int tries_left = TRIES;
            while (toLay > 0)
            {
                if (--tries_left <= 0) return;

                int doCont = TRIES;
                while (true)
                {
                    // must be able to move out to make river
                    if (--doCont <= 0) return;
                    CLoc loc = random_loc(2);

                    bool wtc = false;
                    // Indexes 0, 2, 4 and 6 are the orthogonal neighbours, and 8 is the cell
                    // itself.
                    for (int i = 0; i <= 8; i += 2)
                    {
                        CLoc adj = new CLoc(0, 0);
                        adj.y = loc.y + del_r[i];
                        adj.x = FIX_COL(loc.x + del_c[i]);

                        int adjType = icon_type(altMap_[LOC2MAP(adj)].type);
                        if (adjType == SEA || adjType == RIVER)
                        {
                            wtc = true;
                            break;
                        }
                    }
                    if (wtc)
                    {
                        continue;
                    }
                    bool nlake = false;
                    int rturn = 0; //index into the tables
                    doCont = TRIES;
                    while (true)
                    {
                        if (--doCont <= 0) return;
                        // 101 is above any altitude, so it remains only when no neighbour could be
                        // taken.
                        int max_alt = 101; //lowest (sea level) is taken first
                        String loc_t = altMap_[LOC2MAP(loc)].type;
                        int type = icon_type(loc_t);
                        if (type != SEA && type != RIVER && type != EDGE)
                        {
                            int i = LOC2MAP(loc);
                            altMap_[i].type = "V";
                            toLay--;
                        }

                        bool hlake = false;

                        for (int j = 0; j <= 6; j += 2)
                        {

                            if (loc == null) throw new Exception("Null Loc in lay rivers");

                            CLoc test = new CLoc(0, 0);
                            test.y = loc.y + del_r[j];
                            test.x = FIX_COL(loc.x + del_c[j]);

                            /*
                             * We skip this possible, look around if its somewhere we already visited on our river
                             * This prevents from jumping on itself.
                             */
                            bool visited = false;
                            // Neighbours within one cell of any earlier step of this river are
                            // skipped, so the river cannot fold back onto itself.
                            if (rturn != 0)
                            {
                                for (int k = 0; k < rturn; k++)
                                {
                                    if (river_turn[k] != null
                                         && range(test, river_turn[k]) <= 1)
                                    {
                                        visited = true;
                                        break;
                                    }
                                }
                            }
                            if (visited) continue;
                            // Water neighbours count 100 lower, so an adjoining sea or river beats
                            // dry land; otherwise the lowest neighbour is chosen.
                            int temp_alt = altMap_[LOC2MAP(test)].f;

                            type = icon_type(altMap_[LOC2MAP(test)].type);
                            if (type == SEA || type == RIVER) // just head towards it!
                            {
                                temp_alt -= CITYBASEEFF;
                                hlake = true;
                            }
                            if ((type != EDGE) && (temp_alt < max_alt))
                            {
                                max_alt = temp_alt;
                                cur_river = test.copy();
                            }
                            temp_alt = altMap_[LOC2MAP(test)].f;
                            type = icon_type(altMap_[LOC2MAP(test)].type);
                            if (type == SEA || type == RIVER) // just head towards it!
                            {
                                temp_alt -= CITYBASEEFF;
                                hlake = true;
                            }
                            if ((type != EDGE) && (temp_alt < max_alt))
                            {
                                max_alt = temp_alt;
                                cur_river = test;
                            }
                        }

                        // When water is adjacent, a target that is not sea, such as a river, ends
                        // the walk, as does sea that is part of water of five or more cells.
                        // Smaller pools are crossed, and on the step right after crossing one, any
                        // sea is crossed without the size test.
                        if (hlake)
                        {
                            if (icon_type(altMap_[LOC2MAP(cur_river)].type) != SEA
                                || (!nlake && lake_size(cur_river, 5) > 4))
                            {
                                break;
                            }
                            nlake = true;
                        }
                        else
                        {
                            nlake = false;
                        }
                        // A full turn table or no usable neighbour abandons the river: the current
                        // cell and every recorded cell get back their earlier letters, and rturn
                        // is added back to toLay.
                        if (rturn >= (river_turn.Length - 1) || max_alt > CITYBASEEFF)
                        { // Bad? Loop came up back, undo it
                          // or last loc was in middle of nowhere

                            altMap_[LOC2MAP(loc)].type = loc_t;
                            toLay = toLay + rturn;
                            while (rturn-- > 0)
                            {
                                CLoc rloc = river_turn[rturn];
                                altMap_[LOC2MAP(rloc)].type = river_terrain[rturn];
                            }
                            break;
                        }
                        else
                        {
                            // Each step's cell and its earlier letter are saved so the river can
                            // be undone.
                            river_turn[rturn] = loc;
                            river_terrain[rturn++] = loc_t;
                        }
                        loc = cur_river;

                    } // end of subloop
                    break;
                }
            } // end of main loop 
        }


        /// <summary>
        /// Same windowed flood as the Altitude overload, taking a CLoc; lay_rivers uses it to size
        /// the sea that a river meets.
        /// </summary>
        private int lake_size(CLoc loc, int nstop)
        {
            int look_max = 0;
            // making sure we are on the right type to test
            if (icon_type(altMap_[LOC2MAP(loc)].type) != SEA && icon_type(altMap_[LOC2MAP(loc)].type) != CITY) return 0;
            int[][] look = new int[MX_LAKE][];
            for (int i = 0; i < MX_LAKE; i++)
            {
                look[i] = new int[MX_LAKE];
                for (int j = 0; j < MX_LAKE; j++) look[i][j] = 0;
            }

            int staticRow = loc.y - LAKE_LOOK - 1;
            int staticCol = loc.x - LAKE_LOOK - 1;

            look[LOOK_SIZE][LOOK_SIZE] = 1;
            int[] look_c = new int[MX_LAKE * MX_LAKE];
            int[] look_r = new int[MX_LAKE * MX_LAKE];
            look_c[0] = LOOK_SIZE;
            look_r[0] = LOOK_SIZE;

            /* loop around looking at all the adjacent models to each model we have. most
                 * time there is just one location
                 *
                 * if there is not enough sea near us, we return that fact.
                 * if we use up all locations in our 'nLook_' then we QUIT and return SUCCESS
                 */
            int look_status = 0;
            int count = 1;
            do
            {
                int curCol = look_c[look_status];
                int curRow = look_r[look_status];

                for (int i = 0; i <= 7; i++)
                {
                    int newCol = curCol + del_c[i];
                    int newRow = curRow + del_r[i];
                    if (newCol >= 0 && newCol <= MX_LAKE && newRow >= 0 && newRow <= MX_LAKE)
                        if (look[newCol][newRow] == 0)
                        { // adj. unchecked
                            look[newCol][newRow] = 1;
                            int realRow = ONMAP_ROW(staticRow + newRow);
                            int realCol = ONMAP_COL(staticCol + newCol);
                            int nt = icon_type(altMap_[CR2MAP(realCol, realRow)].type);
                            if (nt == SEA || nt == CITY)
                            { // its a lake type
                                if (++count >= nstop) return count;
                                look_c[++look_max] = newCol;
                                look_r[look_max] = newRow;
                            }
                        } // checking on grid
                }
                look_status++;
            } while (look_status <= look_max);


            return count;
        }

        /// <summary>
        /// Clamps a row onto the map, 0 to mapa_n_row - 1.
        /// </summary>
        private int ONMAP_ROW(int r)
        {
            return r < 0 ? 0 : r >= mapa_n_row ? mapa_n_row - 1 : r;
        }
        /// <summary>
        /// Wraps on a horizontally wrapping map; otherwise clamps into 0 to mapa_n_col - 1.
        /// </summary>
        private int ONMAP_COL(int c)
        {
            return mapa_hwrap ? (c + mapa_n_col) % mapa_n_col : c < 0 ? 0 : c >= mapa_n_col ? mapa_n_col - 1 : c;
        }

        /// <summary>
        /// Draws 50 * (cells / 70) / 100 resources, 42 on a 100 by 60 map. Each goes on a random
        /// cell off the non-wrapping borders, with value resBase_ plus or minus a draw below
        /// resVar_, 181 to 219 by default. Only positive values are kept, cells may repeat, and
        /// setGameMap writes them out.
        /// </summary>
        private void doResources()
        {
            if (allowResources_)
            {
                if (distributor_ != null) distributor_.addMessage("Resources....");
                int numResources = 50 * ((mapUtil_.width_ * mapUtil_.height_) / 70) / CITYBASEEFF;
                for (int r = 0; r < numResources; r++)
                {
                    int x;
                    if (mapUtil_.hwrap_) x = random_.nextInt(mapUtil_.width_);
                    else x = random_.nextInt(mapUtil_.width_ - 2) + 1;
                    int y;
                    if (mapUtil_.vwrap_) y = random_.nextInt(mapUtil_.height_);
                    else y = random_.nextInt(mapUtil_.height_ - 2) + 1;
                    TempLocValueStruct loc = new TempLocValueStruct(new CLoc(x, y));
                    loc.value_ = resBase_ + (random_.nextInt(2) == 0 ? 1 : -1) * random_.nextInt(resVar_);
                    if (loc.value_ > 0) resources_.Add(loc);
                }
            }
        }
        /// <summary>
        /// Filled by doResources and read by setGameMap.
        /// </summary>
        private readonly List<TempLocValueStruct> resources_ = new List<TempLocValueStruct>();

        /// <summary>
        /// Working grid, row-major, with one Altitude per cell holding its altitude f, its letter
        /// type and its region fields cont and contProc; every stage reads and rewrites it.
        /// </summary>
        protected Altitude[] altMap_ = null;

        /// <summary>
        /// Local wrap flags; prepare sets both false.
        /// </summary>
        private bool mapa_hwrap = false;
        private bool mapa_vwrap = false;
		/// <summary>
		/// Column and row counts copied from mapUtil_ in prepare.
		/// </summary>
		private int mapa_n_col=0;
        private int mapa_n_row=0;
        /// <summary>
        /// Land and sea regions built by get_map_stat; an Altitude's cont value indexes conts.
        /// </summary>
        private readonly List<ASeaCont> conts=new List<ASeaCont>();
        private readonly List<ASeaCont> seas=new List<ASeaCont>();

        /// <summary>
        /// Offset tables: entries 0 to 7 are the eight neighbours going clockwise from (0, -1),
        /// with the even entries orthogonal; entry 8 is the cell itself; entries 9 to 24 are the
        /// ring two cells out.
        /// </summary>
        private static readonly int[] del_c = { 0, 1, 1, 1, 0, -1, -1, -1, 0, 0, 1, 2, 2, 2, 2, 2, 1, 0, -1, -2, -2, -2, -2, -2, -1 };
        private static readonly int[] del_r = { -1, -1, 0, 1, 1, 1, 0, -1, 0, -2, -2, -2, -1, 0, 1, 2, 2, 2, 2, 2, 1, 0, -1, -2, -2 };
  
	    /**
        * default | null constructor
        */
	    public TheMapMaker()
	    {
	    }
	}
}
