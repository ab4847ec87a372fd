namespace zenteVia
{
    /// <summary>
    /// Two values sent together; serialized as {"First": ..., "Second": ...}.
    /// </summary>
    public class Pair<TFirst, TSecond>
    {
        public Pair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }

        public TFirst First { get; set; }
        public TSecond Second { get; set; }
    }
}
