// Stand-in for NAnt.Core (the NAnt build tool is served by no registry): only what the
// ProjectsInfo tasks use. The host (NAnt, or ProjectsInfo/example) creates a task, sets its
// attributes and calls Execute().
using System;

namespace NAnt.Core
{
	public enum Level
	{
		Debug,
		Verbose,
		Info,
		Warning,
		Error
	}

	public class Project
	{
		public string BaseDirectory { get; set; }
	}

	public abstract class Element
	{
		public Project Project { get; set; }
	}

	public abstract class Task : Element
	{
		public void Execute()
		{
			ExecuteTask();
		}

		protected abstract void ExecuteTask();

		public void Log(Level messageLevel, string message, params object[] args)
		{
			Console.WriteLine("[{0}] {1}", messageLevel, string.Format(message, args));
		}
	}

	public class BuildException : Exception
	{
		public BuildException(string message) : base(message)
		{
		}

		public BuildException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
