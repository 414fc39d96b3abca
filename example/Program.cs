// Does the game's part: shows the builder's options, sets those given as KEY=VALUE, fills the
// game parameters from the other arguments, builds a map and prints it.
using System;
using System.Collections.Generic;
using System.Linq;
using com.zennedex.common.thread;
using com.zennedex.empire.common.game.hints;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.proc;
using com.zennedex.empire.worldbuild.common.classic;
using com.zennedex.empire.worldbuild.common.proc;
using EmpireCommon.com.zennedex.empire.common.game.hints;

/// <summary>
/// Acts as both the message poller and the map callback given to prepare, so progress messages and
/// the finished map both come back to this one object.
/// </summary>
public class Program : StringPollerI, MapCallbackI
{
    /// <summary>
    /// Row length of the flat location array; Main sets it from "width" before build, so
    /// gotMapAndCities can cut rows and derive coordinates.
    /// </summary>
    private int width_;

    public static void Main(string[] args)
    {
        // These are game-side settings with defaults: an argument whose key is here replaces its
        // value, and any other key goes to the builder's hints. Values stay strings until parsed
        // below, so a malformed number or boolean throws there.
        Dictionary<string, string> game = new Dictionary<string, string>
        {
            { "width", "100" }, { "height", "60" }, { "hwrap", "false" }, { "vwrap", "false" },
            { "positions", "2" }, { "cities", "1,1" }, { "important", "0" }, { "capitals", "true" },
        };
        CWorldBuilderFactory factory = new MapMakerSim();
        CDLLHints hints = factory.getMapHints();
        foreach (string arg in args)
        {
            // Splits at the first '=' only, so a value may itself contain '='; an argument with no
            // '=' gives one part and kv[1] throws.
            string[] kv = arg.Split('=', 2);
            if (game.ContainsKey(kv[0])) game[kv[0]] = kv[1];
            else hints.setValue(kv[0], kv[1]);
        }
        Console.WriteLine(hints.info_.id_ + ": " + hints.info_.name_ + ", " + hints.info_.version_);
        Console.WriteLine(hints.info_.description_);
        // Printed after the overrides, so the listed values include those set on the command line.
        printHints(hints.hints_, "  ");

        CGameMapParameters mparams = new CGameMapParameters();
        mparams.numPositions_ = int.Parse(game["positions"]);
        // This is a comma list of starting-city counts, e.g. "1,3" gives [1, 3]. "positions" is
        // parsed separately and the two are not checked against each other.
        mparams.numStartingCities_ = game["cities"].Split(',').Select(int.Parse).ToArray();
        mparams.numImportant_ = int.Parse(game["important"]);
        // Derived rather than given: zero important cities means none are requested.
        mparams.needImportant_ = mparams.numImportant_ > 0;
        mparams.needCapitals_ = bool.Parse(game["capitals"]);

        Program program = new Program();
        program.width_ = int.Parse(game["width"]);
        CMapMaker maker = factory.getMapMaker();
        // program is passed twice, as poller and as callback; the log goes to mapmaker.log in the
        // current directory.
        maker.prepare(program.width_, bool.Parse(game["hwrap"]), int.Parse(game["height"]), bool.Parse(game["vwrap"]),
            hints, mparams, new CUnitTable(), program, program, ".", "mapmaker.log", 0);
        maker.build();
    }

    /// <summary>
    /// Walks the hints depth-first, indenting each nested container two more spaces, and leaves out
    /// the value part when it is null.
    /// </summary>
    private static void printHints(List<CDLLHintInfo> list, string indent)
    {
        foreach (CDLLHintInfo h in list)
        {
            Console.WriteLine(indent + h.key_ + " " + h.name_ + (h.value_ == null ? "" : " = " + h.value_));
            if (h is CDLLContainerHintInfo c) printHints(c.hints_, indent + "  ");
        }
    }

    public void addMessage(string message)
    {
        Console.WriteLine(message);
    }

    public void gotMapAndCities(CMapLocation[] mapLocs, List<TempUnitStruct> cities, List<TempUnitStruct> units,
        StringPollerI distributor)
    {
        // Locations are row-major, so each step of width_ starts a new row printed as its terrain
        // letters joined together.
        for (int i = 0; i < mapLocs.Length; i += width_)
        {
            Console.WriteLine(string.Concat(mapLocs.Skip(i).Take(width_).Select(l => l.terrainType_)));
        }
        foreach (TempUnitStruct c in cities)
        {
            Console.WriteLine("city " + c.lx_ + "," + c.ly_ + " owner " + c.owner_ + " capital " + c.is_capital_
                + " important " + c.is_important_ + " efficiency " + c.prod_eff_ + " speciality " + c.spec_);
        }
        for (int i = 0; i < mapLocs.Length; i++)
        {
            if (mapLocs[i].resources_ != 0)
            {
                // Same layout in reverse: index i is at x = i % width_, y = i / width_, e.g. width
                // 100 and index 250 give 50,2.
                Console.WriteLine("resource " + (i % width_) + "," + (i / width_) + " " + mapLocs[i].resources_);
            }
        }
    }
}
