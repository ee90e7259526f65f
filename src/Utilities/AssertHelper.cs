using System;
using System.Linq.Expressions;

namespace Intuit.Applications.TourPresenter.Utilities
{
    /// <summary>
    /// Checks the values of properties, naming the property in the exception thrown.
    /// </summary>
    public static class AssertHelper
    {
        /// <summary>
        /// Throws when the property's value is null or empty.
        /// </summary>
        public static void StringNotNullOrEmpty(Expression<Func<string>> property)
        {
            ObjectNotNull(property);
            if (property.Compile()() == string.Empty)
            {
                throw new ArgumentException(GetName(property) + " must not be empty.", GetName(property));
            }
        }

        /// <summary>
        /// Throws when the property's value is null.
        /// </summary>
        public static void ObjectNotNull<T>(Expression<Func<T>> property)
        {
            if (property.Compile()() == null)
            {
                throw new ArgumentNullException(GetName(property));
            }
        }

        private static string GetName(LambdaExpression property)
        {
            return ((MemberExpression)property.Body).Member.Name;
        }
    }
}
