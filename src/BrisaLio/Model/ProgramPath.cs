/*
 * Holds one program folder path, plus the Zip and UnZip flags that MainWindow sets as that
 * folder's jobs finish.
 */
namespace BrisaLio.Model
{
	public class ProgramPath
	{
		public string FolderPath { get => _folderPath; set => _folderPath = value; }
		public bool Zip { get => _zip; set => _zip = value; }
		public bool UnZip { get => _unzip; set => _unzip = value; }

		private string _folderPath = "";
		private bool _zip;
		private bool _unzip;
	}
}
