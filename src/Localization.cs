using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// Texts of the user's language. Keys are the English texts. The table is the TextAsset
/// Resources/Localization: tab-separated lines, the first one "Key" and then the language
/// names (SystemLanguage names, e.g. English, Korean), each further line a key and its text in
/// each language. A key with no text in the current language gives the key itself.
/// </summary>
public class Localization : SingletonBase<Localization>
{
	private const string _resourcePath = "Localization";
	private const string _defaultLanguage = "English";

	/// <summary>
	/// Every text of the current language.
	/// </summary>
	public string[] data = new string[0];

	/// <summary>
	/// ISO 639-1 code of the current language, e.g. "en" or "ko".
	/// </summary>
	public string currentLanguageCode = string.Empty;

	/// <summary>
	/// Called by ChangeLanguage with the language name once the texts are in place.
	/// </summary>
	public Action<string> onChangeLanguage;

	private List<string> _languages = new List<string>();
	private Dictionary<string, string[]> _table = new Dictionary<string, string[]>();
	private Dictionary<string, string> _texts = new Dictionary<string, string>();

	public void InitializeData()
	{
		_languages.Clear();
		_table.Clear();

		TextAsset asset = Resources.Load( _resourcePath, typeof( TextAsset ) ) as TextAsset;
		if( asset == null )
		{
			Debug.LogWarning( "No localization table: " + _resourcePath );
			return;
		}

		bool header = true;
		string[] lines = asset.text.SplitNewline();
		for( int ii = 0; ii < lines.Length; ++ii )
		{
			if( lines[ ii ].Length == 0 )
				continue;

			string[] cells = lines[ ii ].Split( '\t' );
			if( header )
			{
				header = false;
				for( int jj = 1; jj < cells.Length; ++jj )
					_languages.Add( cells[ jj ] );
			}
			else
			{
				string[] texts = new string[ cells.Length - 1 ];
				Array.Copy( cells, 1, texts, 0, texts.Length );
				_table[ cells[ 0 ] ] = texts;
			}
		}
	}

	/// <summary>
	/// Takes a SystemLanguage name. A language the table has no column for gets its first
	/// column (or the keys themselves, English).
	/// </summary>
	public void ChangeLanguage( string language )
	{
		int column = _languages.IndexOf( language );
		if( column < 0 )
		{
			column = _languages.Count > 0 ? 0 : -1;
			language = column < 0 ? _defaultLanguage : _languages[ column ];
		}

		_texts.Clear();
		List<string> texts = new List<string>();
		foreach( KeyValuePair<string, string[]> row in _table )
		{
			if( column < 0 || column >= row.Value.Length || row.Value[ column ].Length == 0 )
				continue;

			_texts[ row.Key ] = row.Value[ column ];
			texts.Add( row.Value[ column ] );
		}

		data = texts.ToArray();
		currentLanguageCode = _ConvertSystemLanguageToIso639_1( language );

		foreach( UILocalize localize in FindObjectsOfType( typeof( UILocalize ) ) )
			localize.Localize();

		if( onChangeLanguage != null )
			onChangeLanguage( language );
	}

	public string Get( string key )
	{
		string text;
		if( key != null && _texts.TryGetValue( key, out text ) )
			return text;

		return key;
	}

	/// <summary>
	/// "ko" gives "Korean", "en" gives "English"; an unknown code gives "Unknown".
	/// </summary>
	public static string ConvertIso639_1ToSystemLanguage( string iso639_1 )
	{
		try
		{
			return _SystemLanguageName( CultureInfo.GetCultureInfo( iso639_1 ) );
		}
		catch( ArgumentException )
		{
			return "Unknown";
		}
	}

	private static string _ConvertSystemLanguageToIso639_1( string language )
	{
		foreach( CultureInfo culture in CultureInfo.GetCultures( CultureTypes.NeutralCultures ) )
		{
			if( culture.TwoLetterISOLanguageName.Length == 2 && _SystemLanguageName( culture ) == language )
				return culture.TwoLetterISOLanguageName;
		}

		return string.Empty;
	}

	/// <summary>
	/// The culture's English name in letters only, as SystemLanguage names it:
	/// "Chinese (Simplified)" gives "ChineseSimplified".
	/// </summary>
	private static string _SystemLanguageName( CultureInfo culture )
	{
		StringBuilder name = new StringBuilder();
		foreach( char c in culture.EnglishName )
		{
			if( char.IsLetter( c ) )
				name.Append( c );
		}
		return name.ToString();
	}
}
