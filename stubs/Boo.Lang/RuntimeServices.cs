// Stand-in for Boo.Lang.Runtime.RuntimeServices: the Boo runtime's dynamic operators and unboxing helpers.
using System;
using System.Globalization;
using System.Reflection;

namespace Boo.Lang.Runtime
{
	public static class RuntimeServices
	{
		/// <summary>
		/// Boo's ==: numbers compare by value whatever their types, arrays element by element, and
		/// anything else through a user-defined == (so a destroyed engine object equals null) or Equals.
		/// </summary>
		public static bool EqualityOperator(object lhs, object rhs)
		{
			if (lhs == rhs)
				return true;
			if (lhs == null)
				return EqualsNull(rhs);
			if (rhs == null)
				return EqualsNull(lhs);
			if (IsNumber(lhs) && IsNumber(rhs))
			{
				if (IsFloating(lhs) || IsFloating(rhs))
					return Convert.ToDouble(lhs, CultureInfo.InvariantCulture) == Convert.ToDouble(rhs, CultureInfo.InvariantCulture);
				return Convert.ToDecimal(lhs, CultureInfo.InvariantCulture) == Convert.ToDecimal(rhs, CultureInfo.InvariantCulture);
			}
			if (lhs is Array la && rhs is Array ra)
				return op_Equality(la, ra);
			return lhs.Equals(rhs) || rhs.Equals(lhs);
		}

		public static bool op_Equality(Array lhs, Array rhs)
		{
			if (lhs == rhs)
				return true;
			if (lhs == null || rhs == null || lhs.Length != rhs.Length)
				return false;
			for (int i = 0; i < lhs.Length; i++)
			{
				if (!EqualityOperator(lhs.GetValue(i), rhs.GetValue(i)))
					return false;
			}
			return true;
		}

		public static string op_Addition(string lhs, string rhs)
		{
			return string.Concat(lhs, rhs);
		}

		public static string op_Addition(string lhs, object rhs)
		{
			return string.Concat(lhs, rhs);
		}

		public static int GetArrayLength(Array array)
		{
			return array.Length;
		}

		public static bool ToBool(object value)
		{
			if (value == null)
				return false;
			if (value is bool b)
				return b;
			if (value is string s)
				return s.Length > 0;
			if (IsNumber(value))
				return Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0.0;
			return true;
		}

		public static short UnboxInt16(object value)
		{
			return Convert.ToInt16(value, CultureInfo.InvariantCulture);
		}

		public static int UnboxInt32(object value)
		{
			return Convert.ToInt32(value, CultureInfo.InvariantCulture);
		}

		public static float UnboxSingle(object value)
		{
			return Convert.ToSingle(value, CultureInfo.InvariantCulture);
		}

		public static bool UnboxBoolean(object value)
		{
			return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Converts value to toType where Boo can: numbers to other number types, or through an
		/// implicit conversion operator. Anything else comes back unchanged, as in Boo.
		/// </summary>
		public static object Coerce(object value, Type toType)
		{
			if (value == null || toType.IsInstanceOfType(value))
				return value;
			if (IsNumber(value) && !toType.IsEnum && Type.GetTypeCode(toType) >= TypeCode.SByte && Type.GetTypeCode(toType) <= TypeCode.Decimal)
				return Convert.ChangeType(value, toType, CultureInfo.InvariantCulture);
			Type fromType = value.GetType();
			foreach (Type owner in new[] { fromType, toType })
			{
				foreach (MethodInfo m in owner.GetMethods(BindingFlags.Public | BindingFlags.Static))
				{
					if (m.Name == "op_Implicit" && toType.IsAssignableFrom(m.ReturnType)
						&& m.GetParameters()[0].ParameterType.IsAssignableFrom(fromType))
						return m.Invoke(null, new[] { value });
				}
			}
			return value;
		}

		private static bool EqualsNull(object value)
		{
			// A reference type's own == decides whether it equals null (Unity's destroyed objects do).
			if (!value.GetType().IsValueType)
			{
				for (Type t = value.GetType(); t != null; t = t.BaseType)
				{
					MethodInfo op = t.GetMethod("op_Equality", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly, null, new[] { t, t }, null);
					if (op != null)
						return (bool)op.Invoke(null, new object[] { value, null });
				}
			}
			return value.Equals(null);
		}

		private static bool IsNumber(object value)
		{
			TypeCode code = Type.GetTypeCode(value.GetType());
			return code >= TypeCode.SByte && code <= TypeCode.Decimal;
		}

		private static bool IsFloating(object value)
		{
			return value is float || value is double;
		}
	}
}
