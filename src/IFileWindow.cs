using System;

/// <summary>
/// The in-app file window: pick a file to open or a name to save under. OK on a folder opens the
/// folder (FileOrDirectory is then false).
/// </summary>
public interface IFileWindow
{
	string CurrentOpenPath { get; }
	string CurrentSavePath { get; }
	string CurrentSaveName { get; set; }
	bool FileOrDirectory { get; }

	void Open();
	void SetFileEndsWith( string[] fileEndsWith );
	void SetFileIcons( string[] fileIcons );
	void SetSaveOrOpen( bool saveOrOpen );
	void SetCancelAction( Action action );
	void SetOkAction( Action action );
}
