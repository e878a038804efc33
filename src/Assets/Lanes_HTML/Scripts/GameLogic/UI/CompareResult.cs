namespace Common
{
    // The values of IComparable.CompareTo.
    public enum CompareResult
    {
        Smaller = -1,
        Equals = 0,
        Greater = 1
    }
}
