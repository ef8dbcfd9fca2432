/*
 * Describes a cable object in XML: its identity strings, an image, a mesh and a material, and
 * child Port objects with local poses. Save writes the current state to a file. The Load overloads
 * read from the xml asset or a file and rebuild everything, including the ports. The Change
 * overloads update only identity, image and material, and keep the existing ports and mesh. Both
 * paths end in Refresh, which renames the GameObject and pushes the mesh and material into the
 * attached filter, collider and renderer. The static helpers parse an asset for display without
 * touching any instance.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Xml;


[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class Cable : BaseComponent
{
	public string                         pair;
	public Texture2D                      image;
	public Mesh                           mesh;
	public Material                       material;
	public TextAsset                      xml;
	/// <summary>
	/// Filled only by RefreshChilds and Load, and holds the Port components of the cable's
	/// children.
	/// </summary>
	[HideInInspector] public ArrayList    ports;
	
	private Vector3 _depth = Vector3.zero;
	
	
	
	//<++++++++++++++++++++++++++++++++++++++++++++++>//
	// methods                                        //
	//<++++++++++++++++++++++++++++++++++++++++++++++>//
	
	private void Awake()
	{
		Refresh();
		RefreshChilds();
	}
	
	//<----------------------------------------------> Ports
	
	public void RefreshChilds()
	{
		if(ports == null) ports = new ArrayList();
		ports.Clear();
		
		// Only direct children are scanned, so ports nested deeper are not collected.
		foreach(Transform child in transform)
		{
			Port _port = child.GetComponent<Port>();
			if(_port != null)
			{
				ports.Add(_port);
			}
		}
	}
	
	public void DestroyChilds()
	{
		// Rescans first so that ports added since the last scan are destroyed too.
		// DestroyImmediate removes them at once, even outside play mode.
		RefreshChilds();
		foreach(Port port in ports)
		{
			DestroyImmediate(port.gameObject);
		}
		ports.Clear();
	}
	
	//<----------------------------------------------> Save
	
	public void Save(string file)
	{
		if(file == null) return;
		if(file.Length == 0) return;
		
		// Rescans so that the saved Ports list matches the current children.
		RefreshChilds();
		
		//--------------------------------------------> File.Save
		
		XmlDocument xmldoc = new XmlDocument();
		
		XmlDeclaration xmldecl = xmldoc.CreateXmlDeclaration("1.0", null, null);
		xmldecl.Encoding   = "UTF-8";
		xmldecl.Standalone = "yes";
		

		xmldoc.AppendChild(xmldecl);
		
		XmlAttribute attr;
		
		XmlElement cableElem = xmldoc.CreateElement("Cable");
		attr = xmldoc.CreateAttribute("key");
		attr.Value = key;
		cableElem.Attributes.Append(attr);
		attr = xmldoc.CreateAttribute("pair");
		attr.Value = pair;
		cableElem.Attributes.Append(attr);
		attr = xmldoc.CreateAttribute("name");
		attr.Value = name;
		cableElem.Attributes.Append(attr);
		attr = xmldoc.CreateAttribute("series");
		attr.Value = series;
		cableElem.Attributes.Append(attr);
		attr = xmldoc.CreateAttribute("author");
		attr.Value = author;
		cableElem.Attributes.Append(attr);
		attr = xmldoc.CreateAttribute("image");
		// image, mesh and material must be assigned, because their names are read without checks.
		// Load later resolves these names under Resources.
		attr.Value = image.name;
		cableElem.Attributes.Append(attr);
		
		XmlElement renderElem = xmldoc.CreateElement("Render");
		attr = xmldoc.CreateAttribute("mesh");
		attr.Value = mesh.name;
		renderElem.Attributes.Append(attr);
		attr = xmldoc.CreateAttribute("material");
		attr.Value = material.name;
		renderElem.Attributes.Append(attr);
		cableElem.AppendChild(renderElem);
		
		XmlElement portsElem = xmldoc.CreateElement("Ports");
		foreach(Port port in ports)
		{
			XmlElement portElem = xmldoc.CreateElement("Port");
			attr = xmldoc.CreateAttribute("key");
			attr.Value = port.key;
			portElem.Attributes.Append(attr);
			attr = xmldoc.CreateAttribute("name");
			attr.Value = port.name;
			portElem.Attributes.Append(attr);
			attr = xmldoc.CreateAttribute("p");
			// Poses are stored relative to the cable, so Load can re-parent each port and restore
			// them as local values.
			attr.Value = Common.VectorToString(port.CachedTransform.localPosition);
			portElem.Attributes.Append(attr);
			attr = xmldoc.CreateAttribute("q");
			attr.Value = Common.QuaternionToString(port.CachedTransform.localRotation);
			portElem.Attributes.Append(attr);
			
			portsElem.AppendChild(portElem);
		}
		cableElem.AppendChild(portsElem);
		
		xmldoc.AppendChild(cableElem);
		
		xmldoc.Save(file);
	}
	
	//<----------------------------------------------> Load
	
	public void Load(LoadOption option)
	{
		if(xml == null) return;
		
		XmlDocument xmldoc = new XmlDocument();
		try
		{
			// Any parse or missing-attribute error inside Load(XmlDocument) is caught here and
			// only logged. Ports already destroyed before the error stay gone.
			StringReader stringReader = new StringReader(xml.text);
			xmldoc.Load(XmlReader.Create(stringReader));
			Load(xmldoc, option);
		}
		catch(Exception exp) {
			Debug.LogError("Failed to load from asset!");
			
			Debug.LogError(exp.Message);
		}
	}
	
	public void Load(string file, LoadOption option)
	{
		if(file == null) return;
		if(file.Length == 0) return;
		
		//--------------------------------------------> File.Load
		
		XmlDocument xmldoc = new XmlDocument();
		// With no resolver, external entities and DTDs referenced by the file are not fetched.
		xmldoc.XmlResolver = null;
		try
		{
			xmldoc.Load(file);
			Load(xmldoc, option);
			// Clearing xml after a successful file load makes later asset-based Load or Change
			// calls return early, so the asset cannot overwrite the file's state.
			xml = null;
		}
		catch(Exception exp) {
			Debug.LogError(exp.Message);
		}
	}
	
	public void Load(XmlDocument xmldoc, LoadOption option)
	{
		// Existing ports are destroyed, and are rebuilt from the Ports element below.
		DestroyChilds();

		XmlElement cableElem = (XmlElement)xmldoc.SelectSingleNode("/Cable");
		// Every attribute read here must exist. A missing one throws a NullReferenceException,
		// which only the wrapping overloads catch.
		key = cableElem.Attributes["key"].Value;
		pair = cableElem.Attributes["pair"].Value;
		name = cableElem.Attributes["name"].Value;
		series = cableElem.Attributes["series"].Value;
		author = cableElem.Attributes["author"].Value;
		
		string imageName = cableElem.Attributes["image"].Value;
		// An empty name keeps the current texture. A name with no matching resource sets the
		// texture to null.
		if(imageName.Length > 0)
			image = (Texture2D)Resources.Load("Texture/" + imageName, typeof(Texture2D));

		XmlElement renderElem = (XmlElement)xmldoc.SelectSingleNode("/Cable/Render");
		string meshName = renderElem.Attributes["mesh"].Value;
		if(meshName.Length > 0)
			mesh = (Mesh)Resources.Load("Mesh/" + meshName, typeof(Mesh));
		string matName = renderElem.Attributes["material"].Value;
		if(matName.Length > 0)
			material = (Material)Resources.Load("Material/" + matName, typeof(Material));
		
		// Each port is a new instance of the prefab its key names, placed in this cable's local
		// space as Save wrote it.
		foreach(XmlElement portElem in xmldoc.SelectNodes("/Cable/Ports/Port"))
		{
			// The prefab path is Prefab/Port/ plus the port's key, so each saved key must match a
			// prefab name.
			GameObject go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefab/Port/" + portElem.Attributes["key"].Value, typeof(GameObject)));
			Port port = go.GetComponent<Port>();
			port.owner = gameObject;
			port.name = portElem.Attributes["name"].Value;
			// ports is not null here, because DestroyChilds called RefreshChilds.
			ports.Add(port);
			port.CachedTransform.parent = CachedTransform;
			port.CachedTransform.localPosition = Common.StringToVector(portElem.Attributes["p"].Value);
			port.CachedTransform.localRotation = Common.StringToQuaternion(portElem.Attributes["q"].Value);
		}
		
		// Applies the newly loaded mesh and material and renames the GameObject to match the new
		// key.
		Refresh();
	}
	
	
	public void Refresh()
	{
		// Example: key "A" and guid 3 give the name "A[3]".
		gameObject.name = string.Format("{0}[{1:d}]", key, guid);
		
		if(mesh != null)
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			filter.sharedMesh = mesh;
			// The collider is optional; when one is present, its mesh is kept in step with the
			// filter.
			MeshCollider collider = GetComponent<MeshCollider>();
			if(collider != null)
			{
				collider.sharedMesh = mesh;
			}
		}
		if(material != null)
		{
			MeshRenderer render = GetComponent<MeshRenderer>();
			render.sharedMaterial = material;
		}
	}
	
	//<----------------------------------------------> Change 
	
	public void Change(LoadOption option)
	{
		if(xml == null) return;
		
		XmlDocument xmldoc = new XmlDocument();
		try
		{
			StringReader stringReader = new StringReader(xml.text);
			xmldoc.Load(XmlReader.Create(stringReader));
			Change(xmldoc, option);
		}
		catch(Exception exp) {
			Debug.LogError("Failed to load from asset!");
			
			Debug.LogError(exp.Message);
		}
	}
	
	public void Change(string file, LoadOption option)
	{
		if(file == null) return;
		if(file.Length == 0) return;
		
		//--------------------------------------------> File.Load
		
		XmlDocument xmldoc = new XmlDocument();
		xmldoc.XmlResolver = null;
		try
		{
			xmldoc.Load(file);
			Change(xmldoc, option);
			// Like the file Load, this clears xml so the asset is not reapplied over the file.
			xml = null;
		}
		catch(Exception exp) {
			Debug.LogError(exp.Message);
		}
	}
	
	public void Change(XmlDocument xmldoc, LoadOption option)
	{
		XmlElement cableElem = (XmlElement)xmldoc.SelectSingleNode("/Cable");
		key = cableElem.Attributes["key"].Value;
		pair = cableElem.Attributes["pair"].Value;
		name = cableElem.Attributes["name"].Value;
		series = cableElem.Attributes["series"].Value;
		author = cableElem.Attributes["author"].Value;
		
		string imageName = cableElem.Attributes["image"].Value;
		if(imageName.Length > 0)
			image = (Texture2D)Resources.Load("Texture/" + imageName, typeof(Texture2D));

		XmlElement renderElem = (XmlElement)xmldoc.SelectSingleNode("/Cable/Render");
		// The Render element must still be present, even though its mesh attribute is not read
		// here.
		string matName = renderElem.Attributes["material"].Value;
		if(matName.Length > 0)
			material = (Material)Resources.Load("Material/" + matName, typeof(Material));
		
		Refresh();
	}
	
	//<----------------------------------------------> set/get
	
	public Vector3 Depth
	{
		// Normalized on set, so a zero vector stays zero and any other vector becomes unit length.
		set { _depth = value.normalized; }
		get { return _depth; }
	}

	//<----------------------------------------------> GUIContent
	
	public static GUIContent GUIContentsFromAsset(TextAsset xml)
	{
		if(xml == null) return null;
		
		XmlDocument xmldoc = new XmlDocument();
		try
		{
			StringReader stringReader = new StringReader(xml.text);
			xmldoc.Load(XmlReader.Create(stringReader));
			
			XmlElement cableElem = (XmlElement)xmldoc.SelectSingleNode("/Cable");
			
			GUIContent content = new GUIContent();
			content.text    = cableElem.Attributes["name"].Value;
			// The series attribute becomes the tooltip.
			content.tooltip = cableElem.Attributes["series"].Value;
			
			string imageName = cableElem.Attributes["image"].Value;
			if(imageName.Length > 0)
				content.image = (Texture2D)Resources.Load("Texture/" + imageName, typeof(Texture2D));
			
			return content;
		}
		catch(Exception) {
			// Any failure, including a missing attribute, yields null, the same as a null asset.
			return null;
		}
	}
	
	//<----------------------------------------------> Convenient functions
	
	public static string MeshFromAsset(TextAsset xml)
	{
		if(xml == null) return null;
		
		XmlDocument xmldoc = new XmlDocument();
		try
		{
			StringReader stringReader = new StringReader(xml.text);
			xmldoc.Load(XmlReader.Create(stringReader));
			
			XmlElement renderElem = (XmlElement)xmldoc.SelectSingleNode("/Cable/Render");
			string mesh = renderElem.Attributes["mesh"].Value;
			return mesh;
		}
		catch(Exception) {
			// A failure returns an empty string, while a null asset returns null.
			return string.Empty;
		}
	}

	public static bool UseFromAsset(TextAsset xml)
	{
		if(xml == null) return false;
		
		XmlDocument xmldoc = new XmlDocument();
		try
		{
			StringReader stringReader = new StringReader(xml.text);
			xmldoc.Load(XmlReader.Create(stringReader));

			XmlElement cableElem = (XmlElement)xmldoc.SelectSingleNode("/Cable");
			// A missing use attribute throws inside the try and ends as false. bool.Parse accepts
			// true or false in any letter case, and any other text also yields false.
			string used = cableElem.Attributes["use"].Value;
			if(string.IsNullOrEmpty(used)) return false;
			return bool.Parse(used);
		}
		catch(Exception) {
			return false;
		}
	}
}
