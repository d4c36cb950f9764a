/*
 * Pairs two FloatExpression values as x and y. Truth tests, unboxing, scaling and display are each
 * applied to both parts.
 */
using System;

public readonly struct FloatExpression2
{
    public readonly FloatExpression x;
    public readonly FloatExpression y;

    public FloatExpression2(FloatExpression x, FloatExpression y)
    {
        this.x = x;
        this.y = y;
    }

    public FloatExpression2(float x, float y)
    {
        this.x = new FloatExpression(x);
        this.y = new FloatExpression(y);
    }

    /// <summary>
    /// True when either part is set.
    /// </summary>
    public static implicit operator bool(FloatExpression2 e) => e.x || e.y;

    public (float?, float?) Unbox(LevelBase levelBase) => (x.Unbox(levelBase), y.Unbox(levelBase));

    public Float2 UnboxToFloat2(LevelBase levelBase)
    {
        var val = new Float2();

        var xParsed = x.Unbox(levelBase);
        var yParsed = y.Unbox(levelBase);

        // A part that does not unbox gets its used flag set to false and a value of 0, so a
        // missing value can be told apart from a real 0.
        val.xUsed = xParsed != null;
        val.yUsed = yParsed != null;

        val.x = val.xUsed ? xParsed!.Value : 0;
        val.y = val.yUsed ? yParsed!.Value : 0;

        return val;
    }

    public override string ToString()
    {
        // Parts that test false are left out. With only y set to 5 the result is "Y: 5", and with
        // neither set it is an empty string.
        if (this.x && this.y)
            return $"X: {x}, Y: {y}";

        if (this.x)
            return $"X: {x}";

        if (this.y)
            return $"Y: {y}";

        return String.Empty;
    }

    public string ToStringDebug() => "x: " + this.x.ToStringDebug() + ", y: " + this.y.ToStringDebug();

    public static FloatExpression2 operator *(FloatExpression2 self, float that)
    {
        return new FloatExpression2(self.x * that, self.y * that);
    }

    public static FloatExpression2 operator /(FloatExpression2 self, float that)
    {
        return new FloatExpression2(self.x / that, self.y / that);
    }
}
