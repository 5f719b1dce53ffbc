namespace EniImport
{
    /// <summary>
    /// Both values are set once in the constructor and exposed only through methods, so a pair
    /// never changes.
    /// </summary>
    internal class Pair<TFirst, TSecond>
    {
        private readonly TFirst first;
        private readonly TSecond second;

        public Pair(TFirst first, TSecond second)
        {
            this.first = first;
            this.second = second;
        }

        public TFirst First() { return first; }

        public TSecond Second() { return second; }
    }
}
