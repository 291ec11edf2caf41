// Stand-in for Boo.Lang.DuckTypedAttribute: marks a member whose result Boo treats as duck-typed.
using System;

namespace Boo.Lang
{
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
	public class DuckTypedAttribute : Attribute
	{
	}
}
