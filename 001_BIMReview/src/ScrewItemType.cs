namespace BIMReview
{
    /// <summary>
    /// Kind of an item of the screw catalogue (screwdb.db).
    /// </summary>
    internal enum ScrewItemType
    {
        Unknown,
        BoltXOX,
        BoltCup,
        BoltCSK,
        Stud,
        Nut,
        Washer
    }
}
