/*! \brief Hash object for use with the GetHashCode() function.
 * 
 *
 * How to Implement:
 *<pre>
 *  public HashTest(A a, B b, C c) {
 *      _a = a;
 *      _b = b;
 *      _c = c;
 *  }
 *
 *  public override int GetHashCode() {
 *      return Hash.Base
 *          .HashObject(_a)
 *          .HashObject(_b)
 *          .HashObject(_c.foo);
 *  }
 *
 *  public override bool Equals(object rhs) {
 *      if (ReferenceEquals(rhs, null)) return false;
 *      if (ReferenceEquals(this, rhs)) return true;
 *      if (GetType() != rhs.GetType()) return false;
 *      var other = (HashTest)rhs;
 *      return _a == other._a && _b == other._b && _c == other._c;
 *  }
 *</pre>
 * 
 */

public static class Hash
{
	/// <summary>
	/// Seed for chained hashing; e.g. Base.HashObject(a) gives 17 * 23 + a.GetHashCode().
	/// </summary>
	public const int Base = 17;
	public static int HashObject(this int hash, object obj) {
		// Null contributes 0, so null and an object whose hash is 0 collide. Integer overflow
		// wraps in unchecked code.
		return hash * 23 + (obj == null ? 0 : obj.GetHashCode());
	}
	/// <summary>
	/// Struct-only overload; the value is boxed only if GetHashCode is not overridden.
	/// </summary>
	public static int HashValue<T>(this int hash, T value) where T:struct {
		return hash * 23 + value.GetHashCode();
	}
}
