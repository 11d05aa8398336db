 /*
  * Declares an abstract identity contract in which subclasses supply equality, hashing, a string
  * value and translation to another identity type, and the operators compare through Equals.
  */
 namespace RenlaLio.Layouts.RenlaLio
{
    using System;
    using System.Runtime.InteropServices;

[ComVisible(false)]
public abstract class IdentityReference
    {
        /// <summary>
        /// The internal constructor limits subclasses to this assembly.
        /// </summary>
        internal IdentityReference() { }

        public abstract override bool Equals(object o);
        public abstract override int GetHashCode();
        public abstract bool IsValidTargetType(Type targetType);
        public abstract string     Value { get; }

        public abstract override string ToString();
        public abstract IdentityReference Translate(Type targetType);

        public static bool operator == (IdentityReference left, IdentityReference right)
        {
            // Casting to object makes the null checks compare references instead of recursing into
            // this operator; two nulls are equal, and one null never equals a non-null.
            object leftObj = left, rightObj = right;
            if (leftObj == null && rightObj == null)
                return true; // both null.
            else if (leftObj != null && rightObj != null)
                return left.Equals(right);

            // one is null and the other one is not
            return false;
        }

        public static bool operator != (IdentityReference left, IdentityReference right)
        {
            return !(left == right);
        }
    }
}
