/*
 * Evaluates a string expression in one pass by recursive descent. Each parse method handles one
 * precedence level and calls the next tighter one: || is loosest, then &&, then comparisons, then
 * + and -, then * / %, and tightest are unary signs, brackets and numbers. All levels share the
 * string and a position passed by ref, which Accept moves only on a match. Operators on one level
 * group left to right.
 */
using System;
using System.Globalization;

namespace InGame.Utils
{
    // Evaluates arithmetic, comparison and logic expressions over numbers ("12.5<20&&1", "10*3").
    // Comparisons and logic give 1 or 0.
    public static class MathEvaluator
    {
        public static double Evaluate(string expression)
        {
            int pos = 0;
            // Spaces are stripped first so tokens can be matched side by side, e.g. "1 + 2"
            // becomes "1+2"; other whitespace such as tabs stays and fails as an unexpected
            // character.
            string s = expression.Replace(" ", string.Empty);
            double result = ParseOr(s, ref pos);
            // Parsing stops at the first character no level accepts, so anything left over is bad
            // input. For example "2)" parses 2 and throws on ")", and "1e3" parses 1 and throws on
            // "e3".
            if (pos != s.Length)
                throw new FormatException("Unexpected '" + s.Substring(pos) + "' in expression '" + expression + "'");
            return result;
        }

        static bool Accept(string s, ref int pos, string token)
        {
            // This matches only when the whole token sits at pos. On a miss pos is untouched, so
            // the caller can try its next alternative.
            if (string.CompareOrdinal(s, pos, token, 0, token.Length) != 0)
                return false;
            pos += token.Length;
            return true;
        }

        static double ParseOr(string s, ref int pos)
        {
            double left = ParseAnd(s, ref pos);
            while (Accept(s, ref pos, "||"))
            {
                double right = ParseAnd(s, ref pos);
                // The right side is always parsed, because its text must be consumed even when the
                // result is already known. Any nonzero value counts as true, so "0||3" gives 1.
                left = left != 0 || right != 0 ? 1 : 0;
            }
            return left;
        }

        static double ParseAnd(string s, ref int pos)
        {
            double left = ParseComparison(s, ref pos);
            while (Accept(s, ref pos, "&&"))
            {
                double right = ParseComparison(s, ref pos);
                left = left != 0 && right != 0 ? 1 : 0;
            }
            return left;
        }

        static double ParseComparison(string s, ref int pos)
        {
            double left = ParseSum(s, ref pos);
            while (true)
            {
                // Two-character operators are tried before <, > and =, otherwise "<=" would match
                // "<" and then fail with "Number expected" at "=". Chains group left, so "1<2<3"
                // is (1<2)=1, then 1<3, giving 1; a lone "=" means the same as "==".
                if (Accept(s, ref pos, "<=")) left = left <= ParseSum(s, ref pos) ? 1 : 0;
                else if (Accept(s, ref pos, ">=")) left = left >= ParseSum(s, ref pos) ? 1 : 0;
                else if (Accept(s, ref pos, "==")) left = left == ParseSum(s, ref pos) ? 1 : 0;
                else if (Accept(s, ref pos, "!=")) left = left != ParseSum(s, ref pos) ? 1 : 0;
                else if (Accept(s, ref pos, "<")) left = left < ParseSum(s, ref pos) ? 1 : 0;
                else if (Accept(s, ref pos, ">")) left = left > ParseSum(s, ref pos) ? 1 : 0;
                else if (Accept(s, ref pos, "=")) left = left == ParseSum(s, ref pos) ? 1 : 0;
                else return left;
            }
        }

        static double ParseSum(string s, ref int pos)
        {
            double left = ParseProduct(s, ref pos);
            while (true)
            {
                // Operations group left to right, so "10-3-2" is (10-3)-2 = 5.
                if (Accept(s, ref pos, "+")) left += ParseProduct(s, ref pos);
                else if (Accept(s, ref pos, "-")) left -= ParseProduct(s, ref pos);
                else return left;
            }
        }

        static double ParseProduct(string s, ref int pos)
        {
            double left = ParseUnary(s, ref pos);
            while (true)
            {
                // This is double arithmetic, so dividing by zero gives infinity or NaN instead of
                // throwing. % keeps the sign of the left side, so "-7%3" gives -1.
                if (Accept(s, ref pos, "*")) left *= ParseUnary(s, ref pos);
                else if (Accept(s, ref pos, "/")) left /= ParseUnary(s, ref pos);
                else if (Accept(s, ref pos, "%")) left %= ParseUnary(s, ref pos);
                else return left;
            }
        }

        static double ParseUnary(string s, ref int pos)
        {
            // Unary operators recurse, so they stack: "--2" gives 2 and "!!5" gives 1. They bind
            // tighter than *, so "-2*3" is (-2)*3 = -6.
            if (Accept(s, ref pos, "-"))
                return -ParseUnary(s, ref pos);
            if (Accept(s, ref pos, "+"))
                return ParseUnary(s, ref pos);
            if (Accept(s, ref pos, "!"))
                return ParseUnary(s, ref pos) == 0 ? 1 : 0;
            if (Accept(s, ref pos, "("))
            {
                // A bracket restarts at the loosest level, so "(1||0)*4" gives 4.
                double inner = ParseOr(s, ref pos);
                if (!Accept(s, ref pos, ")"))
                    throw new FormatException("Missing ')' in expression '" + s + "'");
                return inner;
            }
            int start = pos;
            // A number is a run of digits and dots with no exponent. "1.2.3" is taken whole and
            // double.Parse throws on it. The invariant culture makes '.' the decimal point on any
            // device locale.
            while (pos < s.Length && (char.IsDigit(s[pos]) || s[pos] == '.'))
                pos++;
            if (start == pos)
                throw new FormatException("Number expected at '" + s.Substring(pos) + "' in expression '" + s + "'");
            return double.Parse(s.Substring(start, pos - start), CultureInfo.InvariantCulture);
        }
    }
}
