/*
 * Checks two things. SkillFactorInterpreter.Eval works out a formula string at a level and gives 0
 * when the string can't be parsed. A list of DesignFactorItem picks the entry whose lowerBound is
 * the highest one not above the level, and EvalStr rounds the result to that entry's floatCount
 * decimals for display.
 */
using System.Collections.Generic;
using Xunit;

// The level formulas of the design data and the choice of the formula for a level.
public class SkillFactorTests
{
    [Theory]
    [InlineData("2+0.1*lv", 10, 3)]
    [InlineData("-1", 1, -1)]               // an unlimited UsableCount
    public void Interpreter_evaluates_level_formulas(string expression, int lv, float expected)
    {
        // "2+0.1*lv" at lv 10 gives 2 + 1 = 3; the comparison runs to 4 decimal places because the
        // result is a float.
        Assert.Equal(expected, SkillFactorInterpreter.Eval(expression, lv), 4);
    }

    [Fact]
    public void Unreadable_formula_gives_zero()
    {
        Assert.Equal(0f, SkillFactorInterpreter.Eval("1 +", 7));
    }

    static List<DesignFactorItem> Factors()
    {
        return new List<DesignFactorItem>
        {
            new DesignFactorItem { lowerBound = 20, expression = "1000" },
            new DesignFactorItem { lowerBound = 5, expression = "lv" },
            new DesignFactorItem { lowerBound = 10, expression = "100 + lv" },
            new DesignFactorItem { lowerBound = 10, expression = "200 + lv" },   // same bound: the later one wins
        };
    }

    [Theory]
    [InlineData(0, 0)]      // level 0 is always 0
    [InlineData(3, 0)]      // under every bound
    [InlineData(15, 215)]
    [InlineData(20, 1000)]
    public void Highest_bound_not_above_the_level_is_used(int lv, float expected)
    {
        // At level 15, bounds 5 and 10 both qualify; 10 is the higher, and of its two entries the
        // later "200 + lv" gives 215.
        Assert.Equal(expected, Factors().Eval(lv));
    }

    [Theory]
    [InlineData(0, "2.7", "2")]
    [InlineData(1, "0.25", ".3")]
    public void Display_value_keeps_floatCount_decimals(int floatCount, string expression, string expected)
    {
        var factors = new List<DesignFactorItem> { new DesignFactorItem { lowerBound = 1, expression = expression, floatCount = floatCount } };
        // Level 4 is above the only bound, 1; 0.25 at one decimal is expected as ".3", with no
        // leading zero.
        Assert.Equal(expected, factors.EvalStr(4));
    }
}
