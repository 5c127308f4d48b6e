// Stand-in for NAnt.Core.Attributes (the NAnt build tool is served by no registry): the markers
// by which the host finds a task and sets its attributes and nested elements.
using System;

namespace NAnt.Core.Attributes
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ElementNameAttribute : Attribute
	{
		public ElementNameAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class TaskNameAttribute : ElementNameAttribute
	{
		public TaskNameAttribute(string name) : base(name)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class TaskAttributeAttribute : Attribute
	{
		public TaskAttributeAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
		public bool Required { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class BuildElementAttribute : Attribute
	{
		public BuildElementAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
		public bool Required { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class BuildElementCollectionAttribute : BuildElementAttribute
	{
		public BuildElementCollectionAttribute(string collectionName, string childElementName) : base(collectionName)
		{
			ChildElementName = childElementName;
		}

		public string ChildElementName { get; private set; }
	}

	/// <summary>
	/// This stub only records AllowEmpty and checks nothing; NAnt's StringValidatorAttribute is a
	/// validator that rejects an empty value when AllowEmpty is false.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class StringValidatorAttribute : Attribute
	{
		public bool AllowEmpty { get; set; }
	}
}
