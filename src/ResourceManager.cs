/*
 * Loads textures from files under _rootPath into a key-to-texture table, starting one load per
 * frame. Awake calls StartTableUpdate, and each OnUpdate then starts the download for the next
 * ResourcePath until all have been started. Each download coroutine adds or replaces its key when
 * the file read succeeds. Once the table holds as many entries as there are paths, the non-null
 * textures are copied once into the serialized _textures list. A failed load only logs a warning,
 * so the counts may never match and that list stays empty.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System;

public class ResourceManager : SingletonBase<ResourceManager>
{
    [Serializable]
    public class ResourcePath
    {
        public string key;
        public string path;
    }

    [SerializeField]
    private string _rootPath = string.Empty;

    [SerializeField]
    private List<ResourcePath> _texturePathes = new List<ResourcePath>();

    [SerializeField]
    private List<Texture2D> _textures;

    private Dictionary<string, Texture2D> _textureTable = new Dictionary<string, Texture2D>();

    private int _updateIndex;
    private bool _startedTableUpdate;
    private bool _doneViewUpdate;

    #region MonoBehaviour functions
    protected override void OnAwake()
    {
        base.OnAwake();

        StartTableUpdate();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (_startedTableUpdate)
        {
            _UpdateTable();
        }

        // Also true with zero paths, which gives an empty list.
        if (_textureTable.Count == _texturePathes.Count)
        {
            _UpdateView();
        }
    }
    #endregion

    #region methods
    public bool IsContainsKey(string key)
    {
        return _textureTable.ContainsKey(key);
    }

    public Texture2D GetTexture(string key)
    {
        // Throws KeyNotFoundException for a key that has not loaded yet; check IsContainsKey
        // first.
        return _textureTable[key];
    }

    public void StartTableUpdate()
    {
        // Restarting clears the list but keeps the table, so a reload replaces entries by key.
        _textures.Clear();

        _updateIndex = 0;
        _doneViewUpdate = false;

        _startedTableUpdate = true;
    }
    #endregion

    private void _StopTableUpdating()
    {
        _startedTableUpdate = false;
    }

    private void _UpdateView()
    {
        if (_doneViewUpdate)
        {
            return;
        }

        foreach (KeyValuePair<string, Texture2D> pair in _textureTable)
        {
            if (pair.Value != null)
            {
                _textures.Add(pair.Value);
            }
        }

        _doneViewUpdate = true;
    }

    private void _UpdateTable()
    {
        if (_updateIndex < _texturePathes.Count)
        {
            // Each call only starts a coroutine, so several downloads can be in flight at once and
            // finish in any order.
            _LoadTexture(_texturePathes[_updateIndex]);

            _updateIndex++;
        }
        else
        {
            _StopTableUpdating();
        }
    }

    private void _LoadTexture(ResourcePath texturePath)
    {
        // parallel working code
        StartCoroutine(_AsynchronousDownload(texturePath));
    }

    private IEnumerator _AsynchronousDownload(ResourcePath texturePath)
    {
        string fullPath = Path.Combine(_rootPath, texturePath.path);

        WWW www = new WWW("file://" + fullPath);

        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            _AddOrUpdate(texturePath, www.texture);
        }
        else
        {
            Debug.LogWarning(www.error);
        }
    }

    private void _AddOrUpdate(ResourcePath texturePath, Texture2D loadedTexture)
    {
        // Duplicate keys in _texturePathes share one entry, with the last download to finish
        // winning, and the table count then stays below the path count.
        if (_textureTable.ContainsKey(texturePath.key))
        {
            _textureTable[texturePath.key] = loadedTexture;
        }
        else
        {
            _textureTable.Add(texturePath.key, loadedTexture);
        }
    }
}
