/*
 * Marker attribute carrying no data, allowed only on properties and fields.
 */
using System;

using Calrevel.Runtime.Serialization;

namespace Calrevel.IO
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class ICustomSerializerIgnoreAttribute : Attribute
	{
		public ICustomSerializerIgnoreAttribute()
		{
		}
	}
}
