using DevExpress.Data.Filtering;
using DevExpress.Xpf.Editors.Filtering;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// An alarm definition's FilterQuery is the expression the server runs over the event
    /// (System.Linq.Dynamic.Core), its fields read as EventData["Name"]: e.g.
    /// (EventData["Door"] == "Front" &amp;&amp; EventData["Count"] &gt; 2). These turn it into the
    /// filter editor's criteria and back.
    /// </summary>
    public static class FilterQueryExtensions
    {
        static readonly string[] Symbols = { "==", "!=", ">", "<", "<=", ">=" };

        public static string ToFilterQuery(this CriteriaOperator criteria, IEnumerable<FilterColumn> filterColumns)
        {
            switch (criteria)
            {
                case GroupOperator group:
                    var operands = group.Operands.Where(x => x != null).Select(x => x.ToFilterQuery(filterColumns)).ToArray();
                    return operands.Length == 1 ? operands[0] : "(" + string.Join(group.OperatorType == GroupOperatorType.And ? " && " : " || ", operands) + ")";
                case BinaryOperator binary when binary.LeftOperand is OperandProperty property:
                    var value = (binary.RightOperand as OperandValue)?.Value;
                    // A string column's value is written quoted, so "12" stays text.
                    var isText = value is string || filterColumns?.FirstOrDefault(x => x.FieldName == property.PropertyName)?.ColumnType == typeof(string);
                    var text = value == null ? "null" : value is bool flag ? (flag ? "true" : "false") :
                        isText ? "\"" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"" :
                        Convert.ToString(value, CultureInfo.InvariantCulture);
                    return $"EventData[\"{property.PropertyName}\"] {Symbols[(int)binary.OperatorType]} {text}";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Null when the text is not of the form ToFilterQuery writes.
        /// </summary>
        public static CriteriaOperator ToFilterCriteria(this string filterQuery)
        {
            if (string.IsNullOrWhiteSpace(filterQuery)) return null;
            var tokens = Regex.Matches(filterQuery, @"\s*(EventData\[""(?<field>[^""]*)""\]|""(?<text>(\\.|[^""\\])*)""|(?<op>&&|\|\||==|!=|<=|>=|<|>|\(|\))|(?<word>[^\s()&|=!<>""]+))")
                .Cast<Match>().ToList();
            if (tokens.Sum(x => x.Length) != filterQuery.TrimEnd().Length) return null;
            var position = 0;
            try
            {
                var criteria = ParseGroup(tokens, ref position);
                return position == tokens.Count ? criteria : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        static CriteriaOperator ParseGroup(List<Match> tokens, ref int position)
        {
            var operands = new List<CriteriaOperator> { ParseOperand(tokens, ref position) };
            string joiner = null;
            while (position < tokens.Count && (Op(tokens[position]) == "&&" || Op(tokens[position]) == "||"))
            {
                // One group holds one kind of joiner; a mix needs brackets.
                if (joiner != null && joiner != Op(tokens[position])) throw new FormatException();
                joiner = Op(tokens[position++]);
                operands.Add(ParseOperand(tokens, ref position));
            }
            return operands.Count == 1 ? operands[0] : new GroupOperator(joiner == "||" ? GroupOperatorType.Or : GroupOperatorType.And, operands.ToArray());
        }

        static CriteriaOperator ParseOperand(List<Match> tokens, ref int position)
        {
            if (position >= tokens.Count) throw new FormatException();
            if (Op(tokens[position]) == "(")
            {
                position++;
                var group = ParseGroup(tokens, ref position);
                if (position >= tokens.Count || Op(tokens[position++]) != ")") throw new FormatException();
                return group;
            }
            if (position + 3 > tokens.Count) throw new FormatException();
            var field = tokens[position].Groups["field"];
            var symbol = Array.IndexOf(Symbols, Op(tokens[position + 1]));
            var value = tokens[position + 2];
            if (!field.Success || symbol < 0) throw new FormatException();
            position += 3;
            return new BinaryOperator(field.Value, Value(value), (BinaryOperatorType)symbol);
        }

        static string Op(Match token) => token.Groups["op"].Success ? token.Groups["op"].Value : null;

        static object Value(Match token)
        {
            if (token.Groups["text"].Success) return Regex.Unescape(token.Groups["text"].Value);
            var word = token.Groups["word"];
            if (!word.Success) throw new FormatException();
            if (word.Value == "null") return null;
            if (word.Value == "true" || word.Value == "false") return word.Value == "true";
            if (long.TryParse(word.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number)) return number >= int.MinValue && number <= int.MaxValue ? (object)(int)number : number;
            throw new FormatException();
        }
    }
}
