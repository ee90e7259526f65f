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
            if (ValueNotNull(property) == string.Empty)
            {
                throw new ArgumentException(GetName(property) + " must not be empty.", GetName(property));
            }
        }

        /// <summary>
        /// Throws when the property's value is null.
        /// </summary>
        public static void ObjectNotNull<T>(Expression<Func<T>> property)
        {
            ValueNotNull(property);
        }

        private static T ValueNotNull<T>(Expression<Func<T>> property)
        {
            T value = property.Compile()();
            if (value == null)
            {
                throw new ArgumentNullException(GetName(property));
            }
            return value;
        }

        private static string GetName(LambdaExpression property)
        {
            return ((MemberExpression)property.Body).Member.Name;
        }
    }
}
