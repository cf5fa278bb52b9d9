namespace DralaRia.Content
{
    public enum TimeEra
    {
        /// <summary>
        /// The era says how a year number is read.
        /// </summary>
        AfterChrist,   // CE / AD  (calendar year)
        BeforeChrist,  // BCE / BC (calendar year)
        MillionsAgo    // paleo / geologic, "millions of years ago"
    }
}
