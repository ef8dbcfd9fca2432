/*
 * Browses drives and folders to pick or name a project file for opening or saving. In play mode
 * Awake restores the last path from configuration, wires the list and button events, fills the
 * drive list and lists that folder. Every later move goes through _LoadFileList, which updates
 * CurrentDirectory and CurrentOpenPath, refills _files, redraws the file list and pushes visited
 * folders onto the back/forward history. Picking a matching file instead puts its name without the
 * extension into the text editor. CurrentSavePath joins the current folder, that text and the
 * first extension, and SetSaveOrOpen switches the title and whether the name can be typed.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class UIFileWindow : Window, IFileWindow
{
    #region :: It's just path, Reference to MultifileDialog
    /// <summary>
    /// Column indexes into each list item's attributes; Count is the attribute array length, not a
    /// column.
    /// </summary>
    public enum FileItem
    {
        Icon, Name, Path, Count
    }
    /// <summary>
    /// Stored as an int in FileDescription.fileType; a file's value is File plus its extension
    /// index, so 2 is the first extension and 3 the second.
    /// </summary>
    public enum FileType
    {
        Drive, Directory, File
    }
    /// <summary>
    /// Back/forward history: _current points at the entry now shown and is -1 while the list is
    /// empty.
    /// </summary>
    public class Navigation<T>
    {
        protected List<T> _list = new List<T>();
        protected int _current = -1;

        public void Clear()
        {
            _list.Clear();
            _current = -1;
        }

        /// <summary>
        /// Data equal to the current entry is ignored; otherwise every forward entry is dropped and
        /// the data appended. Example: [A,B,C] with current 1; Add(D) removes C and gives [A,B,D]
        /// with current 2, while Add(B) at that earlier state would have changed nothing.
        /// </summary>
        public void Add(T data)
        {
            if(_list.Count == 0)
            {
                _list.Add(data);
                _current = 0;
            }
            else if(!data.Equals(_list[_current]))
            {
                _current++;

                _list.RemoveRange(_current, _list.Count - _current);
                _list.Insert(_current, data);
            }
        }

        public bool CheckNext()
        {
            return _current < _list.Count - 1;
        }

        public bool CheckPrev()
        {
            return _current > 0;
        }

        /// <summary>
        /// No bounds check here; the next and prev buttons get IsEnabled from CheckNext and
        /// CheckPrev after a successful listing.
        /// </summary>
        public T MoveNext()
        {
            _current++;
            return _list[_current];
        }

        public T MovePrev()
        {
            _current--;
            return _list[_current];
        }
    }
    [System.Serializable]
    public class FileDescription
    {
        public string path;
        public string name;
        public int fileType;

        /// <summary>
        /// The name is the last path segment; a drive root such as C:\ has none, so the whole path
        /// is used as the name.
        /// </summary>
        public FileDescription(string path, int fileType)
        {
            this.path = path;
            name = Path.GetFileName(path);//분리된 파일명
            if (name == string.Empty)
                name = path;
            this.fileType = fileType;
        }

        public FileDescription(string path, string name, int fileType)
        {
            this.path = path;
            this.name = name;
            this.fileType = fileType;
        }
    }
    #endregion

    /// <summary>
    /// Pseudo-entry at the top of a listing; _LoadFileList turns it into the parent of
    /// CurrentDirectory.
    /// </summary>
    public const string ParentDir = "..";
    

    #region 필드 변수
    public UIList3 driveList;
    public UIList3 fileList;
    public UILabel pathLabel;
    public UITextEditor textEditor;
    public UICommonButton prev;
    public UICommonButton next;

    private FileDescription[] _drives;
    /// <summary>
    /// Raised around Pick calls made by this class so the onPick handlers don't reload the file
    /// list.
    /// </summary>
    private bool _ignorePickEvent;

    /// <summary>
    /// Used in parallel with _fileIcons, the icon for extension i being _fileIcons[i]; entries are
    /// matched against a lower-cased path, so an entry with capitals never matches.
    /// </summary>
    private string[] _fileEndsWith = new string[] { ".mtnx", ".mtn" };
    private string[] _fileIcons = new string[] { "Icon_mtnx", "Icon_mtn" };
    /// <summary>
    /// True after a matching file was picked, false after a folder was listed; read through
    /// FileOrDirectory.
    /// </summary>
    private bool _fileOrDirectory;
    public string driveIcon = "Icon_HDD";
    public string directoryIcon = "Icon_Folder";

    private Navigation<string> _navigation = new Navigation<string>();
    #endregion

    #region 프로퍼티
    public bool SaveOrOpen { get; private set; }                      // Save is True
    public string CurrentOpenPath { get; set; }     // Full path
    /// <summary>
    /// Example: CurrentDirectory D:\Work and editor text scene give D:\Work\scene.mtnx with the
    /// default extensions.
    /// </summary>
    public string CurrentSavePath { get { return Path.Combine(CurrentDirectory, textEditor.Text + _fileEndsWith[0]); } }          // Full path
    public string CurrentDirectory { get; set; }    // Full path without filename, always directory path
    /// <summary>
    /// Read by Open to decide whether that reload joins the history, then cleared.
    /// </summary>
    public bool DoCachedDirectory { get; set; }

    private FileDescription[] _files = new FileDescription[0];
    #endregion

    protected override void Awake()
    {
        base.Awake();

        if(Application.isPlaying)
        {
            InitializeMultiFileDialog();
        }
    }

    /// <summary>
    /// Outside the editor the default directory is created if missing, and a stored path that is
    /// neither a file nor a folder falls back to it; the first listing is cached, so the start
    /// folder becomes the first history entry.
    /// </summary>
    public void InitializeMultiFileDialog()
    {
        // Create default directory, first time
        if (!Application.isEditor && !Directory.Exists(RPlusPath.DefaultDirectory))
        {
            Directory.CreateDirectory(RPlusPath.DefaultDirectory);
        }

        // Restore last path (없으면 기본값으로)
        string lastPath = Configuration.GetValue("dialogPathKey");
        if (!File.Exists(lastPath) && !Directory.Exists(lastPath))
        {
            lastPath = RPlusPath.DefaultDirectory;
        }

        Debug.Log("[Initialize @] File Window StartPath : " + lastPath);

        // use drop-box, some buttons 
        _RegisterEvent();

        _LoadDriveList(lastPath);
        _LoadFileList(lastPath, true);
    }

    public override void Open()
    {
        if(Application.isPlaying)
        {
            // Relists CurrentDirectory on each open; clearing the flag means only the open right
            // after it was set adds a history entry.
            _LoadFileList(CurrentDirectory, DoCachedDirectory);
            DoCachedDirectory = false;
        }
        base.Open();
    }

    public override void Close()
    {
        base.Close();
    }

    protected void _RegisterEvent()
    {
        // Picks from either list reload with caching, so a visited folder joins the history; picks
        // made by this class are skipped through _ignorePickEvent.
        driveList.onPick = delegate(UIItemBase item) {
            if(_ignorePickEvent) return;

            if (driveList.PickedItems.Count == 0) return;

            UIItemBase pickedItem = driveList.PickedItem;

            _LoadFileList(pickedItem.GetData<string>((int)FileItem.Path), true);
        };

        fileList.onPick = delegate(UIItemBase item) {
            if(_ignorePickEvent) return;

            if (fileList.PickedItems.Count == 0) return;

            UIItemBase pickedItem = fileList.PickedItem;
            _LoadFileList(pickedItem.GetData<string>((int)FileItem.Path), true);
        };

        // History moves pass cached false, so stepping back or forward leaves the recorded entries
        // as they are.
        prev.onClick = delegate() {
            _LoadFileList(_navigation.MovePrev(), false);
        };

        next.onClick = delegate() {
            _LoadFileList(_navigation.MoveNext(), false);
        };
    }

    protected void _LoadDriveList(string path)
    {
        // make drive data
        string[] asDriveNames = RPlusPath.DriveNames;
        string[] asDrives = RPlusPath.Drives;
        FileDescription[] drives = new FileDescription[asDrives.Length];

        // Ends as the last drive whose root prefixes path, or 0 when none does. Example: drives
        // C:\ and D:\ with path D:\Work give offset 1.
        int offset = 0;
        for(int i = 0 ; i < asDrives.Length ; i++)
        {
            if(path.StartsWith(asDrives[i]))
            {
                offset = i;//매칭되는 드라이브 인덱스 저장
            }

            drives[i] = new FileDescription(asDrives[i], asDriveNames[i], (int)FileType.Drive);
        }

        _drives = drives;
        _RedrawDriveUI();

        _ignorePickEvent = true;
        driveList.Pick(offset, SelectedState.Selected1);
        _ignorePickEvent = false;
    }

    protected void _LoadFileList(string path, bool cached = true)
    {
        string oldPath = this.CurrentDirectory;
        // ".." comes from the parent row at the top of a listing.
        if (path.Equals(ParentDir))
        {
            path = Directory.GetParent(CurrentDirectory).FullName;
        }

        if (!Directory.Exists(path))
        {
            // A rooted path with no directory name above it, a missing drive root, resets the
            // view to the application root with an empty list.
            if(Path.IsPathRooted(path) && Path.GetDirectoryName(path) == null)
            {
                Debug.LogWarning("!! : " + path);
                _files = new FileDescription[0];
                path = RPlusPath.AppRoot;
                CurrentDirectory = path;
            }
            else
            {
                // A missing non-root path, such as a file, makes its parent folder current while
                // path itself is kept as CurrentOpenPath.
                DirectoryInfo info = Directory.GetParent(path);
                CurrentDirectory = info.FullName;
            }
        }
        else
        {
            CurrentDirectory = path;
        }

        CurrentOpenPath = path;
        List<FileDescription> fileList = new List<FileDescription>();

        if (Directory.Exists(path))
        {
            try
            {
                // Only a folder with a parent gets the ".." row, so a drive root has none.
                if (Directory.GetParent(path) != null)
                    fileList.Add(new FileDescription(ParentDir, (int)FileType.Directory));

                string[] directories = Directory.GetDirectories(path);
                string[] files = Directory.GetFiles(path);
                // Folders come before files, each group sorted by full path.
                System.Array.Sort(directories);
                System.Array.Sort(files);

                foreach (var item in directories)
                {
                    FileAttributes attr = File.GetAttributes(item);
                    // System, hidden and not-content-indexed folders are left out of the listing.
                    if ((attr & FileAttributes.System) == FileAttributes.System ||
                        (attr & FileAttributes.Hidden) == FileAttributes.Hidden ||
                        (attr & FileAttributes.NotContentIndexed) == FileAttributes.NotContentIndexed)
                    {
                        // 무시 목록
                        continue;
                    }
                    fileList.Add(new FileDescription(item, (int)FileType.Directory));
                }

                foreach (var item in files)
                {
                    int extIndex;
                    // Only files ending in one of _fileEndsWith are listed; every other file is
                    // skipped.
                    if (_CheckFileExtension(item, out extIndex))
                    {
                        //프로젝트 파일들 매칭시켜줌
                        fileList.Add(new FileDescription(item, (int)FileType.File + extIndex));
                    }
                }

                _files = fileList.ToArray();//읽어들인 파일 펼쳐서 표시
                _UpdateCurrentDirectoryUI(CurrentDirectory);

                // Navigation.Add ignores a repeat of the current folder, so reloading the same
                // folder adds no entry.
                if (cached)
                {
                    _navigation.Add(CurrentDirectory);
                }

                next.IsEnabled = _navigation.CheckNext();
                prev.IsEnabled = _navigation.CheckPrev();
            }
            catch (System.Exception err)
            {
                // Any failure while listing is reported as missing permission and both paths roll
                // back to the previous folder; _files is assigned only after both enumerations
                // succeed, so a failure there leaves the previous entries for the redraw below.
                GUIMainBase.Log(GUIMainBase.LogType.Error, SingletonBase<Localization>.Instance.Get("You do not have permission to access.") + "\n" + CurrentOpenPath);
                Debug.Log(err + ":" +CurrentOpenPath);

                CurrentOpenPath = oldPath;
                CurrentDirectory = oldPath;
            }

            textEditor.SetText(string.Empty);//폴더에 접근하는 상황이니까 여기에서 지워준다
            _RedrawFileUI();
            _fileOrDirectory = false;
        }
        else//파일이라면 텍스트 박스에 주입
        {
            int extIndex;
            // Example: scene.MTNX matches index 0, and dropping its 5 extension characters puts
            // scene into the editor.
            if (_CheckFileExtension(CurrentOpenPath, out extIndex))
            {
                string saveFile = Path.GetFileName(CurrentOpenPath);
                int extLen = (_fileEndsWith[extIndex]).Length;
                saveFile = saveFile.Substring(0, saveFile.Length - extLen);
                textEditor.SetText(RPlusPath.ReEncode(saveFile));
                _fileOrDirectory = true;
            }
        }
    }

    protected void _UpdateCurrentDirectoryUI(string path)
    {
        // Selects the first drive whose path prefixes the folder, with pick events suppressed,
        // then shows the folder with backslashes replaced.
        string[] ids = driveList.GetColumns<string>((int)FileItem.Path);

        for (int i = 0; i < ids.Length; i++)
        {
            if(path.StartsWith(ids[i]))//여기서 드라이브 항목과 매칭!
            {
                _ignorePickEvent = true;
                driveList.Pick(i, SelectedState.Selected1);
                _ignorePickEvent = false;
                break;
            }
        }
        
        pathLabel.text = RPlusPath.ReEncode(RPlusPath.ReplaceBackslash(path));
    }

    protected void _RedrawDriveUI()
    {
        driveList.Clear();

        for (int i = 0; i < _drives.Length; i++)
        {
            // One attribute slot per FileItem column; each row is added, then bound by its index,
            // and UpdateItems(0) refreshes the list after all rows are in.
            DataListItem itemData = new DataListItem((int)FileItem.Count);
            itemData.attributes[(int)FileItem.Icon] = _GetIcon(_drives[i].fileType);
            itemData.attributes[(int)FileItem.Name] = _drives[i].name; 
            itemData.attributes[(int)FileItem.Path] = _drives[i].path;

            driveList.AddItem();
            driveList.Bind(i, itemData);
        }

        driveList.UpdateItems(0);
    }

    protected void _RedrawFileUI()
    {
        fileList.Clear();

        for (int i = 0; i < _files.Length; i++)
        {
            DataListItem itemData = new DataListItem((int)FileItem.Count);
            itemData.attributes[(int)FileItem.Icon] = _GetIcon(_files[i].fileType);
            // Unlike drive names, file names pass through ReEncode for display, while the Path
            // column keeps the raw path used for loading.
            itemData.attributes[(int)FileItem.Name] = RPlusPath.ReEncode(_files[i].name);
            itemData.attributes[(int)FileItem.Path] = _files[i].path;

            fileList.AddItem();
            fileList.Bind(i, itemData);
        }

        fileList.UpdateItems(0);
    }

    protected string _GetIcon(int fileType)
    {
        switch (fileType)
        {
            case (int)FileType.Drive:
                return driveIcon;
            case (int)FileType.Directory:
                return directoryIcon;
            default:
                // A file type maps back to its extension index; example: type 3 minus 2 selects
                // _fileIcons[1].
                return _fileIcons[fileType - (int)FileType.File];
        }
    }

    protected bool _CheckFileExtension(string file, out int extension)
    {
        // Gives the index of the first matching extension, or false with -1; only the file name is
        // lower-cased before comparing.
        extension = -1;
        string fileLowerCase = file.ToLower();
        for (int i = 0; i < _fileEndsWith.Length; i++)
        {
            if (fileLowerCase.EndsWith(_fileEndsWith[i]))
            {
                extension = i;
                return true;
            }
        }

        return false;
    }

    //=====================================================
    // IFileWindow
    //=====================================================
    public void SetFileEndsWith(string[] fileEndsWith)
    {
        // _GetIcon uses the same indexes into _fileIcons, so the two arrays are read in parallel.
        _fileEndsWith = fileEndsWith;
    }

    public void SetFileIcons(string[] fileIcons)
    {
        _fileIcons = fileIcons;
    }

    /// <summary>
    /// Save mode lets the name be typed; open mode disables the editor, so its text comes only from
    /// picking a file.
    /// </summary>
    public void SetSaveOrOpen(bool saveOrOpen)
    {
        SaveOrOpen = saveOrOpen;

        if (SaveOrOpen)
        {
            titleText.text = SingletonBase<Localization>.Instance.Get("Save As");
            textEditor.IsEnable = true;
        }
        else
        {
            titleText.text = SingletonBase<Localization>.Instance.Get("Open Project");
            textEditor.IsEnable = false;
        }
    }

    public void SetCancelAction(System.Action action)
    {
        onCancel = action;
    }

    public void SetOkAction(System.Action action)
    {
        onOK = action;
    }

    /// <summary>
    /// Name without extension; CurrentSavePath adds the first extension to it.
    /// </summary>
    public string CurrentSaveName
    {
        get { return textEditor.Text; }
        set { textEditor.SetText(value); }
    }

    public bool FileOrDirectory
    {
        get { return _fileOrDirectory; }
    }
    //=====================================================
}
