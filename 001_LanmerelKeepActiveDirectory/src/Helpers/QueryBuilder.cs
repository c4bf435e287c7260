/*
 * Builds LDAP filter strings with extension methods that join clauses under & or |, wrapping any
 * clause that lacks its outer parentheses. ParseParmater makes a single escaped comparison clause,
 * and And drops the empty string it returns for missing input.
 */
using System;
using System.Linq;
using System.Text;

namespace Lanmerel.Keep.ActiveDirectory.Helpers
{
    public static class QueryBuilder
    {
        /// <summary>
        /// Only the counts are compared, so ")(" passes as balanced.
        /// </summary>
        private static bool CheckForBalancedParentheses(string query)
        {
            int leftParenthesisCount = query.Count(x => x == '(');
            int rightParenthesisCount = query.Count(x => x == ')');

            return leftParenthesisCount == rightParenthesisCount;
        }

        public static string And(this string left, params string[] right)
        {
            if (string.IsNullOrEmpty(left)) throw new ArgumentNullException("left");
            // An empty array throws, but an array holding only empty strings still yields
            // "(&(left))".
            if (!right.Any()) throw new ArgumentNullException("right");
            // An unbalanced left is returned unchanged and right is discarded. For example,
            // "objectClass=user".And("(sn=A)", "") gives "(&(objectClass=user)(sn=A))", with the
            // empty element skipped.
            if (CheckForBalancedParentheses(left))
            {
                var builder = new StringBuilder("(&");

                if (!left.StartsWith("(")) builder.Append("(");
                builder.Append(left);
                if (!left.EndsWith(")")) builder.Append(")");

                foreach (var element in right.Where(x => !string.IsNullOrEmpty(x)))
                {
                    if (!element.StartsWith("(")) builder.Append("(");
                    builder.Append(element);
                    if (!element.EndsWith(")")) builder.Append(')');
                }
                builder.Append(')');

                return builder.ToString();
            }

            return left;
        }

        public static string Or(this string left, string right)
        {
            if (string.IsNullOrEmpty(left)) throw new ArgumentNullException("left");
            if (string.IsNullOrEmpty(right)) throw new ArgumentNullException("right");

            // As in And, an unbalanced left comes back unchanged. "a=1".Or("b=2") gives
            // "(|(a=1)(b=2))".
            if (CheckForBalancedParentheses(left))
            {
                var builder = new StringBuilder("(|");

                if (!left.StartsWith("(")) builder.Append("(");
                builder.Append(left);
                if (!left.EndsWith(")")) builder.Append(")");

                // As in And, right is wrapped in parentheses only where missing.
                if (!right.StartsWith("(")) builder.Append('(');
                builder.Append(right);
                if (!right.EndsWith(")")) builder.Append(')');
                builder.Append(')');

                return builder.ToString();
            }

            return left;
        }

        public static string ParseParmater(string name, string value, string operation)
        {
            // Any empty argument yields an empty string, which And skips. Below, backslashes are
            // escaped first so the backslashes added by the later replacements are not escaped
            // again.
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(value) || string.IsNullOrEmpty(operation))
                return string.Empty;

            // For example ("sn", "Lee", "=") gives "(sn=Lee)"; the value is escaped as RFC 4515 asks.
            return "(" + name + operation + value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00") + ")";
        }

    }
}
