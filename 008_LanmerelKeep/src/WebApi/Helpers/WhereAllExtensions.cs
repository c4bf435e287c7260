using System;
using System.Linq.Expressions;

namespace Lanmerel.Keep.WebApi
{
    /// <summary>
    /// The starting point of a filter that conditions are chained onto.
    /// </summary>
    public static class WhereAllExtensions<T>
    {
        public static Expression<Func<T, bool>> True() => x => true;
    }

    public static class WhereAllExtensions
    {
        /// <summary>
        /// Both conditions, as one expression over one parameter (so the MongoDB driver can
        /// translate it).
        /// </summary>
        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            var parameter = left.Parameters[0];
            var body = new ReplaceParameter(right.Parameters[0], parameter).Visit(right.Body);
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(left.Body, body), parameter);
        }

        private class ReplaceParameter : ExpressionVisitor
        {
            private readonly ParameterExpression from;
            private readonly ParameterExpression to;

            public ReplaceParameter(ParameterExpression from, ParameterExpression to)
            {
                this.from = from;
                this.to = to;
            }

            protected override Expression VisitParameter(ParameterExpression node) => node == from ? to : node;
        }
    }
}
