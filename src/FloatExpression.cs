/*
 * Holds a float that is either a literal number or expression text that is evaluated later against
 * a level. Parsing text or JSON gives a literal when the input converts to a float and keeps the
 * text otherwise. Null or empty input gives the empty expression, which is the only value that
 * counts as false. Unbox turns a value into a float or null, and ToJsonValue writes back a number,
 * a quoted escaped string, or null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using RDLevelEditor;
using UnityEngine;

public readonly struct FloatExpression
{
    readonly string exp;
    readonly float num;
    public readonly bool isExpression;

    public bool isLiteral => !this.isExpression;

    public FloatExpression(float num)
    {
        this.num = num;
        this.exp = "";
        this.isExpression = false;
    }

    FloatExpression(string exp, float num, bool isExpression)
    {
        this.exp = exp;
        this.num = num;
        this.isExpression = isExpression;
    }

    FloatExpression(string exp)
    {
        this.exp = exp;
        this.num = 0;
        this.isExpression = true;
    }

    /// <summary>
    /// Every literal is true, 0 included. Only an expression with empty text is false.
    /// </summary>
    public static implicit operator bool(FloatExpression e) => e.isLiteral || !RDUtils.IsNullOrEmpty(e.exp);

    public static FloatExpression FromString(string input)
    {
        if (RDUtils.IsNullOrEmpty(input))
            return EmptyInput();

        if (!float.TryParse(input, out float num)) {
            return new FloatExpression(input);
        }

        return new FloatExpression(num);
    }
    
    // Reads value from json object.
    public static FloatExpression FromJsonObject([AllowNull] object input)
    {
        if (input == null)
            return EmptyInput();

        try
        {
            // Numbers and numeric strings convert here. A non-numeric string throws
            // FormatException and is kept as expression text.
            return new FloatExpression(Convert.ToSingle(input));
        }
        catch (FormatException)
        {
            return new FloatExpression(input.ToString());
        }
    }

    public static FloatExpression EmptyInput() => new FloatExpression("");

    public override string ToString() => this.isLiteral ? num.ToString() : exp;
    
    public string ToJsonValue()
    {
        if (isLiteral) {
            return num.ToString(CultureInfo.InvariantCulture);
        }
        
        if (RDUtils.IsNullOrEmpty(exp)) {
            // The empty expression is written as JSON null, and FromJsonObject reads null back as
            // the empty expression.
            return "null";
        } else {
            string escapedExp = RDEditorUtils.EscapeTextForJSON(exp);
            return ('"' + escapedExp + '"');
        }
    }

    public string ToStringDebug() => $"exp={exp}, num={num}, isString={isExpression}";

    /// <summary>
    /// An expression passes through unchanged because its value is not known until Unbox.
    /// </summary>
    public FloatExpression Clamp(float min, float max) =>
        this.isLiteral ? new FloatExpression(Mathf.Clamp(num, min, max)) : this;

    public float? Unbox(LevelBase levelBase)
    {
        if (this.isLiteral)
            return num;

        if (exp == string.Empty)
            return null;

        string stringValue;
        // Any exception during evaluation becomes null, and so does a result that does not parse
        // as a float.
        try
        {
            stringValue = levelBase.EvaluateCurlyBracketsInString(exp);
        }
        catch
        {
            return null;
        }

        if (!float.TryParse(stringValue, out float parsedValue))
            return null;

        return parsedValue;
    }

    public static FloatExpression operator *(FloatExpression self, float that)
    {
        // Only num is scaled. An expression keeps its text, so unboxing the product gives the same
        // result as unboxing the original.
        return new FloatExpression(self.exp, self.num * that, self.isExpression);
    }

    public static FloatExpression operator /(FloatExpression self, float that)
    {
        return new FloatExpression(self.exp, self.num / that, self.isExpression);
    }
}
