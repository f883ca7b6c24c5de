/*
 * Holds one compiled binary step: its operator, which array and index each operand is read from,
 * and whether that operand is negated.
 */
namespace FormulaParser
{
    internal class Command
    {
        public string Description;
        public char OpType;
        public ArrayType LeftArrayType;
        public ArrayType RightArrayType;
        public int LeftIndex;
        public int RightIndex;
        public bool LeftNegative;
        public bool RightNegative;
        /// <summary>
        /// Set after parsing to the array that LeftArrayType names, and read at LeftIndex.
        /// </summary>
        public double[] LeftArray;
        public double[] RightArray;

        public enum ArrayType
        {
            values,
            constants,
            results
        };
    }
}
