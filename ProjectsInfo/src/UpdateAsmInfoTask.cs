/*
 * NAnt task that rewrites assembly-level attribute values in one or more AssemblyInfo source
 * files. ExecuteTask gets the file list from getFiles and reads each file whole in the configured
 * encoding. It passes the text through updateAttribute once per attribute, so each call sees the
 * edits before it, and writes the result back in the same encoding. An attribute not given in the
 * build file is still rewritten, to an empty string, except the title, which is only touched when
 * OverwriteTitle is set. I/O and encoding-lookup failures are rethrown as BuildException.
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
	[TaskName("update-asminfo")]
	public class UpdateAsmInfoTask : Task
	{
		[TaskAttribute("assemblyTitle", Required = false)]
		public string AssemblyTitle { get; set; }

		[TaskAttribute("assemblyDescription", Required = false)]
		public string AssemblyDescription { get; set; }

		[TaskAttribute("assemblyConfiguration", Required = false)]
		public string AssemblyConfiguration { get; set; }

		[TaskAttribute("assemblyCompany", Required = false)]
		public string AssemblyCompany { get; set; }

		[TaskAttribute("assemblyProduct", Required = false)]
		public string AssemblyProduct { get; set; }

		[TaskAttribute("assemblyCopyright", Required = false)]
		public string AssemblyCopyright { get; set; }

		[TaskAttribute("assemblyTrademark", Required = false)]
		public string AssemblyTrademark { get; set; }

		[TaskAttribute("assemblyCulture", Required = false)]
		public string AssemblyCulture { get; set; }

		[TaskAttribute("version", Required = false)]
		public string Version { get; set; }

		[TaskAttribute("neutralResourcesLanguage", Required = false)]
		[StringValidator(AllowEmpty = false)]
		public string NeutralResourcesLanguage { get; set;}

		[TaskAttribute("file", Required = false)]
		[StringValidator(AllowEmpty = false)]
		public string Filename { get; set; }

		[BuildElement("fileset")]
		public FileSet Filenames { get; set; }

		[TaskAttribute("fileEncoding", Required = false)]
		[StringValidator(AllowEmpty = false)]
		public string FileEncoding { get; set; }

		/// <summary>
		/// Off by default, so an existing AssemblyTitle is kept unless the build file asks for it
		/// to be replaced.
		/// </summary>
		[TaskAttribute("overwriteTitle")]
		public bool OverwriteTitle { get; set; }

		public UpdateAsmInfoTask()
		{
			// The default name is "utf-8"; ExecuteTask turns whatever name is set into an Encoding
			// through Encoding.GetEncoding.
			FileEncoding = Encoding.UTF8.WebName;
			NeutralResourcesLanguage = "ru-RU";
			OverwriteTitle = false;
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

					if (OverwriteTitle)
						updateAttribute(ref text, "AssemblyTitle", AssemblyTitle);
					updateAttribute(ref text, "AssemblyDescription", AssemblyDescription);
					updateAttribute(ref text, "AssemblyConfiguration", AssemblyConfiguration);
					updateAttribute(ref text, "AssemblyCompany", AssemblyCompany);
					updateAttribute(ref text, "AssemblyProduct", AssemblyProduct);
					updateAttribute(ref text, "AssemblyCopyright", AssemblyCopyright);
					updateAttribute(ref text, "AssemblyTrademark", AssemblyTrademark);
					updateAttribute(ref text, "AssemblyCulture", AssemblyCulture);
					// The same Version string goes into both AssemblyVersion and
					// AssemblyFileVersion, and its format is not checked here.
					updateAttribute(ref text, "AssemblyVersion", Version);
					updateAttribute(ref text, "AssemblyFileVersion", Version);
					updateAttribute(ref text, "NeutralResourcesLanguage", NeutralResourcesLanguage);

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
				// Encoding.GetEncoding throws ArgumentException for an unknown encoding name,
				// which is the case this message points to.
				throw new BuildException("Invalid file encoding provided?", exception);
			}
		}

		private List<string> getFiles()
		{
			// Exactly one source must be given; giving neither or both stops the build.
			if (Filename == null && Filenames == null)
				throw new BuildException("'file' attribute or nested 'fileset' element must be specified.");
			if (Filename != null && Filenames != null)
				throw new BuildException("You must specify 'file' attribute OR 'fileset' nested element, not both.");

			var result = new List<string>();

			if (Filenames != null)
				result.AddRange(Filenames.FileNames.OfType<string>());
			else
			{
				// A relative file path is resolved against the project's base directory, not the
				// process's working directory.
				var filename = Path.IsPathRooted(Filename) ? Filename : Path.Combine(Project.BaseDirectory, Filename);
				result.Add(filename);
			}

			return result;
		}

		private static void updateAttribute(ref string text, string attributeName, string attributeValue)
		{
			// Matches the name, an optional Attribute suffix captured as attr, and a quoted
			// argument in parentheses; putting attr back keeps whichever form was there, so
			// AssemblyCompanyAttribute("Old") with value New becomes
			// AssemblyCompanyAttribute("New"). Without Singleline the greedy .* stays on one line,
			// and a null value gives ("").
			text = System.Text.RegularExpressions.Regex.Replace(text, attributeName + @"(?<attr>Attribute)?\("".*""\)",
				attributeName + @"${attr}(""" + (attributeValue ?? "") + @""")");
		}
	}
}
