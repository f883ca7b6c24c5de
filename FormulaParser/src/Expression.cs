using System;
using System.Collections.Generic;
using System.Text;

namespace FormulaParser
{
    /// <summary>
    /// One parenthesis level of the formula; nested levels appear in RawString as "#n" references
    /// to an earlier result.
    /// </summary>
    internal class Expression
    {
        public string RawString { get; set; }

        public Expression()
        {
            RawString = string.Empty;
        }

        public List<Operator> operators = new List<Operator>();
        public List<Expression> subExpressions = new List<Expression>();

        /// <summary>
        /// foreach operator in string
        /// -- using its weight, determine if it should be executed before or after prevous operator
        /// -- determine left and right terms from the RawString
        /// -- Add operation registration in the projper order at the end of commandList
        /// </summary>
        public void Parse(List<Command> commands, List<double> constants, List<string> variables)
        {
            // Parentheses are not separators here because parse has already replaced each
            // bracketed group with a "#n" token.
            char[] separators = new char[] { '-', '+', '*', '/', '^' };

            // The return value of this call is discarded; the next line repeats the search.
            int index = RawString.IndexOfAny(separators);
            int i = 0;
            bool neg = false;
            while (index > -1)
            {
                // The counter i numbers operators in textual order, which is what Index holds and
                // what the chaining below compares.
                Operator op = new Operator(RawString[index], i++);

                op.LeftTerm = findTerm(index, -1);
                op.RightTerm = findTerm(index, +1);

                //is a negative number
                if (op.LeftTerm.Length == 0 && op.OpType == '-')
                {
                    neg = true;
                }
                else
                {
                    // Carry the sign from a preceding unary minus onto this operator's left
                    // operand.
                    if (neg)
                        op.LeftNegative = true;

                    neg = false;
                    // An empty right term means another operator follows at once, as in "a*-b";
                    // the next '-' is taken as the sign of the right operand.
                    if (op.RightTerm.Length == 0)
                    {
                        index = RawString.IndexOfAny(separators, index + 1);
                        op.RightTerm = findTerm(index, +1);
                        op.RightNegative = true;

                        // The skipped '-' would be seen again later, so neg is set to keep it from
                        // becoming an operator too.
                        neg = true;
                    }
                    operators.Add(op);

                }
                index = RawString.IndexOfAny(separators, index + 1);
            }

            //hiarachical sort bubble sort
            bool hasChanges = true;
            while (hasChanges)
            {
                hasChanges = false;
                for (int n = 0; n < operators.Count - 1; n++)
                {
                    if (operators[n].Weight < operators[n + 1].Weight)
                    {
                        Operator tmp = operators[n];
                        operators[n] = operators[n + 1];
                        operators[n + 1] = tmp;
                        hasChanges = true;
                    }
                }
            }

            //create comands ...
            // Expressions with no operator, such as "(a)", add no command at all.
            // An operator next to registered ones takes the result that their run has come to in
            // place of the shared term: "a*b+c*d" gives R0 = a*b, R1 = c*d and R2 = R0 + R1.
            int[] runResult = new int[i + 1];
            for (int n = 0; n < runResult.Length; n++) runResult[n] = -1;
            foreach (Operator op in operators)
            {
                if (op.Index > 0 && runResult[op.Index - 1] > -1) op.LeftTerm = "#" + runResult[op.Index - 1].ToString();
                if (runResult[op.Index + 1] > -1) op.RightTerm = "#" + runResult[op.Index + 1].ToString();

                registerOperation(op, commands, constants, variables);
                int result = commands.Count - 1;
                runResult[op.Index] = result;
                for (int k = op.Index - 1; k >= 0 && runResult[k] > -1; k--) runResult[k] = result;
                for (int k = op.Index + 1; runResult[k] > -1; k++) runResult[k] = result;
            }
        }

        /// <summary>
        /// register in list of commands the given operation
        ///  - Determines if left/right term is a sunexpresision or a variable or a constant
        ///  - create command entry and add to commands list
        /// </summary>        
        private void registerOperation(Operator op, List<Command> commands, List<double> constants, List<string> variables)
        {

            Command command = new Command();
            command.OpType = op.OpType;
            string left = string.Empty;



            // An operand beginning with '#' is an index into the results array, written by parse
            // or by the chaining above.
            if (op.LeftTerm[0] == '#') // result
            {
                command.LeftArrayType = Command.ArrayType.results;
                command.LeftIndex = int.Parse(op.LeftTerm.Substring(1));
                left = "R" + command.LeftIndex.ToString();
            }
            else // constant or variable
            {
                // A numeric term is tried as a constant first; any other term becomes a variable.
                int index = RegisterConstant(constants, op.LeftTerm);
                if (index > -1)
                {
                    left = constants[index].ToString();
                    command.LeftArrayType = Command.ArrayType.constants;

                }
                else
                {
                    index = RegisterVariable(variables, op.LeftTerm);
                    left = variables[index];
                    command.LeftArrayType = Command.ArrayType.values;

                }
                command.LeftIndex = index;
                command.LeftNegative = op.LeftNegative;
            }

            string right = string.Empty;

            if (op.RightTerm[0] == '#') // result
            {
                command.RightArrayType = Command.ArrayType.results;
                command.RightIndex = int.Parse(op.RightTerm.Substring(1));
                right = "R" + command.RightIndex.ToString();
            }
            else // constant or variable
            {
                int index = RegisterConstant(constants, op.RightTerm);
                if (index > -1)
                {
                    right = constants[index].ToString();
                    command.RightArrayType = Command.ArrayType.constants;

                }
                else
                {
                    index = RegisterVariable(variables, op.RightTerm);
                    right = variables[index];
                    command.RightArrayType = Command.ArrayType.values;

                }
                command.RightIndex = index;
                command.RightNegative = op.RightNegative;

            }


            // Description is only text for ExecutionPlan, for example "-2 * R0".
            StringBuilder builder = new StringBuilder();
            if (command.LeftNegative)
                builder.Append("-");
            builder.Append(left);
            builder.Append(" ");
            builder.Append(op.OpType);
            builder.Append(" ");
            if (command.RightNegative)
                builder.Append("-");
            builder.Append(right);

            command.Description = builder.ToString();


            commands.Add(command);
        }

        /// <summary>
        /// Register in list of constants a constant
        /// returns: index of term in list, -1 if the term is not a number
        /// </summary>        
        private int RegisterConstant(List<double> constants, string term)
        {
            // Each call appends a new entry even for a repeated number, so constants are not
            // shared.
            try
            {
                double d = Convert.ToDouble(term);
                constants.Add(d);
                return constants.Count - 1;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Register in list of variables a variable
        /// returns: index of term in list
        /// </summary>        
        private int RegisterVariable(List<string> variables, string term)
        {
            // Linear search so that a repeated name reuses its index in the values array.
            for (int i = 0; i < variables.Count; i++)
            {
                if (term == variables[i])
                {
                    return i;
                }
            }

            variables.Add(term);
            return variables.Count - 1;
        }

        /// <summary>
        /// Starting at the operator position, finds its left or right term.
        /// </summary>
        /// <param name="pos">Index of operator</param>
        /// <param name="step">-1/1 to look for left/right term</param>
        /// <returns></returns>
        private string findTerm(int pos, int step)
        {
            int listPos = pos + step;
            bool isTerm = false;
            // Scans outward until an operator or parenthesis or the string edge; digits, letters,
            // ',' and '.' all belong to the term.
            while (listPos > -1 && listPos < RawString.Length)
            {
                switch (RawString[listPos])
                {
                    case '-':
                        isTerm = true;
                        break;
                    case '+':
                        isTerm = true;
                        break;
                    case '*':
                        isTerm = true;
                        break;
                    case '/':
                        isTerm = true;
                        break;
                    case '^':
                        isTerm = true;
                        break;
                    case '(':
                        isTerm = true;
                        break;
                    case ')':
                        isTerm = true;
                        break;
                    case ',':
                        break;
                    case '.':
                        break;
                }
                if (isTerm)
                {
                    break;
                }
                listPos += step;

            }

            // Substring runs from the operator up to the stop position, excluding both ends; an
            // empty result means two operators are adjacent.
            if (pos < listPos)
            {
                pos++;
                return RawString.Substring(pos, listPos - pos);
            }
            else
            {
                listPos++;
                return RawString.Substring(listPos, pos - listPos);
            }
        }
    }

}
