/*
 * NAnt task that rewrites assembly attributes in AssemblyInfo source files from name/value pairs
 * given as nested attribute elements. ExecuteTask gets the files from getFiles and reads each in
 * the configured encoding. It applies every AttributeElement in collection order through
 * updateAttribute and writes the text back in the same encoding. AttributeElementCollection is the
 * typed list holding those elements, and AttributeElement holds one pair. Only attributes named in
 * the list are touched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NAnt.Core;
using NAnt.Core.Attributes;
using NAnt.Core.Types;

namespace ProjectsInfo
{
	[TaskName("update-assembly-info")]
	public class UpdateAssemblyInfoTask : Task
	{
		[TaskAttribute("file", Required = false)]
		[StringValidator(AllowEmpty = false)]
		public string Filename { get; set; }

		[TaskAttribute("file-encoding", Required = false)]
		[StringValidator(AllowEmpty = false)]
		public string FileEncoding { get; set; }

		[BuildElement("fileset")]
		public FileSet Filenames { get; set;}

		[BuildElementCollection("attributes", "attribute", Required = true)]
		public AttributeElementCollection Attributes { get; set;}

		public UpdateAssemblyInfoTask()
		{
			FileEncoding = Encoding.UTF8.WebName;
			Attributes = new AttributeElementCollection();
		}

		protected override void ExecuteTask()
		{
			try
			{
				var files = getFiles();

				var encoding = Encoding.GetEncoding(FileEncoding);

				foreach (var file in files)
				{
					var text = File.ReadAllText(file, encoding);

					// Later elements see the edits of earlier ones, so when two elements share a
					// name the last value is the one left in the file.
					foreach (AttributeElement element in Attributes)
						updateAttribute(ref text, element.AttributeName, element.AttributeValue);

					File.WriteAllText(file, text, encoding);

					Log(Level.Info, "AssemblyInfo file '{0}' updated.", file);
				}
			}
			catch (IOException exception)
			{
				throw new BuildException("IO Error.", exception);
			}
			catch (ArgumentException exception)
			{
				throw new BuildException("Invalid file encoding provided?", exception);
			}
		}

		private List<string> getFiles()
		{
			// Exactly one of file or fileset is accepted, and a relative file path is resolved
			// against the project's base directory.
			if (Filename == null && Filenames == null)
				throw new BuildException("'file' attribute or nested 'fileset' element must be specified.");
			if (Filename != null && Filenames != null)
				throw new BuildException("You must specify 'file' attribute OR 'fileset' nested element, not both.");

			var result = new List<string>();

			if (Filenames != null)
				result.AddRange(Filenames.FileNames.OfType<string>());
			else
			{
				var filename = Path.IsPathRooted(Filename) ? Filename : Path.Combine(Project.BaseDirectory, Filename);
				result.Add(filename);
			}

			return result;
		}

		private static void updateAttribute(ref string text, string attributeName, string attributeValue)
		{
			if (attributeName.Contains("Version"))
			{
				var versionMatch = System.Text.RegularExpressions.Regex.Match(attributeValue, @"\d+\.\d+\.\d+\.\d+");
				if (!versionMatch.Success)
					throw new BuildException(string.Format("Invalid value format for version attribute. Provided value: '{0}'.", attributeValue));
				attributeValue = versionMatch.Groups[0].Value;
			}

			// Replaces Name("...") or NameAttribute("..."), keeping the suffix through the attr
			// group; a name that matches nothing leaves the text unchanged.
			text = System.Text.RegularExpressions.Regex.Replace(text, attributeName + @"(?<attr>Attribute)?\("".*""\)",
				attributeName + @"${attr}(""" + (attributeValue ?? "") + @""")");
		}
	}

	[Serializable]
	public class AttributeElementCollection : System.Collections.CollectionBase
	{
		public AttributeElementCollection() : base()
		{
		}

		/// <summary>
		/// Copies the source collection element by element, in order.
		/// </summary>
		public AttributeElementCollection(AttributeElementCollection value)
			: base()
		{
			foreach (AttributeElement item in value)
				Add(item);
		}

		public AttributeElementCollection(AttributeElement[] value)
			: base()
		{
			foreach (AttributeElement item in value)
				Add(item);
		}


		public AttributeElement this[int index]
		{
			get
			{
				return (AttributeElement)List[index];
			}
			set
			{
				List[index] = value;
			}
		}

		public int Add(AttributeElement value)
		{
			return (List.Add(value));
		}

		public int IndexOf(AttributeElement value)
		{
			return (List.IndexOf(value));
		}

		public void Insert(int index, AttributeElement value)
		{
			List.Insert(index, value);
		}

		public void Remove(AttributeElement value)
		{
			List.Remove(value);
		}

		public bool Contains(AttributeElement value)
		{
			return (List.Contains(value));
		}

		/// <summary>
		/// CollectionBase calls this before an element is added, inserted, set or removed; the
		/// exact type comparison rejects every other type, subclasses of AttributeElement included.
		/// </summary>
		protected override void OnValidate(Object value)
		{
			if (value.GetType() != typeof(AttributeElement))
				throw new ArgumentException("value must be of type AttributeElement.", "value");
		}
	}

	[Serializable]
	[ElementName("attribute")]
	public class AttributeElement : Element
	{
		[TaskAttribute("name", Required = true)]
		[StringValidator(AllowEmpty = false)]
		public string AttributeName { get; set; }

		[TaskAttribute("value", Required = true)]
		[StringValidator(AllowEmpty = true)]
		public string AttributeValue { get; set;}
	}
}
