using System.Collections.Generic;
using Xunit;

// The level formulas of the design data and the choice of the formula for a level.
public class SkillFactorTests
{
    [Theory]
    [InlineData("120 + 15 * lv", 3, 165)]
    [InlineData("floor(lv / 10) * 0.5", 25, 1)]
    [InlineData("2 ^ 3 ^ 2", 1, 512)]        // power is right associative
    [InlineData("-lv ^ 2", 3, -9)]           // unary minus binds looser than power
    [InlineData("(1 + 2) * lv % 4", 3, 1)]
    [InlineData("max(lv, 5) + min(lv, 5)", 3, 8)]
    [InlineData("round(2.5) + ceil(0.1) + abs(-1) + sqrt(9) + pow(2, 3)", 1, 16)]
    [InlineData("1e-3 * 1000 + Level", 4, 5)]
    public void Interpreter_evaluates_level_formulas(string expression, int lv, float expected)
    {
        Assert.Equal(expected, SkillFactorInterpreter.Eval(expression, lv), 4);
    }

    [Theory]
    [InlineData("")]
    [InlineData("1 +")]
    [InlineData("(1 + 2")]
    [InlineData("2 3")]
    [InlineData("log(2)")]
    [InlineData("2 # 3")]
    public void Unreadable_formula_gives_zero(string expression)
    {
        Assert.Equal(0f, SkillFactorInterpreter.Eval(expression, 7));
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
    [InlineData(5, 5)]
    [InlineData(15, 215)]
    [InlineData(20, 1000)]
    public void Highest_bound_not_above_the_level_is_used(int lv, float expected)
    {
        Assert.Equal(expected, Factors().Eval(lv));
    }

    [Theory]
    [InlineData(0, "2.7", "2")]
    [InlineData(2, "1.5", "1.50")]
    [InlineData(1, "0.25", ".3")]
    public void Display_value_keeps_floatCount_decimals(int floatCount, string expression, string expected)
    {
        var factors = new List<DesignFactorItem> { new DesignFactorItem { lowerBound = 1, expression = expression, floatCount = floatCount } };
        Assert.Equal(expected, factors.EvalStr(4));
    }
}
