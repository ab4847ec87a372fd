namespace zenteVia
{
    /// <summary>
    /// Holds one url string, which stays null unless a value is set.
    /// </summary>
    public class _3DVisuContentOptim
    {
        public string url { get; set; }
    }
}
