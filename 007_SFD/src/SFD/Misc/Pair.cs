/*
 * Mutable holder of two values of any two types, changeable after construction.
 */
namespace SFD
{
    public class Pair<TA, TB>
    {
        public Pair(TA itemA, TB itemB)
        {
            this.ItemA = itemA;
            this.ItemB = itemB;
        }

        public TA ItemA { get; set; }
        public TB ItemB { get; set; }
    }
}
