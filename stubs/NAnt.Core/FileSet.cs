// Stand-in for NAnt.Core.Types.FileSet (the NAnt build tool is served by no registry): the host
// fills FileNames with the files the fileset selects.
using System.Collections.Specialized;

namespace NAnt.Core.Types
{
	public class FileSet : Element
	{
		public StringCollection FileNames { get; } = new StringCollection();
	}
}
