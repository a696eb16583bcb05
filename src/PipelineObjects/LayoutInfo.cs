namespace PipelineObjects
{
    public enum LayoutType
    {
        normal
    }

    /// <summary> A puzzle: start and end boards as hole bit keys, and its best solution as the keys after each jump. </summary>
    public class LayoutInfo
    {
        public readonly long key;
        public readonly long endKey;
        public readonly double difficulty;
        public readonly int minMoves;
        public readonly int maxSweep;
        public readonly LayoutType type;
        public readonly long[] bestSolution;

        public LayoutInfo(long key, long endKey, double difficulty, int minMoves, int maxSweep, LayoutType type, long[] bestSolution)
        {
            this.key = key;
            this.endKey = endKey;
            this.difficulty = difficulty;
            this.minMoves = minMoves;
            this.maxSweep = maxSweep;
            this.type = type;
            this.bestSolution = bestSolution;
        }
    }
}
