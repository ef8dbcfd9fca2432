using System.Runtime.InteropServices;

/// <summary>
/// Windows calls (kernel32); only callable on Windows.
/// </summary>
public static class Win32
{
	/// <summary>
	/// Drive types GetDriveType returns.
	/// </summary>
	public enum DRIVE_FLAGS
	{
		DRIVE_CDROM = 5
	}

	/// <summary>
	/// The type of the drive whose root is given, e.g. "D:\".
	/// </summary>
	[DllImport( "kernel32.dll" )]
	public static extern int GetDriveType( string lpRootPathName );
}
