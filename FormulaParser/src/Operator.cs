using System;

namespace FormulaParser
{
    /// <summary>
    /// One binary operator found in an expression, with its operand text and its position among the
    /// expression's operators.
    /// </summary>
    internal class Operator
    {

        char opType;
        /// <summary>
        /// Higher weight runs first after the sort in Expression.Parse; operators of one level
        /// keep their order, so they run left to right.
        /// </summary>
        public int Weight { get; private set; }
        /// <summary>
        /// Index whre operator is in the expression
        /// </summary>
        public int Index { get; private set; }
        public string LeftTerm { get; set; }
        public string RightTerm { get; set; }
        public bool LeftNegative { get; set; }
        public bool RightNegative { get; set; }
        /// <summary>
        /// Creates an instance of the Operator class.
        /// </summary>
        /// <param name="opType">Character of the operator.</param>
        /// <param name="opIndex">Index of the operator in the expression.</param>
        public Operator(char opType, int opIndex)
        {
            OpType= opType;
            Index = opIndex;
            LeftNegative = false;
            RightNegative = false;
        }

        /// <summary>
        /// Setting OpType also sets Weight; ',' and '.' leave Weight at its default of zero.
        /// </summary>
        public char OpType
        {
            get
            {
                return opType;
            }
            set
            {
                opType = value;
                switch (opType)
                {
                    case '-':
                    case '+':
                        Weight = 2;
                        break;
                    case '*':
                    case '/':
                        Weight = 4;
                        break;
                    case '^':
                        Weight = 5;
                        break;
                    case '~':
                        Weight = 6;
                        break;
                    case ',':
                    case '.':
                        break;
                }

            }
        }
    }
}
