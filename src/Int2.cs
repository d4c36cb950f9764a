/// <summary>
/// Mutable pair of ints. Each get of asArray builds a new two-element array. The setter reads
/// elements 0 and 1, so it throws on a null array or one with fewer than two elements.
/// </summary>
public struct Int2
{
    public int x;

    public int y;

    public Int2(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public int[] asArray
    {
        get
        {
            return new int[]
            {
                this.x,
                this.y
            };
        }
        set
        {
            this.x = value[0];
            this.y = value[1];
        }
    }

    public override string ToString()
    {
        return string.Format("x: {0} y: {1}", this.x, this.y);
    }
}
