// Stand-in for the Pixel Crushers SymbolExtensions: the method named by a call expression, () => Method(args).
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace PixelCrushers
{
    public static class SymbolExtensions
    {
        public static MethodInfo GetMethodInfo(Expression<Action> expression)
        {
            MethodCallExpression call = expression.Body as MethodCallExpression;
            if (call == null)
            {
                throw new ArgumentException("Expression is not a method call", "expression");
            }
            return call.Method;
        }
    }
}
