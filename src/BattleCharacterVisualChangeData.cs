/*
 * Holds a character's visual state (tint, an optional repeating color pair with an interval, alpha
 * and scale) and merges other instances into it through Apply, starting from the defaults that
 * Reset sets on construction.
 */
using System.Linq;

public class BattleCharacterVisualChangeData
{
    public BattleCharacterVisualChangeData()
    {
        Reset();
    }

    public UnityEngine.Color Color { get; set; }
    public bool RepeatColor { get; set; }
    public UnityEngine.Color ColorFrom { get; set; }
    public UnityEngine.Color ColorTo { get; set; }
    public float Interval { get; set; }
    public float Alpha { get; set; }
    public float Scale { get; set; }

    /// <summary>
    /// ColorFrom, ColorTo and Interval are left unchanged here.
    /// </summary>
    public void Reset()
    {
        RepeatColor = false;
        Color = UnityEngine.Color.white;
        Alpha = 1f;
        Scale = 1f;
    }

    public void Apply(BattleCharacterVisualChangeData rhs)
    {
        RepeatColor = rhs.RepeatColor;
        if(!RepeatColor)
        {
            // A white rhs color keeps the current tint instead of overwriting it.
            if (rhs.Color != UnityEngine.Color.white)
            {
                Color = rhs.Color;
            }
            ColorFrom = UnityEngine.Color.white;
            ColorTo = UnityEngine.Color.white;
            Interval = 0;
        }
        else 
        {
            Color = UnityEngine.Color.white;
            ColorFrom = rhs.ColorFrom;
            ColorTo = rhs.ColorTo;
            Interval = rhs.Interval;
        }

        // Alpha keeps the lowest value seen, and scale multiplies, e.g. 2 then 0.5 gives 1.
        Alpha = UnityEngine.Mathf.Min(Alpha, rhs.Alpha);

        Scale = Scale * rhs.Scale;
    }
}
