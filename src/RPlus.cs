using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace RPlus
{
	public static class Const
	{
		/// <summary>
		/// "Not set" marker for vectors; test it with Math.IsNanVector2.
		/// </summary>
		public static readonly Vector2 NAN_VECTOR2 = new Vector2( float.NaN, float.NaN );

		private static int _lastScreenWidth = 0;
		private static int _lastScreenHeight = 0;
		private static float _changingResolutionTime = -1f;

		/// <summary>
		/// The screen size in pixels, which relative sizes are fractions of.
		/// </summary>
		public static Vector2 ScreenSize
		{
			get { return global::ScreenResolution.ScreenSize; }
		}

		/// <summary>
		/// The time the screen size last changed (the first read counts as a change). Layout
		/// components keep the value they handled and lay out again when it differs.
		/// </summary>
		public static float changingResolutionTime
		{
			get
			{
				if( Screen.width != _lastScreenWidth || Screen.height != _lastScreenHeight )
				{
					_lastScreenWidth = Screen.width;
					_lastScreenHeight = Screen.height;
					_changingResolutionTime = Time.realtimeSinceStartup;
				}

				return _changingResolutionTime;
			}
		}
	}

	public static class Math
	{
		public static bool IsNanVector2( Vector2 v )
		{
			return float.IsNaN( v.x ) || float.IsNaN( v.y );
		}

		/// <summary>
		/// Evaluates the arithmetic typed into a value field: numbers ('.' or ',' as the decimal
		/// point), + - * /, unary signs and parentheses, e.g. "90+15*2" gives 120. Text that is
		/// not such an expression throws a FormatException.
		/// </summary>
		public static float Calculator( string expression )
		{
			string text = expression.Replace( ',', '.' );
			int pos = 0;
			double value = _ParseSum( text, ref pos );

			if( pos != text.Length )
				throw new System.FormatException( "Unexpected '" + text[ pos ] + "' in " + expression );

			return ( float )value;
		}

		private static double _ParseSum( string text, ref int pos )
		{
			double value = _ParseProduct( text, ref pos );
			while( pos < text.Length && ( text[ pos ] == '+' || text[ pos ] == '-' ) )
			{
				char op = text[ pos++ ];
				double rhs = _ParseProduct( text, ref pos );
				value = op == '+' ? value + rhs : value - rhs;
			}
			return value;
		}

		private static double _ParseProduct( string text, ref int pos )
		{
			double value = _ParseFactor( text, ref pos );
			while( pos < text.Length && ( text[ pos ] == '*' || text[ pos ] == '/' ) )
			{
				char op = text[ pos++ ];
				double rhs = _ParseFactor( text, ref pos );
				value = op == '*' ? value * rhs : value / rhs;
			}
			return value;
		}

		private static double _ParseFactor( string text, ref int pos )
		{
			if( pos < text.Length && ( text[ pos ] == '+' || text[ pos ] == '-' ) )
			{
				char sign = text[ pos++ ];
				double value = _ParseFactor( text, ref pos );
				return sign == '-' ? -value : value;
			}

			if( pos < text.Length && text[ pos ] == '(' )
			{
				pos++;
				double value = _ParseSum( text, ref pos );
				if( pos >= text.Length || text[ pos ] != ')' )
					throw new System.FormatException( "Missing ')' in " + text );
				pos++;
				return value;
			}

			int start = pos;
			while( pos < text.Length && ( char.IsDigit( text[ pos ] ) || text[ pos ] == '.' ) )
				pos++;

			// An empty or malformed number throws here.
			return double.Parse( text.Substring( start, pos - start ), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture );
		}
	}

	public static class Helper
	{
		/// <summary>
		/// Every loaded component of type T, inactive ones too (the shortcut labels of
		/// closed windows are set along with the open ones).
		/// </summary>
		public static List<T> FindObjectsInScene<T>() where T : Component
		{
			List<T> list = new List<T>();
			foreach( Object obj in Resources.FindObjectsOfTypeAll( typeof( T ) ) )
				list.Add( ( T )obj );
			return list;
		}
	}
}
