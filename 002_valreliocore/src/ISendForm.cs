namespace valrelio.core
{
    /// <summary>
    /// Define actions performed by SendForm at runtime
    /// </summary>
    public interface ISendForm
    {
        void UpdateStatus(string message);
        void NextProgress();
        /// <summary>
        /// Sets the progress total before NextProgress steps toward it.
        /// </summary>
        void MaxProgress(int max);
    }
}
