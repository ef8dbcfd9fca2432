using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class RPlusPath {
	//----------------------------------------------------
	// Consts
	//----------------------------------------------------
	const string androidRoot = "Android";
	const string iosRoot = "Documents";
	const string roboplus = "RoboPlus";

	//----------------------------------------------------
	// Properties
	//----------------------------------------------------
	public static string[] DriveNames {
		get
		{
			// On mobile a single fixed root name is returned instead of real drive names.
			if( PlatformPluginsManager.IsAndroid ) {
				return new string[] { androidRoot };
			}
			else if( PlatformPluginsManager.IsIOS ) {
				return new string[] { iosRoot };
			}
			else {
				// The drive strings are rewritten in place so every name uses forward slashes.
				var names = Drives;
				for( int i=0; i<names.Length; ++i ) {
					names[ i ] = ReplaceBackslash( names[ i ] );
				}
				return names;
			}
		}
	}

	public static string[] Drives {
		get
		{
			if( PlatformPluginsManager.IsAndroid ) {
				return new string[] { DefaultDirectory };
			}
			else if( PlatformPluginsManager.IsIOS ) {
				return new string[] { DefaultDirectory };
			}
			else if( PlatformPluginsManager.IsWindows ) {
				var list = new List<string>( System.IO.Directory.GetLogicalDrives() );
				// Walking backwards keeps the remaining indices valid while CD-ROM entries are
				// removed.
				for( int i=list.Count-1; i>=0; --i ) {
					if( Win32.GetDriveType( list[i] ) == (int)Win32.DRIVE_FLAGS.DRIVE_CDROM ) {
						list.Remove( list[i] );
					}
				}
				return list.ToArray();
			}
			else if( PlatformPluginsManager.IsOSX ) {
				return System.IO.Directory.GetLogicalDrives();
			}
			else {
				// Platforms other than Android, iOS, Windows and OSX are not handled, and reading
				// this property throws.
				throw new System.NotImplementedException();
			}
		}
	}

	/// <summary>
	/// 프로젝트 저장 Root 폴더를 얻어옴.
	/// </summary>
	public static string StorageRoot {
		get
		{
			// StorageRoot is the app root cut off at its last platform folder name, if that name
			// is present.
			var appRoot = AppRoot;

			if( PlatformPluginsManager.IsAndroid ) {
				string replacement = androidRoot;
				// Everything from the last occurrence of the name onward is dropped. For example,
				// "/a/Android/x" gives "/a/". If the name is absent, the whole root is returned.
				var replaceIndex = appRoot.LastIndexOf( replacement );
				if( replaceIndex > -1 ) {
					return appRoot.Substring( 0, replaceIndex );
				}
				return appRoot;
			}
			else if( PlatformPluginsManager.IsIOS ) {
				string replacement = iosRoot;
				var replaceIndex = appRoot.LastIndexOf( replacement );
				if( replaceIndex > -1 ) {
					return appRoot.Substring( 0, replaceIndex );
				}
				return appRoot;
			}

			return appRoot;
		}
	}

	public static string DefaultDirectory {
		get
		{
			// 캐릭터 등의 작업물을 저장할 기본 폴더를 얻어옴 (마지막에 /를 미포함)
			if( PlatformPluginsManager.IsAndroid ) {
				// When the cut was made, StorageRoot ends with a separator, so the folder name is
				// appended directly with no slash.
				return StorageRoot + roboplus;
			}
			else if( PlatformPluginsManager.IsIOS ) {
				// On iOS the Documents folder removed by StorageRoot is appended back.
				return StorageRoot + iosRoot;
			}
			return StorageRoot;
		}
	}

	//----------------------------------------------------
	// Methods
	//----------------------------------------------------
	/// <summary>
	/// Slash를 Backslash로 치환함.
	/// </summary>
	public static string ReplaceSlash( string path ) {
		return path.Replace( '/', '\\' );
	}

	/// <summary>
	/// Backslash를 Slash로 치환함.
	/// </summary>
	public static string ReplaceBackslash( string path ) {
		return path.Replace( '\\', '/' );
	}
	
	public static string AppRoot {
		get {
			// Under the editor with a mobile target, the data path is given backslashes. Mobile
			// builds use the persistent data path.
			if( PlatformPluginsManager.IsMobile ) {
				if( Application.isEditor ) {
					return ReplaceSlash( Application.dataPath );
				}
				else {
					return Application.persistentDataPath;
				}
			}
			else {
				return Application.dataPath;
			}
		}
	}

	/// <summary>
	/// NFD 인코딩 방식으로 인코딩 된 문자열을 NFC 인코딩 방식으로 바꾸어 줍니다. (서버 전송용)
	/// </summary>
	public static string ReEncode( string text ) {
		// The conversion is done by the platform plugin.
		var encodeResult = PlatformPluginsManager.ConvertNfdToNfc( text );
		return encodeResult;
	}
	
	public static string DataPath {
		get
		{
			// In the editor, projects sit beside the assets. Builds use the persistent data path.
			if( Application.isEditor ) {
				return Application.dataPath;
			}
			else {
				return Application.persistentDataPath;
			}
		}
	}

	/// <summary>
	/// Local에 존재하는 Asset 등의 기본 폴더를 얻어옴 (마지막에 /를 미포함함)
	/// </summary>
	public static string LocalRoot {
		get
		{
			return "Assets";
		}
	}

	/// <summary>
	/// 주어진 프로젝트 이름으로 파일 시스템 상의 경로를 얻어온다.
	/// </summary>
	public static string GetProjectPath( string projectName ) {
		// A forward slash is always used as the separator here, whatever the platform.
		return DataPath + "/" + projectName;
	}

	/// <summary>
	/// 주어진 프로젝트 이름으로 로컬(리소스) 상의 경로를 얻어온다.
	/// </summary>
	public static string GetProjectLocalPath( string projectName ) {
		return LocalRoot + "/" + projectName;
	}
}
