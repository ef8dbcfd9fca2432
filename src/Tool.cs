using System;

/// <summary>
/// String splitting used by the file readers and the device and clipboard code.
/// </summary>
public static class Tool
{
	/// <summary>
	/// Splits on spaces; runs of spaces and leading or trailing spaces give no empty entries.
	/// </summary>
	public static string[] SplitSpace( string s )
	{
		return s.Split( new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries );
	}

	/// <summary>
	/// Splits on '='; every piece is kept, so callers can join a value that held '='.
	/// </summary>
	public static string[] SplitEqual( string s )
	{
		return s.Split( '=' );
	}

	public static string[] SplitComma( string s )
	{
		return s.Split( ',' );
	}

	public static string[] SplitColon( string s )
	{
		return s.Split( ':' );
	}

	/// <summary>
	/// Splits on '|'; "type|" gives an empty second entry.
	/// </summary>
	public static string[] SplitBar( string s )
	{
		return s.Split( '|' );
	}

	/// <summary>
	/// Splits on '"', so the attribute values of a tag sit at the odd indexes, empty ones too.
	/// </summary>
	public static string[] SplitXml( string s )
	{
		return s.Split( '"' );
	}

	/// <summary>
	/// Splits into lines ("\n" or "\r\n") keeping empty lines, e.g. "name\naddress" gives
	/// [name, address].
	/// </summary>
	public static string[] SplitNewline( this string s )
	{
		return s.Split( new string[] { "\r\n", "\n" }, StringSplitOptions.None );
	}

	/// <summary>
	/// NFD to NFC, as RPlusPath.ReEncode.
	/// </summary>
	public static string ReEncode( this string s )
	{
		return RPlusPath.ReEncode( s );
	}
}
