namespace Privevex.Noah.Modules
{
    /// <summary>
    /// The Noah version a module is written for (Module.GetNoahVersion). Versions 3 and 4 are
    /// started through the shared launcher, version 5 as its own executable.
    /// </summary>
    public enum NoahVersionType
    {
        NOAH3 = 3,
        NOAH4 = 4,
        NOAH5 = 5
    }
}
