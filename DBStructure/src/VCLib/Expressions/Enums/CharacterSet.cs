namespace VCLib.Expressions.Enums;

/// <summary>
/// Character set of a server or a column; a column without one leaves it null.
/// </summary>
public enum CharacterSet
{
    Default,
    Ansi,
    Unicode,
    Utf8
}
