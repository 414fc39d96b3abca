/*
 * Drives MapMakerSim the way a game does and keeps what comes back, so the tests can check it.
 * build sets each option on the hints and passes one new Game as both the poller and the callback.
 * It builds into a temporary directory, then reads map.log and deletes the directory. Afterwards
 * at and owned read the captured map and cities. positions turns a capital flag, an important
 * count and per-position starting-city counts into map parameters.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.zennedex.common.thread;
using com.zennedex.empire.common.game.hints;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.proc;
using com.zennedex.empire.worldbuild.common.classic;
using com.zennedex.empire.worldbuild.common.proc;

/// <summary>
/// Does the game's part for the tests: sets options, builds a map through MapMakerSim and
/// records what the poller, the callback and the log get.
/// </summary>
internal class Game : StringPollerI, MapCallbackI
{
    public readonly List<string> messages_ = new List<string>();
    public CMapLocation[] mapLocs_;
    public List<TempUnitStruct> cities_, units_;
    /// <summary>
    /// Counts calls to gotMapAndCities; a build that fails leaves it at 0 and leaves mapLocs_,
    /// cities_ and units_ null.
    /// </summary>
    public int callbacks_;
    public string log_;
    public int width_, height_;

    /// <summary>
    /// There is one position for each startingCities entry, so positions(true, 4, 1, 3, 2) gives
    /// three positions with 1, 3 and 2 cities, and any important count above zero also sets
    /// needImportant_.
    /// </summary>
    public static CGameMapParameters positions(bool capitals, int important, params int[] startingCities)
    {
        return new CGameMapParameters
        {
            numPositions_ = startingCities.Length, numStartingCities_ = startingCities,
            needCapitals_ = capitals, needImportant_ = important > 0, numImportant_ = important,
        };
    }

    public static Game build(int width, int height, CGameMapParameters mparams, params string[] options)
    {
        return build(width, false, height, false, mparams, options);
    }

    public static Game build(int width, bool hwrap, int height, bool vwrap, CGameMapParameters mparams,
        params string[] options)
    {
        CWorldBuilderFactory factory = new MapMakerSim();
        CDLLHints hints = factory.getMapHints();
        foreach (string o in options)
        {
            // Splits at every '=', so only the first two parts are used and an option without '='
            // throws on kv[1].
            string[] kv = o.Split('=');
            hints.setValue(kv[0], kv[1]);
        }
        Game game = new Game { width_ = width, height_ = height };
        // Each build gets its own directory, so separate builds never share a map.log; the log is
        // read before the directory is removed.
        string dir = Directory.CreateTempSubdirectory().FullName;
        CMapMaker maker = factory.getMapMaker();
        maker.prepare(width, hwrap, height, vwrap, hints, mparams, new CUnitTable(), game, game, dir, "map.log", 0);
        maker.build();
        game.log_ = File.ReadAllText(Path.Combine(dir, "map.log"));
        Directory.Delete(dir, true);
        return game;
    }

    public string at(int x, int y)
    {
        // Row-major lookup: (x, y) is index y * width_ + x, e.g. (3, 2) on width 60 is 123; this
        // needs a callback to have set mapLocs_.
        return mapLocs_[y * width_ + x].terrainType_;
    }

    public List<TempUnitStruct> owned(int owner)
    {
        return cities_.Where(c => c.owner_ == owner).ToList();
    }

    public void addMessage(string message)
    {
        messages_.Add(message);
    }

    public void gotMapAndCities(CMapLocation[] mapLocs, List<TempUnitStruct> cities, List<TempUnitStruct> units,
        StringPollerI distributor)
    {
        callbacks_++;
        // Keeps the passed arrays and lists by reference; if the callback came twice, the last
        // call would win.
        mapLocs_ = mapLocs; cities_ = cities; units_ = units;
    }
}
