/*
 * Checks each job of the builder through MapMakerSim: the option list and its defaults, and a full
 * build's map, edges, cities and resources. It also checks how options change terrain and city
 * production, how positions get cities, capitals and important cities, and the failure on a tiny
 * map. Every build goes through Game.build, so assertions read what the callback, the poller and
 * the log file delivered.
 */
using System.Linq;
using com.zennedex.empire.common.game.hints;
using com.zennedex.empire.common.game.proc;
using EmpireCommon.com.zennedex.empire.common.game.hints;
using Xunit;

/// <summary>
/// One test for each job in JOBS.md, through MapMakerSim as the game joins it.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Every terrain letter a default build may use; each location's terrain must appear in this
    /// string.
    /// </summary>
    private const string LETTERS = "CLHSAFRWMKVPE";

    [Fact]
    public void optionsGiveInfoAndDefaultsWithCityOptionsInTheirContainer()
    {
        CDLLHints hints = new MapMakerSim().getMapHints();

        Assert.Equal("SIM", hints.info_.id_);
        Assert.Equal("false", hints.getValue("311"));
        Assert.Equal("100", hints.getValue("CBE"));
        Assert.Equal("10", hints.getValue("CSP"));
        // getValue finds CBE and CSP above, yet this requires them to be listed inside the CITY
        // container, in that order.
        CDLLContainerHintInfo city = Assert.IsType<CDLLContainerHintInfo>(hints.hints_.Single(h => h.key_ == "CITY"));
        Assert.Equal(new[] { "CBE", "CSP" }, city.hints_.Select(h => h.key_));
    }

    [Fact]
    public void buildHandsBackAWholeMapWithEdgesCitiesAndResources()
    {
        Game game = Game.build(60, 40, Game.positions(true, 0, 1, 1));

        Assert.Equal(1, game.callbacks_);
        Assert.Equal(60 * 40, game.mapLocs_.Length);
        Assert.All(game.mapLocs_, l => Assert.Contains(l.terrainType_, LETTERS));
        // With no wrap, the whole outer ring of the 60 by 40 map must be "E": rows 0 and 39 and
        // columns 0 and 59.
        for (int x = 0; x < 60; x++) Assert.True(game.at(x, 0) == "E" && game.at(x, 39) == "E");
        for (int y = 0; y < 40; y++) Assert.True(game.at(0, y) == "E" && game.at(59, y) == "E");
        // Together with the next check, the counts being equal means each city sits on its own "C"
        // cell and no "C" cell lacks a city.
        Assert.Equal(game.cities_.Count, game.mapLocs_.Count(l => l.terrainType_ == "C"));
        Assert.All(game.cities_, c => Assert.Equal("C", game.at(c.lx_, c.ly_)));
        Assert.Contains(game.mapLocs_, l => l.resources_ > 0);
        Assert.All(game.mapLocs_.Where(l => l.terrainType_ == "C"), l => Assert.Equal(0u, l.resources_));
        Assert.Empty(game.units_);
        // Completion is judged by the last progress message, not by the callback alone.
        Assert.Equal("Map Build Complete! 100%", game.messages_.Last());
        Assert.Contains("# cities: " + game.cities_.Count, game.log_);
    }

    [Fact]
    public void classicTerrainLeavesOutTheNewLetters()
    {
        Game game = Game.build(60, 40, Game.positions(true, 0, 1, 1), "311=true");

        Assert.All(game.mapLocs_, l => Assert.Contains(l.terrainType_, "SLFRMVCE"));
    }

    [Fact]
    public void cityProductionFollowsTheCityOptions()
    {
        Game game = Game.build(60, 40, Game.positions(true, 0, 1, 1), "CBE=40", "CSP=0");

        Assert.All(game.cities_, c => Assert.Equal("CNUT", c.spec_));
        // With CBE=40, unowned cities (owner -1) must fall within 11 to 69 while owned cities stay
        // at 100, and with CSP=0 every city gets CNUT.
        Assert.All(game.cities_.Where(c => c.owner_ == -1), c => Assert.InRange(c.prod_eff_, 11, 69));
        Assert.All(game.cities_.Where(c => c.owner_ != -1), c => Assert.Equal(100, c.prod_eff_));
    }

    [Fact]
    public void eachPositionGetsItsStartingCitiesACapitalAndTheImportantOnes()
    {
        Game game = Game.build(80, 50, Game.positions(true, 4, 1, 3, 2));

        // Positions 0, 1 and 2 asked for 1, 3 and 2 cities, so each must own exactly that many,
        // with one capital apiece and four important cities overall.
        Assert.Equal(new[] { 1, 3, 2 }, new[] { 0, 1, 2 }.Select(o => game.owned(o).Count));
        Assert.All(new[] { 0, 1, 2 }, o => Assert.Single(game.owned(o), c => c.is_capital_));
        Assert.Equal(3, game.cities_.Count(c => c.is_capital_));
        Assert.Equal(4, game.cities_.Count(c => c.is_important_));
    }

    [Fact]
    public void aMapTooSmallToBuildFailsWithoutTheCallback()
    {
        // A 5 by 5 map must fail: the last two messages report it, the callback never runs and the
        // log records an exception.
        Game game = Game.build(5, 5, Game.positions(true, 0, 1, 1));

        Assert.Equal(new[] { "Internal Error in Map Gen", "MAP_FAIL" }, game.messages_.TakeLast(2));
        Assert.Equal(0, game.callbacks_);
        Assert.Contains("Exception", game.log_);
    }
}
