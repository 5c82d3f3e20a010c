namespace LanleTo.Core
{
    /// <summary>
    /// Callback per una consultazione lanciata tramite un task in thread separato sullo stato.
    /// </summary>
    public interface StatusObserver
    {
        void UpdateStatus(string message);

        void NextProgress();

        /// <summary>
        /// Sets the total step count that later NextProgress calls advance toward.
        /// </summary>
        void MaxProgress(int max);
    }
}
