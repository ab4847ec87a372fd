namespace zenteVia
{
    /// <summary>
    /// Wraps the service map under its same-named top-level JSON key.
    /// </summary>
    public class R1132100006091_Root
    {
        public R1132100006091 R1132100006091 { get; set; }
    }
}
