// Stands in for the LINQ provider of the legacy MongoDB C# driver (MongoDB.Driver.Linq.AsQueryable).
// The query runs over the collection's documents as LINQ to objects; as on the server, a null field
// along a path makes the condition false instead of throwing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace MongoDB.Driver.Linq
{
    public static class LinqExtensionMethods
    {
        /// <summary>
        /// Unlike the driver, which translates the expression into a server query and rejects
        /// expressions it cannot translate, this stub runs any expression in memory over every
        /// stored document.
        /// </summary>
        public static IQueryable<T> AsQueryable<T>(this MongoCollection<T> collection) =>
            new MongoQueryable<T>(new MongoQueryProvider(collection.FindAll().AsQueryable()), null);
    }

    internal class MongoQueryable<T> : IOrderedQueryable<T>
    {
        public MongoQueryable(MongoQueryProvider provider, Expression expression)
        {
            Provider = provider;
            Expression = expression ?? Expression.Constant(provider.Source);
        }

        public Type ElementType => typeof(T);
        public Expression Expression { get; }
        public IQueryProvider Provider { get; }
        public IEnumerator<T> GetEnumerator() => Provider.Execute<IEnumerable<T>>(Expression).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal class MongoQueryProvider : IQueryProvider
    {
        private readonly IQueryProvider documents;

        public MongoQueryProvider(IQueryable source)
        {
            Source = source;
            documents = source.Provider;
        }

        public IQueryable Source { get; }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression) => new MongoQueryable<TElement>(this, expression);

        public IQueryable CreateQuery(Expression expression) =>
            (IQueryable)Activator.CreateInstance(typeof(MongoQueryable<>).MakeGenericType(expression.Type.GetGenericArguments()[0]), this, expression);

        public TResult Execute<TResult>(Expression expression) => documents.Execute<TResult>(new NullSafe().Visit(expression));

        public object Execute(Expression expression) => documents.Execute(new NullSafe().Visit(expression));

        /// <summary>Gives a member, method or Enumerable call on a null object the default value of its type.</summary>
        private class NullSafe : ExpressionVisitor
        {
            protected override Expression VisitMember(MemberExpression node)
            {
                var target = Visit(node.Expression);
                return Guard(target, t => node.Update(t));
            }

            protected override Expression VisitMethodCall(MethodCallExpression node)
            {
                var target = Visit(node.Object);
                var arguments = Visit(node.Arguments);
                if (target != null)
                    return Guard(target, t => node.Update(t, arguments));
                if (node.Method.DeclaringType == typeof(Enumerable))
                    return Guard(arguments[0], t => node.Update(null, new[] { t }.Concat(arguments.Skip(1))));
                return node.Update(null, arguments);
            }

            private static Expression Guard(Expression target, Func<Expression, Expression> use)
            {
                if (target == null || target.Type.IsValueType || target is ConstantExpression)
                    return use(target);
                var value = Expression.Variable(target.Type);
                var result = use(value);
                return Expression.Block(result.Type, new[] { value }, Expression.Assign(value, target),
                    Expression.Condition(Expression.Equal(value, Expression.Constant(null, target.Type)), Expression.Default(result.Type), result));
            }
        }
    }
}
