/*
 * Turns a one-parameter boolean lambda into the text of a System.Linq.Dynamic.Core lambda.
 * SerializeAsync writes the parameter name and passes the body to Write, which recurses over the
 * tree. At each node ParameterFinder first checks whether the subtree mentions the lambda
 * parameter; if it does not, the subtree is compiled, run and written as a literal by WriteValue.
 * Any unsupported node or value throws NotSupportedException, which SerializeAsync turns into a
 * null result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace com.galnotia.sw.core.system.linq.expressions.expression
{
    /// <summary>
    /// Writes a predicate as the text of a System.Linq.Dynamic.Core lambda; values that do not depend
    /// on the lambda's parameter are evaluated and written in. Null when the predicate cannot be written.
    /// </summary>
    public static class Converter
    {
        #region Constants

        /// <summary>
        /// Binary nodes that use the parameter with any other operator, such as x.Count + 1, are
        /// rejected.
        /// </summary>
        private static readonly Dictionary<ExpressionType, string> OPERATORS = new Dictionary<ExpressionType, string>
        {
            { ExpressionType.Equal, "==" }, { ExpressionType.NotEqual, "!=" },
            { ExpressionType.LessThan, "<" }, { ExpressionType.LessThanOrEqual, "<=" },
            { ExpressionType.GreaterThan, ">" }, { ExpressionType.GreaterThanOrEqual, ">=" },
            { ExpressionType.AndAlso, "&&" }, { ExpressionType.OrElse, "||" }
        };

        /// <summary>
        /// These are accepted only with a string receiver and exactly one argument.
        /// </summary>
        private static readonly string[] STRING_METHODS = { "Contains", "StartsWith", "EndsWith" };

        #endregion //Constants

        #region Methods

        public static Task<string> SerializeAsync<T>(Expression<Func<T, bool>> Expression)
        {
            // The work is synchronous and the text is wrapped in a completed task. Any exception,
            // including one raised while evaluating a captured value, yields null.
            try
            {
                var Parameter = Expression.Parameters[0];
                return Task.FromResult(String.Format("{0} => {1}", Parameter.Name, Write(Expression.Body, Parameter)));
            }
            catch (Exception)
            {
                return Task.FromResult<string>(null);
            }
        }

        private static string Write(Expression Node, ParameterExpression Parameter)
        {
            // Example: for x => x.Name == FileName, the left side uses x and becomes x.Name, while
            // the right side is evaluated, say to "a.txt". The result is (x.Name == "a.txt").
            if (!ParameterFinder.Uses(Node, Parameter))
                return WriteValue(System.Linq.Expressions.Expression.Lambda(Node).Compile().DynamicInvoke());

            if (Node == Parameter)
                return Parameter.Name;

            // Each binary node is parenthesised, so precedence holds without tracking it.
            if (Node is BinaryExpression Binary && OPERATORS.TryGetValue(Node.NodeType, out string Operator))
                return String.Format("({0} {1} {2})", Write(Binary.Left, Parameter), Operator, Write(Binary.Right, Parameter));

            if (Node.NodeType == ExpressionType.Not)
                return String.Format("!({0})", Write(((UnaryExpression)Node).Operand, Parameter));

            // Casts are dropped, so an enum comparison compiled as Convert(x.Kind) == 1 is written
            // as (x.Kind == 1).
            if (Node.NodeType == ExpressionType.Convert || Node.NodeType == ExpressionType.ConvertChecked)
                return Write(((UnaryExpression)Node).Operand, Parameter);

            if (Node is MemberExpression Member && Member.Expression != null)
                return String.Format("{0}.{1}", Write(Member.Expression, Parameter), Member.Member.Name);

            if (Node is MethodCallExpression Call && Call.Object != null && Call.Object.Type == typeof(string)
                && Call.Arguments.Count == 1 && Array.IndexOf(STRING_METHODS, Call.Method.Name) >= 0)
                return String.Format("{0}.{1}({2})", Write(Call.Object, Parameter), Call.Method.Name, Write(Call.Arguments[0], Parameter));

            throw new NotSupportedException(Node.ToString());
        }

        private static string WriteValue(object Value)
        {
            switch (Value)
            {
                case null:
                    return "null";
                case string Text:
                    // Backslashes are escaped first, so the backslashes added before quotes are
                    // not doubled.
                    return "\"" + Text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
                case bool Flag:
                    return Flag ? "true" : "false";
                case Guid Id:
                    // Guids and dates are written as quoted strings, and dates use the round-trip
                    // "o" format.
                    return "\"" + Id.ToString("D") + "\"";
                case DateTime Date:
                    return "\"" + Date.ToString("o", CultureInfo.InvariantCulture) + "\"";
                case Enum Item:
                    // An enum is written as its underlying integer, not its name.
                    return Convert.ToInt64(Item, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                // A char is excluded and falls to the exception. Numbers use the invariant
                // culture, so 1.5 never becomes "1,5".
                case IConvertible Number when !(Value is char):
                    return Number.ToString(CultureInfo.InvariantCulture);
                default:
                    throw new NotSupportedException(Value.GetType().Name);
            }
        }

        #endregion //Methods

        #region Classes

        private class ParameterFinder : ExpressionVisitor
        {
            private ParameterExpression Parameter;
            private bool Found;

            public static bool Uses(Expression Node, ParameterExpression Parameter)
            {
                var Finder = new ParameterFinder { Parameter = Parameter };
                Finder.Visit(Node);
                return Finder.Found;
            }

            protected override Expression VisitParameter(ParameterExpression Node)
            {
                // The |= keeps Found true after the first match. Parameters of other lambdas do
                // not count.
                this.Found |= Node == this.Parameter;
                return Node;
            }
        }

        #endregion //Classes
    }
}
