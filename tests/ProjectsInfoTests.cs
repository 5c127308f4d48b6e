/*
 * Tests the NAnt tasks that rewrite version, title and company data in AssemblyInfo sources,
 * vcxproj files and rc resource scripts. Each test writes a fixture into a temp directory, runs a
 * task through the task helper, and checks the rewritten file text. The last test checks that bad
 * file arguments and an unknown encoding name end in a BuildException.
 */
using System.IO;
using System.Text;
using NAnt.Core;
using NAnt.Core.Types;
using ProjectsInfo;
using Xunit;

namespace Tests
{
	public class ProjectsInfoTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test writes into its own fresh
		/// directory.
		/// </summary>
		private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

		private string write(string name, string text, Encoding encoding = null)
		{
			var path = Path.Combine(_dir, name);
			File.WriteAllText(path, text, encoding ?? Encoding.UTF8);
			return path;
		}

		/// <summary>
		/// Sets Project with BaseDirectory set to the temp directory, so a relative Filename is
		/// expected to resolve there. Returns the same instance so a call can chain straight into
		/// Execute.
		/// </summary>
		private T task<T>(T task) where T : Task
		{
			task.Project = new Project { BaseDirectory = _dir };
			return task;
		}

		private const string AssemblyInfo =
			"[assembly: AssemblyTitle(\"Keep\")]\n[assembly: AssemblyCompanyAttribute(\"Old\")]\n" +
			"[assembly: AssemblyVersion(\"1.0.0.0\")]\n[assembly: AssemblyFileVersion(\"1.0.0.0\")]\n";

		[Fact]
		public void UpdateAsmInfo_RewritesAttributes_KeepsTitleUnlessOverwriteTitle()
		{
			var file = write("AssemblyInfo.cs", AssemblyInfo);
			// OverwriteTitle is not set, so the title must stay "Keep". The single Version value
			// must reach both AssemblyVersion and AssemblyFileVersion.
			task(new UpdateAsmInfoTask { Filename = "AssemblyInfo.cs", AssemblyTitle = "New", AssemblyCompany = "ACME", Version = "2.3.4.5" }).Execute();
			var text = File.ReadAllText(file);
			Assert.Contains("AssemblyTitle(\"Keep\")", text);
			Assert.Contains("AssemblyCompanyAttribute(\"ACME\")", text);
			Assert.Contains("AssemblyVersion(\"2.3.4.5\")", text);
			Assert.Contains("AssemblyFileVersion(\"2.3.4.5\")", text);

			// The second run uses the absolute path and sets OverwriteTitle, so now the title is
			// replaced.
			task(new UpdateAsmInfoTask { Filename = file, AssemblyTitle = "New", OverwriteTitle = true }).Execute();
			Assert.Contains("AssemblyTitle(\"New\")", File.ReadAllText(file));
		}

		[Fact]
		public void UpdateAssemblyInfo_AppliesNestedAttributes_RejectsBadVersion()
		{
			var file = write("AssemblyInfo.cs", AssemblyInfo);
			var update = task(new UpdateAssemblyInfoTask { Filename = file });
			// The prefix and suffix are expected to be cut to 3.0.0.1. Only AssemblyVersion is
			// named, so AssemblyFileVersion must stay 1.0.0.0.
			update.Attributes.Add(new AttributeElement { AttributeName = "AssemblyVersion", AttributeValue = "v3.0.0.1-beta" });
			update.Attributes.Add(new AttributeElement { AttributeName = "AssemblyCompany", AttributeValue = "X" });
			update.Execute();
			var text = File.ReadAllText(file);
			Assert.Contains("AssemblyVersion(\"3.0.0.1\")", text);
			Assert.Contains("AssemblyFileVersion(\"1.0.0.0\")", text);
			Assert.Contains("AssemblyCompanyAttribute(\"X\")", text);

			var bad = task(new UpdateAssemblyInfoTask { Filename = file });
			// A version with two parts, such as "1.2", is expected to fail instead of being
			// padded.
			bad.Attributes.Add(new AttributeElement { AttributeName = "AssemblyFileVersion", AttributeValue = "1.2" });
			Assert.Throws<BuildException>(() => bad.Execute());
		}

		[Fact]
		public void UpdateVcxproj_SetsVersionInEachLink_CreatingItWhereMissing()
		{
			// One Link has no Version and one has Version 1.0, so after the run both must hold
			// 7.1.
			var file = write("p.vcxproj",
				"<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">" +
				"<ItemDefinitionGroup><Link><SubSystem>Windows</SubSystem></Link></ItemDefinitionGroup>" +
				"<ItemDefinitionGroup><Link><Version>1.0</Version></Link></ItemDefinitionGroup></Project>");
			var fileSet = new FileSet();
			fileSet.FileNames.Add(file);
			task(new UpdateVcxprojTask { Filenames = fileSet, Version = "7.1" }).Execute();
			var text = File.ReadAllText(file);
			// Splitting on the element gives one more piece than there are matches: two matches
			// give three pieces.
			Assert.Equal(2, text.Split("<Version>7.1</Version>").Length - 1);
			// A new element must be made in the MSBuild namespace, or it would carry an empty
			// xmlns.
			Assert.DoesNotContain("xmlns=\"\"", text);
			Assert.DoesNotContain("1.0", text);
		}

		[Fact]
		public void UpdateVersionInfoRc_RewritesBlockAndVersionLines_InFileCodePage()
		{
			// .NET Core only knows code page 1251 after this provider is registered.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			var cp1251 = Encoding.GetEncoding(1251);
			var file = write("v.rc", string.Join("\r\n",
				"#pragma code_page(1251)",
				" FILEVERSION 1,0,0,0",
				" PRODUCTVERSION 1,0,0,0",
				"BEGIN",
				"    BLOCK \"StringFileInfo\"",
				"    BEGIN",
				"        BLOCK \"041904b0\"",
				"        BEGIN",
				"            VALUE \"CompanyName\", \"Компания\"",
				"            VALUE \"FileDescription\", \"Описание\"",
				"            VALUE \"FileVersion\", \"1.0.0.0\"",
				"        END",
				"    END"), cp1251);
			// FILEVERSION and PRODUCTVERSION must use commas. The string block must keep
			// CompanyName and gain ProductVersion, and FileDescription must be gone.
			task(new UpdateVersionInfoRcTask { Filename = file, Version = "5.6.7.8", CompanyName = "Фирма" }).Execute();
			var text = File.ReadAllText(file, cp1251);
			Assert.Contains(" FILEVERSION 5,6,7,8\r\n PRODUCTVERSION 5,6,7,8", text);
			Assert.Contains("BEGIN\r\n            VALUE \"CompanyName\", \"Фирма\"\r\n" +
				"            VALUE \"FileVersion\", \"5.6.7.8\"\r\n            VALUE \"ProductVersion\", \"5.6.7.8\"\r\n        END", text);
			Assert.DoesNotContain("Описание", text);
		}

		[Fact]
		public void UpdateVersionInfoRc_Utf16FileWithBomAndCodePagePragma_IsUpdatedAndKeepsOneBom()
		{
			// The BOM is written as text because the encoder adds none. Two runs show that a
			// second update adds no second BOM.
			var file = write("u.rc", "\uFEFF#pragma code_page(1251)\r\n FILEVERSION 1,0,0,0\r\n", new UnicodeEncoding(false, false));
			for (var run = 0; run < 2; run++)
				task(new UpdateVersionInfoRcTask { Filename = file, Version = "5.6.7.8" }).Execute();
			Assert.Equal("\uFEFF#pragma code_page(1251)\r\n FILEVERSION 5,6,7,8\r\n", Encoding.Unicode.GetString(File.ReadAllBytes(file)));
		}

		[Fact]
		public void SharedErrorPaths_GiveBuildException()
		{
			var file = write("AssemblyInfo.cs", AssemblyInfo);
			// Runs with neither Filename nor Filenames set, expecting an error.
			var neither = Assert.Throws<BuildException>(() => task(new UpdateVcxprojTask()).Execute());
			Assert.Contains("must be specified", neither.Message);
			// Runs with both Filename and Filenames set, expecting an error.
			var both = Assert.Throws<BuildException>(() => task(new UpdateVersionInfoRcTask { Filename = file, Filenames = new FileSet() }).Execute());
			Assert.Contains("not both", both.Message);
			var encoding = Assert.Throws<BuildException>(() => task(new UpdateAsmInfoTask { Filename = file, FileEncoding = "no-such-encoding" }).Execute());
			Assert.Contains("encoding", encoding.Message);
		}
	}
}
