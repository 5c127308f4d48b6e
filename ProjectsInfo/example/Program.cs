// Does NAnt's part for one ProjectsInfo task: example <task-name> [attr=value ...]
// [attribute:Name=Value ...] [fileset=path,path]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using NAnt.Core;
using NAnt.Core.Attributes;
using NAnt.Core.Types;
using ProjectsInfo;

static class Program
{
	static int Main(string[] args)
	{
		// NAnt's .NET Framework has windows-1251 and the other code pages built in.
		Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

		// Finds the task class whose TaskName equals the first argument.
		var taskType = typeof(UpdateAsmInfoTask).Assembly.GetTypes()
			.SingleOrDefault(t => t.GetCustomAttribute<TaskNameAttribute>()?.Name == args.FirstOrDefault());
		if (taskType == null)
		{
			Console.Error.WriteLine("usage: example <task-name> [attr=value ...] [attribute:Name=Value ...] [fileset=path,path]");
			return 2;
		}

		var task = (Task)Activator.CreateInstance(taskType);
		// The task's Project uses the current directory as its base folder.
		task.Project = new Project { BaseDirectory = Directory.GetCurrentDirectory() };
		foreach (var arg in args.Skip(1))
		{
			// Splits at the first '=' only, so a value may itself contain '='.
			var pair = arg.Split(new[] { '=' }, 2);
			// For example, attribute:AssemblyVersion=1.0 becomes an attribute element named
			// AssemblyVersion with the value 1.0.
			if (pair[0].StartsWith("attribute:"))
				((UpdateAssemblyInfoTask)task).Attributes.Add(new AttributeElement { AttributeName = pair[0].Substring("attribute:".Length), AttributeValue = pair[1] });
			else if (pair[0] == "fileset")
			{
				var fileSet = new FileSet();
				// Each comma-separated path is made absolute against the current directory.
				fileSet.FileNames.AddRange(pair[1].Split(',').Select(Path.GetFullPath).ToArray());
				// The fileset goes to the one property marked as the fileset build element.
				taskType.GetProperties().Single(p => p.GetCustomAttribute<BuildElementAttribute>()?.Name == "fileset").SetValue(task, fileSet);
			}
			else
			{
				var property = taskType.GetProperties().Single(p => p.GetCustomAttribute<TaskAttributeAttribute>()?.Name == pair[0]);
				// Convert.ChangeType turns the text into the property's type, for example bool
				// from "true".
				property.SetValue(task, Convert.ChangeType(pair[1], property.PropertyType));
			}
		}

		try
		{
			task.Execute();
			return 0;
		}
		catch (BuildException exception)
		{
			// Prints the build error and its inner exception's message, then exits with 1, while
			// an unknown task exits with 2.
			Console.Error.WriteLine(exception.Message + (exception.InnerException != null ? " " + exception.InnerException.Message : ""));
			return 1;
		}
	}
}
