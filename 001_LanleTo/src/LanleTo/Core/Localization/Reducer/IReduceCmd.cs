namespace LanleTo.Core.Localization.Reducer
{
    /// <summary>
    /// Livelli di riduzione supportati.
    /// </summary>
    public enum ReduceLevel { L1 = 1, L2 = 2, L3 = 3, L4 = 4 };

    /// <summary>
    /// Interfaccia astratta verso un'implementazione del riduttore.
    /// </summary>
    public interface IRedCmd
    {
        /// <summary>
        /// Returns text shortened according to the requested level.
        /// </summary>
        string Reduce(ReduceLevel level, string text);
    }
}
