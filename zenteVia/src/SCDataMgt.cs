namespace zenteVia
{
    /// <summary>
    /// Holds one url string, which stays null unless a value is set.
    /// </summary>
    public class SCDataMgt
    {
        public string url { get; set; }
    }
}
