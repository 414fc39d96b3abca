/*
 * Pins the rules the jobs rest on: clamping of out-of-range city options, edges only on sides that
 * do not wrap, extra starting cities being those nearest the capital, and no capitals or owners
 * when none are asked for.
 */
using System;
using System.Linq;
using com.zennedex.empire.common.game.proc;
using Xunit;

/// <summary>
/// The rules and error paths that the jobs rest on.
/// </summary>
public class RuleTests
{
    [Fact]
    public void outOfRangeCityOptionsAreClamped()
    {
        // Both values are outside their range. Unowned cities must end with efficiency 1 and none
        // may get CNUT, while every owned city still does.
        Game game = Game.build(60, 40, Game.positions(true, 0, 1, 1), "CBE=0", "CSP=150");

        TempUnitStruct[] others = game.cities_.Where(c => c.owner_ == -1).ToArray();
        Assert.All(others, c => Assert.Equal(1, c.prod_eff_));
        Assert.All(others, c => Assert.NotEqual("CNUT", c.spec_));
        Assert.All(game.cities_.Where(c => c.owner_ != -1), c => Assert.Equal("CNUT", c.spec_));
    }

    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    [InlineData(true, true)]
    public void edgesLieOnlyOnTheSidesThatDoNotWrap(bool hwrap, bool vwrap)
    {
        Game game = Game.build(60, hwrap, 40, vwrap, Game.positions(true, 0, 1, 1));

        Assert.Equal(1, game.callbacks_);
        // Corners are skipped (rows 1 to 38, columns 1 to 58) because a corner lies on both a
        // wrapping and a non-wrapping side.
        for (int y = 1; y < 39; y++)
        {
            Assert.Equal(!hwrap, game.at(0, y) == "E");
            Assert.Equal(!hwrap, game.at(59, y) == "E");
        }
        for (int x = 1; x < 59; x++)
        {
            Assert.Equal(!vwrap, game.at(x, 0) == "E");
            Assert.Equal(!vwrap, game.at(x, 39) == "E");
        }
    }

    [Fact]
    public void extraStartingCitiesAreTheOnesNearestTheCapital()
    {
        Game game = Game.build(60, 40, Game.positions(true, 0, 3));

        TempUnitStruct capital = game.owned(0).Single(c => c.is_capital_);
        // Chebyshev distance, the larger of the two offsets, e.g. offsets 3 and 5 give 5; wrap is
        // off here, so no wrap-around is considered.
        Func<TempUnitStruct, int> range = c => Math.Max(Math.Abs(c.lx_ - capital.lx_), Math.Abs(c.ly_ - capital.ly_));
        int farthestExtra = game.owned(0).Where(c => !c.is_capital_).Max(range);
        // Ties are allowed: an unowned city may be exactly as far as the farthest extra one, never
        // nearer.
        Assert.All(game.cities_.Where(c => c.owner_ == -1), c => Assert.True(range(c) >= farthestExtra));
    }

    [Fact]
    public void positionsWithoutCapitalsOrWithNoPositionsLeaveNone()
    {
        Game noCapitals = Game.build(60, 40, Game.positions(false, 0, 1, 2));
        // With no starting-city entries, Game.positions gives zero positions.
        Game noPositions = Game.build(60, 40, Game.positions(true, 0));

        // 1 + 2 starting cities give 3 owned cities, none of them a capital.
        Assert.Equal(3, noCapitals.cities_.Count(c => c.owner_ != -1));
        Assert.DoesNotContain(noCapitals.cities_, c => c.is_capital_);
        Assert.All(noPositions.cities_, c => Assert.Equal(-1, c.owner_));
    }
}
