/*
 * Loads design XML text assets from a Resources folder and caches each design's name and embedded
 * thumbnail in parallel arrays, so GetImage can look up a thumbnail by name. Setting refreshAssets
 * triggers one reload on the next OnUpdate, and ExecuteInEditMode lets that happen in edit mode
 * too. After a reload, names[i] and textures[i] come from the same asset. Two XML layouts are
 * accepted: a Robot/General one and a DesignRoot one.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using System;
using System.IO;
using System.Xml;

[ExecuteInEditMode]
public class DGNDataHelper : SingletonBase<DGNDataHelper>
{
	/// <summary>
	/// Inspector trigger that is reset to false before loading, so the reload runs once each time
	/// it is set.
	/// </summary>
	public bool refreshAssets = false;
	public string path;
	[SerializeField]
	TextAsset[] assets;

	public string[] names;
	public Texture2D[] textures;

	protected override void OnAwake()
	{
		base.OnAwake();

	}

	protected override void OnStart()
	{
		base.OnStart();
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();

		if (refreshAssets)
		{
			refreshAssets = false;

			// Loads every TextAsset under path, and both arrays are rebuilt at that length, so an
			// empty folder leaves them empty.
			var res = Resources.LoadAll(path, typeof(TextAsset));
			this.assets = new TextAsset[res.Length];
			for (int i = 0; i < res.Length; i++)
			{
				this.assets[i] = (TextAsset)res[i];
			}

			this.names = new string[this.assets.Length];
			this.textures = new Texture2D[this.assets.Length];

			for (int i = 0; i < this.assets.Length; i++)
			{
				var xml = LoadXml(this.assets[i]);
				this.names[i] = LoadName(xml);
				this.textures[i] = LoadImage(xml);
			}
			this.assets = null;
		}
	}

	IEnumerator _Load()
	{
		int i = 0;
		while (i < this.assets.Length)
		{
			var xml = LoadXml(this.assets[i]);
			this.names[i] = LoadName(xml);
			this.textures[i] = LoadImage(xml);

			yield return new WaitForSeconds(0.1f);
			++i;
		}
	}

	public Texture2D LoadImage(string key)
	{
		for (int i = 0; i < this.assets.Length; i++)
		{
			var xml = LoadXml(this.assets[i]);
			if (LoadName(xml) == key)
			{
				return LoadImage(xml);
			}
		}

		return null;
	}
	public static XmlDocument LoadXml(TextAsset asset)
	{
		if (asset == null)
			return null;

		var xmlDoc = new XmlDocument();
		try
		{
			var mem = new StringReader(asset.text);
			xmlDoc.Load(XmlReader.Create(mem));

			return xmlDoc;
		}
		catch (Exception ex)
		{
			Debug.Log(ex.Message);
		}

		return null;
	}

	public static string LoadName(XmlDocument xmldoc)
	{
		var xmlElement = xmldoc.SelectSingleNode("/Robot/General") as XmlElement;
		if (xmlElement == null)
		{
			xmlElement = xmldoc.SelectSingleNode("/DesignRoot") as XmlElement;
		}

		// Expects the chosen element to carry a name attribute.
		return xmlElement.Attributes["name"].Value;
	}

	public static Texture2D LoadImage(XmlDocument xmldoc)
	{
		var xmlElement = xmldoc.SelectSingleNode("/Robot/General/Image") as XmlElement;
		if (xmlElement == null)
		{
			xmlElement = xmldoc.SelectSingleNode("/DesignRoot/image") as XmlElement;
		}

		// The element text is base64 image data; when LoadImage succeeds, the decoded image's own
		// size replaces the 160x160 placeholder.
		if (xmlElement != null && xmlElement.InnerXml != null)
		{
			var imageBytes = Convert.FromBase64String(xmlElement.InnerXml);
			var tex = new Texture2D(160, 160, TextureFormat.ARGB32, false);
			tex.LoadImage(imageBytes);
			return tex;
		}

		return null;
	}

	public Texture2D GetImage(string key)
	{
		// Exact, case-sensitive match; with duplicate names the first index wins, and that same
		// index is read from textures.
		int index = Array.IndexOf(this.names, key);
		if (index < 0)
			return null;

		return this.textures[index];
	}
}
