/*
 * NAnt task that writes a version into the linker settings of Visual C++ project files. For each
 * file from getFiles it loads the XML and finds every Link element under ItemDefinitionGroup. It
 * sets an existing Version child of each, or appends a new one, to the Version property and saves
 * the document. A file with no root or no such Link element is skipped and not rewritten.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using NAnt.Core;
using NAnt.Core.Attributes;
using NAnt.Core.Types;

namespace ProjectsInfo
{
	[TaskName("update-vcxproj")]
	public class UpdateVcxprojTask : Task
	{
		[TaskAttribute("file", Required = false)]
		[StringValidator(AllowEmpty = false)]
		public string Filename { get; set; }

		[BuildElement("fileset")]
		public FileSet Filenames { get; set; }

		[TaskAttribute("version", Required = false)]
		public string Version { get; set; }

		protected override void ExecuteTask()
		{
			try
			{
				var files = getFiles();

				foreach (var file in files)
				{
					var doc = new XmlDocument();
					doc.Load(file);
					var root = doc.DocumentElement;
					if (root == null)
						continue;

					var nsmgr = new XmlNamespaceManager(doc.NameTable);
					// The def prefix is only registered when the root declares a default
					// namespace; the XPath uses it on every step because unprefixed XPath names
					// never match namespaced elements.
					var ns = root.GetAttribute("xmlns");
					if (!string.IsNullOrEmpty(ns))
						nsmgr.AddNamespace("def", ns);
					var linkElementList = doc.SelectNodes("/def:Project/def:ItemDefinitionGroup/def:Link", nsmgr);
					if (linkElementList == null || linkElementList.Count == 0)
						continue;

					foreach (XmlNode linkElement in linkElementList)
					{
						var versionNode = linkElement.SelectSingleNode("def:Version", nsmgr)
							?? linkElement.AppendChild(doc.CreateElement("Version", root.NamespaceURI));
						versionNode.InnerText = Version;
					}
					doc.Save(file);
				}
			}
			catch (XmlException exception)
			{
				throw new BuildException("XML Error.", exception);
			}
			catch (IOException exception)
			{
				throw new BuildException("IO Error.", exception);
			}
		}

		private List<string> getFiles()
		{
			// Exactly one of file or fileset is accepted, and a relative path is resolved against
			// the project's base directory.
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
	}
}
