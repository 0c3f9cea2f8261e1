using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RS3
{
    /// <summary>
    /// The details of the user-defined data types that the whole process shares
    /// (<see cref="Results.userDataInfo"/>).
    /// </summary>
    public class UserDataDetails
    {
    }

    /// <summary>
    /// A user-defined result data type: a formula over the variables of the user-data catalogue
    /// (<see cref="Results.USER_DATA_VAR_LABELS"/>), such as "sxx - ppt".
    /// </summary>
    public class UserDataEntry
    {
        /// <summary>
        /// Makes the entry; its formula is parsed at once.
        /// </summary>
        public UserDataEntry(ulong id, string name, string formula)
        {
            ID = id;
            Name = name;
            parser = new UserDataExpressionParser(formula);
        }

        /// <summary>
        /// The data type ID of the entry; user-defined IDs follow the predefined solid types.
        /// </summary>
        public ulong ID { get; private set; }

        /// <summary>
        /// The name the user gave the data type; entries are found by it.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The parsed formula.
        /// </summary>
        public UserDataExpressionParser parser { get; private set; }
    }

    /// <summary>
    /// The user-defined data types, in the order they were added, found by name.
    /// </summary>
    public class UserDataCollection : KeyedCollection<string, UserDataEntry>
    {
        /// <summary>
        /// Entries are keyed by their name.
        /// </summary>
        protected override string GetKeyForItem(UserDataEntry item)
        {
            return item.Name;
        }
    }

    /// <summary>
    /// The parser of a user-data formula: arithmetic on numbers, functions and the variables of the
    /// user-data catalogue.
    /// </summary>
    public class UserDataExpressionParser
    {
        private readonly string _expression;
        private readonly Dictionary<string, double> _values = new Dictionary<string, double>();

        public UserDataExpressionParser(string expression)
        {
            _expression = expression ?? "";
        }

        /// <summary>
        /// Sets the value a variable of the formula takes in <see cref="eval"/>.
        /// </summary>
        public void setVarValue(string name, double value)
        {
            _values[name] = value;
        }

        /// <summary>
        /// The formula's value with the variables' values set so far (NCalc's syntax: + - * / %,
        /// brackets, and functions such as Abs, Sqrt, Pow, Max, Min, Sin, Cos, Log). A variable
        /// without a value, or a formula that does not evaluate to a number, gives MaxValue, the
        /// results' "no value".
        /// </summary>
        public double eval()
        {
            var expression = new NCalc.Expression(_expression, NCalc.ExpressionOptions.IgnoreCaseAtBuiltInFunctions);
            foreach (string name in getVarNames())
            {
                if (!_values.TryGetValue(name, out double value))
                    return double.MaxValue;
                expression.Parameters[name] = value;
            }
            object result = expression.Evaluate();
            return result is System.IConvertible ? System.Convert.ToDouble(result, System.Globalization.CultureInfo.InvariantCulture) : double.MaxValue;
        }

        /// <summary>
        /// The variables the formula uses, each once, in the order they first appear. A name
        /// followed by "(" is a function, not a variable; a letter inside a number ("1e-3") is its
        /// exponent.
        /// </summary>
        public string[] getVarNames()
        {
            var names = new List<string>();
            string s = _expression;
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                {
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.'))
                        i++;
                    if (i < s.Length && (s[i] == 'e' || s[i] == 'E'))
                    {
                        int j = i + 1;
                        if (j < s.Length && (s[j] == '+' || s[j] == '-'))
                            j++;
                        if (j < s.Length && char.IsDigit(s[j]))
                        {
                            i = j;
                            while (i < s.Length && char.IsDigit(s[i]))
                                i++;
                        }
                    }
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_'))
                        i++;
                    string name = s.Substring(start, i - start);
                    int next = i;
                    while (next < s.Length && char.IsWhiteSpace(s[next]))
                        next++;
                    bool isFunction = next < s.Length && s[next] == '(';
                    if (!isFunction && !names.Contains(name))
                        names.Add(name);
                }
                else
                {
                    i++;
                }
            }
            return names.ToArray();
        }
    }
}
