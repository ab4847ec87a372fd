namespace zenteVia
{
    /// <summary>
    /// The edition of the host application this library runs in.
    /// </summary>
    class SWProductInfo
    {
        public enum enProductCode
        {
            SW_DESKTOP,
            SW_PLATFORM,
        }

        public SWProductInfo(enProductCode productCode)
        {
            ProductCode = productCode;
        }

        public enProductCode ProductCode { get; private set; }
    }
}
