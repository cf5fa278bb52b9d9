namespace DralaRia.Progression.Home
{
    /// <summary>Outcome of a purchase attempt.</summary>
    public enum PurchaseResult
    {
        /// <summary>
        /// Values are told apart by name; nothing shown assigns them numbers.
        /// </summary>
        Bought,
        AlreadyOwned,
        NotEnoughCoins
    }
}
