/*
 * Reflection record that pairs a MemberInfo with its Type and a flag marking whether the member is
 * a field.
 */
using System;
using System.Reflection;

namespace LitJson
{
	internal struct PropertyMetadata {
		public MemberInfo Info;
		public bool       IsField;
		public Type       Type;
	}
}
