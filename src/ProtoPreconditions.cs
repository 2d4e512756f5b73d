using System;

namespace ProtoCSStruct
{
    public static class ProtoPreconditions
    {
        /// <summary>
        /// Throws an <see cref="ArgumentNullException"/> if the given value is null, otherwise
        /// return the value to the caller.
        /// </summary>
        public static T CheckNotNull<T>(T value, string name) where T : class
        {
            // Uses "is null" so that an overloaded == operator on T cannot change the result.
            if (value is null)
            {
                throw new ArgumentNullException(name);
            }
            return value;
        }

        /// <summary>
        /// Version of <see cref="CheckNotNull{T}(T, string)"/> which works with
        /// type parameters not constrained to be classes. This may be useful in
        /// generated code.
        /// </summary>
        internal static T CheckNotNullUnconstrained<T>(T value, string name)
        {
            // For a non-nullable value type T this check is always false, so the value is returned
            // unchanged.
            if (value is null)
            {
                throw new ArgumentNullException(name);
            }
            return value;
        }
    }
}
