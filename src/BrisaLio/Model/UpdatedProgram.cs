/*
 * Describes one program to update: its download URL, exe name, folders and status flags, with the
 * temp archive path derived from its name.
 */
using System.Collections.Generic;
using System.IO;

namespace BrisaLio.Model
{
    public class UpdatedProgram
    {
		
        /// <summary>
        /// Setting the name also resets ProgramDownloadedPath to the temp folder plus the name plus
        /// ".zip", so "Abc" ends in \Abc.zip. Set ProgramDownloadedPath after the name to override
        /// it.
        /// </summary>
        public string ProgramName { get => _programName; set { _programName = value; ProgramDownloadedPath = System.IO.Path.GetTempPath() + @"\" + value + ".zip"; } }
        public string ProgramVerzio { get; set; }
		public string ProgramURLPath { get; set; }
		public string ProgramExeName { get; set; }
		public string ProgramLeiras { get; set; }
		public List<ProgramPath> ProgramPaths { get => _programPaths; set => _programPaths = value; }
		public string ProgramDownloadedPath { get; set; }
		public bool ProgramIsDownloaded { get; set; }
		public bool ProgramIsBackUpZipped { get; set; }
		public bool ProgramIsUnZipped { get; set; }

		private string _programName;
		private List<ProgramPath> _programPaths = new List<ProgramPath>();
	}
}
