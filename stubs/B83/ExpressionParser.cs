// Stand-in for B83's ExpressionParser: arithmetic expressions (+ - * / ^, parentheses, unary minus) over numbers and named parameters.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace B83.ExpressionParser
{
    public class Parameter
    {
        public string Name;
        public double Value;
    }

    public class Expression
    {
        public Dictionary<string, Parameter> Parameters = new Dictionary<string, Parameter>();
        internal Func<double> root;

        public double Value { get { return root(); } }
    }

    public class ExpressionParser
    {
        string text;
        int pos;
        Expression expression;

        public Expression EvaluateExpression(string aExpression)
        {
            text = aExpression.Replace(" ", string.Empty);
            pos = 0;
            expression = new Expression();
            expression.root = Sum();
            if (pos < text.Length) throw new FormatException("Unexpected '" + text[pos] + "' in " + aExpression);
            return expression;
        }

        Func<double> Sum()
        {
            Func<double> left = Product();
            while (pos < text.Length && (text[pos] == '+' || text[pos] == '-'))
            {
                char op = text[pos++];
                Func<double> a = left, b = Product();
                left = op == '+' ? (Func<double>)(() => a() + b()) : () => a() - b();
            }
            return left;
        }

        Func<double> Product()
        {
            Func<double> left = Power();
            while (pos < text.Length && (text[pos] == '*' || text[pos] == '/'))
            {
                char op = text[pos++];
                Func<double> a = left, b = Power();
                left = op == '*' ? (Func<double>)(() => a() * b()) : () => a() / b();
            }
            return left;
        }

        Func<double> Power()
        {
            Func<double> a = Unary();
            if (pos < text.Length && text[pos] == '^')
            {
                pos++;
                Func<double> b = Power();
                return () => Math.Pow(a(), b());
            }
            return a;
        }

        Func<double> Unary()
        {
            if (pos < text.Length && text[pos] == '-')
            {
                pos++;
                Func<double> a = Unary();
                return () => -a();
            }
            if (pos < text.Length && text[pos] == '(')
            {
                pos++;
                Func<double> inner = Sum();
                if (pos >= text.Length || text[pos] != ')') throw new FormatException("Missing ')' in " + text);
                pos++;
                return inner;
            }
            int start = pos;
            if (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
            {
                while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.')) pos++;
                double number = double.Parse(text.Substring(start, pos - start), CultureInfo.InvariantCulture);
                return () => number;
            }
            while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_')) pos++;
            if (pos == start) throw new FormatException("Expected a value in " + text);
            string name = text.Substring(start, pos - start);
            Parameter parameter;
            if (!expression.Parameters.TryGetValue(name, out parameter))
            {
                expression.Parameters[name] = parameter = new Parameter { Name = name };
            }
            return () => parameter.Value;
        }
    }
}
