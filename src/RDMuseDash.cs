/// <summary>
/// An RDEnvironment subclass that adds no members of its own.
/// </summary>
public class RDMuseDash : RDEnvironment
{
}
