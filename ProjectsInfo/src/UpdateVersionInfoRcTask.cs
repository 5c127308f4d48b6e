using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using NAnt.Core;
using NAnt.Core.Attributes;
using NAnt.Core.Types;

namespace ProjectsInfo
{
	[TaskName("update-versioninfo-rc")]
	public class UpdateVersionInfoRcTask : Task
	{
		[TaskAttribute("companyName", Required = false)]
		public string CompanyName { get; set; }

		[TaskAttribute("fileDescription", Required = false)]
		public string FileDescription { get; set; }

		[TaskAttribute("internalName", Required = false)]
		public string InternalName { get; set; }

		[TaskAttribute("legalCopyright", Required = false)]
		public string LegalCopyright { get; set; }

		[TaskAttribute("originalName", Required = false)]
		public string OriginalFilename { get; set; }

		[TaskAttribute("productName", Required = false)]
		public string ProductName { get; set; }

		[TaskAttribute("version", Required = false)]
		public string Version { get; set; }

		[TaskAttribute("file", Required = false)]
		[StringValidator(AllowEmpty = false)]
		public string Filename { get; set; }

		[BuildElement("fileset")]
		public FileSet Filenames { get; set; }

		protected override void ExecuteTask()
		{
			try
			{
				var files = getFiles();

				foreach (var file in files)
				{
					var bytes = File.ReadAllBytes(file);

					var encodingDefault = Encoding.GetEncoding("utf-16LE");
					var textDefault = encodingDefault.GetString(bytes);
					var textAscii = Encoding.ASCII.GetString(bytes);

					var matchDefault = Regex.Match(textDefault, @"#pragma code_page\((?<cp>\d+)\)", RegexOptions.IgnoreCase);
					var matchAscii = Regex.Match(textAscii, @"#pragma code_page\((?<cp>\d+)\)", RegexOptions.IgnoreCase);
					Encoding fileEncoding;
					// The UTF-16LE reading takes precedence: a pragma found in it means the file is
					// UTF-16LE, whatever code page it names. An unknown code page number in an
					// 8-bit file makes GetEncoding throw, and that is reported as a BuildException.
					if (matchDefault.Success)
						fileEncoding = encodingDefault;
					else if (matchAscii.Success)
						fileEncoding = Encoding.GetEncoding(int.Parse(matchAscii.Groups["cp"].Value));
					else fileEncoding = encodingDefault;

					var text = fileEncoding.GetString(bytes);

					// Only the block with this exact identifier is rewritten; other StringFileInfo
					// blocks don't match and are left as they are.
					const string begin_block = @"(?<prefix>BEGIN\s+BLOCK ""StringFileInfo""\s+BEGIN\s+BLOCK ""041904b0""\s+BEGIN)";
					const string value_string_pattern = @"VALUE ""\w+"", "".*?""\s+";
					// With Singleline the lazy ".*?" runs on to the last quote before END, so the
					// block is matched however many VALUE lines it holds.
					text = Regex.Replace(
						text, begin_block + @"\s+" + value_string_pattern + "END",
						(Match m) =>
						{
							// The block body is rebuilt rather than patched: a property left unset
							// or blank loses its VALUE line, because valueString returns null and
							// appending a null string adds nothing.
							var replacement = new StringBuilder(m.Groups["prefix"] + "\r\n");

							replacement.Append(valueString("CompanyName", CompanyName));
							replacement.Append(valueString("FileDescription", FileDescription));
							replacement.Append(valueString("InternalName", InternalName));
							replacement.Append(valueString("LegalCopyright", LegalCopyright));
							replacement.Append(valueString("OriginalFilename", OriginalFilename));
							replacement.Append(valueString("ProductName", ProductName));
							replacement.Append(valueString("FileVersion", Version));
							replacement.Append(valueString("ProductVersion", Version));
							// Eight spaces set END one level left of the twelve-space VALUE lines.
							replacement.Append(new string(' ', 8) + "END");

							return replacement.ToString();
						},
						RegexOptions.Singleline);
					// A Version without four dotted numbers stops the build here, after the block
					// has been rebuilt but before anything is written.
					updateVersion(ref text, Version);

					// The text is written back in the encoding it was read with. GetString kept a
					// byte-order mark as the text's first character, so GetBytes writes it back
					// once, and a file without one stays without.
					File.WriteAllBytes(file, fileEncoding.GetBytes(text));

					Log(Level.Info, "VersionInfo in resource file '{0}' updated.", file);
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

		private string valueString(string name, string value)
		{
			// A value of only whitespace counts as unset.
			if (string.IsNullOrWhiteSpace(value)) return null;

			// Produces a line such as twelve spaces, then VALUE "ProductName", "Tool", ending in
			// CRLF.
			return new string(' ', 12) + string.Format("VALUE \"{0}\", \"{1}\"\r\n", name, value);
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

		private static void updateVersion(ref string text, string version)
		{
			var versionMatch = Regex.Match(version, @"(?<major>\d+)\.(?<minor>\d+)\.(?<build>\d+)\.(?<revision>\d+).*");
			if (!versionMatch.Success)
				throw new BuildException("Invalid version attribute: should looks like D.D.D.Dz (D - digitals, z - any symbols or nothing).");

			var versionString = string.Format("{0},{1},{2},{3}",
				versionMatch.Groups["major"], versionMatch.Groups["minor"],
				versionMatch.Groups["build"], versionMatch.Groups["revision"]);

			// The match is case-sensitive, so the mixed-case VALUE "FileVersion" and
			// "ProductVersion" strings are not changed by this step.
			text = Regex.Replace(text, @"(?<prefix>(?:FILE|PRODUCT)VERSION )\d+,\d+,\d+,\d+", "${prefix}" + versionString);
		}
	}
}
