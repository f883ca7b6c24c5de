using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FormulaParser
{
    public class Formula
    {

        /// <summary>
        /// Array of Valuable value to inject in equation before ececution
        /// </summary>
        double[] values;

        /// <summary>
        /// Array of constant values
        /// </summary>
        double[] constants;

        /// <summary>
        /// Array of result values
        /// </summary>
        double[] results;

        /// <summary>
        /// Array of symbols used in formula (The names of the variables as they appear in formula definition)
        /// </summary>        
        string[] symbols;
        /// <summary>
        /// Array of variable values to inject in equation before execution, in the order of Symbols
        /// </summary>        
        public double[] Values { get { return values; } }
        /// <summary>
        /// Array of symbols used in formula (The names of the variables as they appear in formula definition)
        /// </summary>        
        public string[] Symbols { get { return symbols; } }
        
        /// <summary>
        /// String representation of the formula definition. refer to the constructor for definition in BNF n
        /// </summary>
        public string Definition { get; private set; }
        
        /// <summary>
        /// Hierachical root of the formula. Expressions are separated by parenthesis
        /// 
        /// </summary>
        Expression expression = new Expression();
        
        /// <summary>
        /// The commands that need to be executed to evaluate the formula
        /// </summary>
        List<Command> commandList = new List<Command>();
        
        /// <summary>
        /// list of constants in the formula
        /// </summary>
        List<double> constantList = new List<double>();
        
        /// <summary>
        /// List of variables involved in the formula. The order in which the variables are defined in the list
        /// does not matter. The order of variable definition in the formula constructor does matter. See the constructor.
        /// </summary>
        List<string> variableList = new List<string>();
        
        /// <summary>
        /// Creates an instance of the Formula class by parsing a string pecifying the formula.
        /// </summary>
        /// <param name="formula">String containing the formula to parse.</param>
        /// <remarks>
        /// The formula syntax is described in BNF n
        /// Substrings can be enclosed by parentheses to create hierarchies. Typical hierarchy rules are implemented
        /// * / are executed before + -
        /// ^ is executed before all except parenthesis
        /// unitary - is executed before all except parenthesis
        /// 
        /// Once the formula is parsed, calling Execute() will evaluate the expression and return a double value that represnt the
        /// outcome of the formula and its parameters.
        /// 
        /// Variables are evaluated in the order in wich they appear in the source. The values to be evulauated by the formula
        /// can be assigned to the Values double[] array that can be retrieved using Values property. The elelemts in the
        /// Value[] array must be inserted in the same order that the variables appear in the formula.
        /// </remarks>
        public Formula(string formula)
        {
            // Definition keeps the text exactly as given, while parsing uses the copy with all
            // spaces removed.
            Definition = formula;
            formula = formula.Replace(" ", "");

            // Fills variableList in the order the names appear in the text, before parse adds
            // them, so Values follows that order.
            parseVariables(formula); //PREPARSE THE STRING TO extracts variables in the same order that the parser will handle them later on
            int index = 0;
            // The commands of every nested level are added to the same commandList, innermost
            // groups first.
            expression = parse(formula, ref index, commandList, constantList, variableList);
            // A formula of one term, such as "a" or "2.5", has no operator; it runs as that term
            // plus zero.
            if (commandList.Count == 0)
            {
                index = 0;
                expression = parse(formula + "+0", ref index, commandList, constantList, variableList);
            }

            // Symbols and Values share index order: values[k] is read wherever symbols[k] appears.
            symbols = variableList.ToArray();
            //Array size
            values = new double[variableList.Count];
            constants = constantList.ToArray();
            // results has one slot per command; command i writes results[i].
            results = new double[commandList.Count];

            //Pointers
            for (int i = 0; i < commandList.Count; i++)
            {
                switch (commandList[i].LeftArrayType)
                {
                    case Command.ArrayType.values:
                        commandList[i].LeftArray = values;
                        break;
                    case Command.ArrayType.constants:
                        commandList[i].LeftArray = constants;
                        break;
                    case Command.ArrayType.results:
                        commandList[i].LeftArray = results;
                        break;
                }

                switch (commandList[i].RightArrayType)
                {
                    case Command.ArrayType.values:
                        commandList[i].RightArray = values;
                        break;
                    case Command.ArrayType.constants:
                        commandList[i].RightArray = constants;
                        break;
                    case Command.ArrayType.results:

                        commandList[i].RightArray = results;
                        break;
                }
            }
        }

        /// <summary>
        /// parses the sting formula to extract the variables form it.
        /// this is necesary because the later parser evaluate variables in the order in wich the variables
        /// appear in the formula definition, and wwe needd to store tha variables list before hand
        /// </summary>        
        private void parseVariables(string formula)
        {
            // Unlike Expression.Parse, this split also includes parentheses because it scans the
            // raw text.
            char[] separators = new char[] { '-', '+', '*', '/', '^', '(', ')' };
            int pos = 0;
            int index = formula.IndexOfAny(separators);
            do
            {
                if (index == -1)
                    index = formula.Length;

                // A term runs from pos up to the next separator; when none is left, up to the end
                // of the string.
                string term = formula.Substring(pos, index - pos);
                if (term.Length > 0)
                {
                    pos += term.Length;

                    // is not a constant
                    try
                    {
                        // Terms that parse as numbers are constants; any other term is registered
                        // as a variable.
                        Convert.ToDouble(term);
                    }
                    catch
                    {
                        RegisterVariable(term);
                    }
                }
                else
                {
                    // An empty term means pos is on a separator, so it moves one character
                    // forward.
                    pos++;
                }
                index = formula.IndexOfAny(separators, pos);



            } while (index > -1);
        }

        /// <summary>
        /// Register in list of variables a variable if not already present
        /// </summary>        
        private void RegisterVariable(string term)
        {
            for (int i = 0; i < variableList.Count; i++)
            {
                if (term == variableList[i])
                {
                    return;
                }
            }

            variableList.Add(term);
        }

        /// <summary>
        /// Parses a string to generate commands to evaluate them and store the partial results
        /// </summary>
        /// <param name="formula">String witht the expression to evaluate</param>
        /// <param name="variables">List of Formula variables</param>
        /// <returns>The expression parsed up to the closing parenthesis or the end of the string</returns>
        private Expression parse(string formula, ref int startPos, List<Command> commands, List<double> constants, List<string> variables)
        {
            Expression expression = new Expression();

            bool end = false;
            while (startPos < formula.Length)
            {
                char current = formula[startPos++];

                switch (current)
                {
                    case '(':
                        int index = commands.Count;
                        Expression subExp = parse(formula, ref startPos, commands, constants, variables);

                        // When a group added no commands, such as "(a)", its text is inlined in
                        // place of a "#n" reference.
                        if (index == commands.Count)
                        {
                            expression.RawString += subExp.RawString;
                        }
                        else
                        {
                            // "#n" points at the last command of the group, which holds that
                            // group's value.
                            expression.RawString += "#" + (commands.Count - 1);
                            expression.subExpressions.Add(subExp);
                        }
                        break;
                    case ')':
                        end = true;
                        break;
                    default:
                        expression.RawString += current;
                        break;
                }
                if (end)
                    break;
            }

            expression.Parse(commands, constants, variables);
            return expression;
        }

        /// <summary>
        /// Executes the commands that comprise the formula or sub expression
        /// </summary>
        /// <returns>result of foeemula execution</returns>
        public double Execute()
        {
            // Commands run in list order; every "#n" operand refers to an earlier index, so it is
            // already filled.
            for (int i = 0; i < commandList.Count; i++)
            {
                double left = commandList[i].LeftArray[commandList[i].LeftIndex];
                if (commandList[i].LeftNegative)
                    left *= -1;
                double right = commandList[i].RightArray[commandList[i].RightIndex];
                if (commandList[i].RightNegative)
                    right *= -1;

                switch (commandList[i].OpType)
                {
                    case '+':
                        results[i] = left + right;
                        break;
                    case '-':
                    // '~' is handled as subtraction here even though the parser never produces it.
                    case '~':
                        results[i] = left - right;
                        break;
                    case '*':
                        results[i] = left * right;
                        break;
                    case '/':
                        results[i] = left / right;
                        break;
                    case '^':
                        results[i] = Math.Pow(left, right);
                        break;
                    case ',':
                        break;
                    case '.':
                        break;
                }
            }

            // The last command belongs to the outermost expression, so it holds the final value.
            return results[results.Length - 1];
        }

        /// <summary>
        /// One line per command, for example "R1 = R0 + c", in execution order.
        /// </summary>
        public string ExecutionPlan
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < commandList.Count; i++)
                {
                    sb.Append('R');
                    sb.Append(i);
                    sb.Append(" = ");
                    sb.Append(commandList[i].Description);
                    sb.Append("\r\n");
                }
                return sb.ToString();
            }
        }
    }
}
