/*
 * Builds a mesh object from an XML description and writes it back out. Save emits a Fixer root
 * with key, name, series, author and image attributes, a Render element naming the mesh and
 * material, and a Holes list of child Hole poses. The Load overloads parse a TextAsset or a file,
 * destroy the existing Hole children, read the attributes, fetch assets through Resources and
 * recreate the holes. Change reapplies only the metadata, image and material, and keeps the mesh
 * and the holes. Both paths end in Refresh, which pushes the mesh and material onto the
 * MeshFilter, the MeshRenderer and any MeshCollider.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System.Xml;
using System;
using System.Collections;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]

public class Fixer : BaseComponent
{
    public Texture2D	image;
    public Mesh			mesh;
    public Material		material;
    public TextAsset	xml;
    public ArrayList	attachBos;

    [HideInInspector]
    public ArrayList	holes;
    
    /// <summary>
    /// Kept as a unit vector by the Depth setter and starts at zero.
    /// </summary>
    Vector3 _depth = Vector3.zero;

    public Vector3 Depth{
        get { return _depth; }
        // Only direction is kept: (0,0,5) is stored as (0,0,1), and a zero vector stays zero.
        set { _depth = value.normalized; }
    }

    /// <summary>
    /// The list is allocated before anything else, and holes are gathered from children already
    /// placed in the scene.
    /// </summary>
    void Awake() {
        attachBos = new ArrayList();
        Refresh();
        RefreshChilds();
    }

    /// <summary>
    /// holes is public and serialized, so it may arrive filled from a saved scene. It is rebuilt
    /// from direct children only, because iterating a Transform skips grandchildren, and children
    /// without a Hole are ignored.
    /// </summary>
    public void RefreshChilds() {
        if (holes == null) {
            holes = new ArrayList();
        }

        holes.Clear();

        foreach (Transform child in transform) {
            Hole hole = child.GetComponent<Hole>();
            if (hole != null) {
                holes.Add(hole);
            }
        }
    }

    public void DestroyChilds() {
        // Rescanning first catches Hole children added since the last scan. DestroyImmediate
        // removes them at once, so Load can add new holes in the same call without the old ones
        // still being children.
        RefreshChilds();

        foreach (Hole hole in holes) {
            GameObject.DestroyImmediate(hole.gameObject);
        }

        holes.Clear();
    }

    public void Save(string file) {
        if (file == null) {
            return;
        }
        if (file.Length == 0) {
            return;
        }
        // Rescan so the written Holes list matches the current children.
        RefreshChilds();

        XmlDocument xmldoc = new XmlDocument();
        XmlDeclaration xmldecl;
        xmldecl = xmldoc.CreateXmlDeclaration("1.0",null,null);
		xmldecl.Encoding="UTF-8";
        xmldecl.Standalone="yes";
        xmldoc.AppendChild(xmldecl);

        XmlAttribute attr = null;
        XmlElement elm = xmldoc.CreateElement("Fixer");
        // key, name, series and author are written as they stand. image, mesh and material
        // contribute only their asset names, which Load resolves under Texture/, Mesh/ and
        // Material/ in Resources.
        attr = xmldoc.CreateAttribute("key");	attr.Value = key;		elm.Attributes.Append(attr);
        attr = xmldoc.CreateAttribute("name");	attr.Value = name;		elm.Attributes.Append(attr);
        attr = xmldoc.CreateAttribute("series");attr.Value = series;	elm.Attributes.Append(attr);
        attr = xmldoc.CreateAttribute("author");attr.Value = author;	elm.Attributes.Append(attr);
        attr = xmldoc.CreateAttribute("image");	attr.Value = image.name;elm.Attributes.Append(attr);

        XmlElement render = xmldoc.CreateElement("Render");
        attr = xmldoc.CreateAttribute("mesh");		attr.Value = mesh.name;		render.Attributes.Append(attr);
        attr = xmldoc.CreateAttribute("material");	attr.Value = material.name;	render.Attributes.Append(attr);
        elm.AppendChild(render);

        XmlElement holesEle = xmldoc.CreateElement("Holes");
        foreach (Hole hole in holes) {
            XmlElement ele = xmldoc.CreateElement("Hole");
            attr = xmldoc.CreateAttribute("key");	attr.Value = hole.key;	ele.Attributes.Append(attr);
            // Positions and rotations are local to this object, so the saved layout follows the
            // fixer wherever it is placed.
            attr = xmldoc.CreateAttribute("p");		attr.Value = Common.VectorToString(hole.CachedTransform.localPosition);		ele.Attributes.Append(attr);
            attr = xmldoc.CreateAttribute("q");		attr.Value = Common.QuaternionToString(hole.CachedTransform.localRotation);	ele.Attributes.Append(attr);

            holesEle.AppendChild(ele);
        }
        elm.AppendChild(holesEle);

        xmldoc.AppendChild(elm);
        xmldoc.Save(file);
    }

    /// <summary>
    /// Any parse error or missing element is caught and logged, and the object may be left partly
    /// updated if the failure happens midway.
    /// </summary>
    public void Load(LoadOption option) {
        if (xml == null) {
            return;
        }

        XmlDocument xmldoc = new XmlDocument();
	    try{
			StringReader sr = new StringReader(xml.text);
	    	xmldoc.Load(XmlReader.Create(sr));
            Load(xmldoc, option);
	    }catch(Exception e){ 
		    Debug.LogError("Failed to load from asset!");
		    Debug.LogError(e.Message);
	    }
    }

    public void Load(string file, LoadOption option) {
        if (file == null) {
            return;
        }
        if (file.Length == 0) {
            return;
        }

        XmlDocument xmldoc = new XmlDocument();
        // With no resolver, external DTDs or entities referenced by the file are not fetched.
        xmldoc.XmlResolver = null;
        try {
            xmldoc.Load(file);
            Load(xmldoc, option);

            // Clearing the asset after a file load makes the asset-based Load and Change return
            // immediately until a new asset is assigned.
            xml = null;
        } catch (Exception e) {
            Debug.LogError(e.Message);
        }
    }

    public void Load(XmlDocument xmldoc, LoadOption option)
    {
        // Existing holes are removed first and every Hole in the document is created anew, so
        // loading twice does not double them.
        DestroyChilds();

        XmlElement ele = xmldoc.SelectSingleNode("/Fixer") as XmlElement;
        key     = ele.Attributes["key"].Value;
        name    = ele.Attributes["name"].Value;
        series  = ele.Attributes["series"].Value;
        author  = ele.Attributes["author"].Value;

        string textureName = ele.Attributes["image"].Value;
        // An empty name keeps the current texture, while a name that Resources cannot find sets it
        // to null.
        if (textureName.Length > 0) {
            image = (Texture2D)Resources.Load("Texture/" + textureName, typeof(Texture2D));
        }

        ele = xmldoc.SelectSingleNode("/Fixer/Render") as XmlElement;
        string resName = ele.Attributes["mesh"].Value;
        if (resName.Length > 0) {
            mesh = (Mesh)Resources.Load("Mesh/" + resName, typeof(Mesh));
        }
        resName = ele.Attributes["material"].Value;
        if (resName.Length > 0) {
            material = (Material)Resources.Load("Material/" + resName, typeof(Material));
        }

        // Holes are rebuilt from the Holes element, in this fixer's local space as Save wrote them.
        foreach (XmlElement holeEle in xmldoc.SelectNodes("/Fixer/Holes/Hole")) {
            // Each hole object is named after its key and points back to this object as its owner.
            Hole hole = new GameObject(holeEle.Attributes["key"].Value).AddComponent<Hole>();
            hole.key = holeEle.Attributes["key"].Value;
            hole.owner = gameObject;
            holes.Add(hole);
            // Parenting comes before setting the local values, because assigning Transform.parent
            // keeps the world pose and would otherwise rewrite them.
            hole.CachedTransform.parent = CachedTransform;
            hole.CachedTransform.localPosition = Common.StringToVector(holeEle.Attributes["p"].Value);
            hole.CachedTransform.localRotation = Common.StringToQuaternion(holeEle.Attributes["q"].Value);
        }

        Refresh();
    }

    public void Refresh()
    {
        // The object name combines key and guid, so it changes whenever key does.
        gameObject.name = string.Format("{0}[{1:d}]", key, guid);

        // A null mesh or material leaves the current component values as they are.
        if (mesh != null) {
            MeshFilter mf = GetComponent<MeshFilter>();
            mf.sharedMesh = mesh;
            // The collider is optional. When present it gets the same mesh, so collisions match
            // the rendered shape.
            MeshCollider mc = GetComponent<MeshCollider>();
            if (mc != null) {
                mc.sharedMesh = mesh;
            }
        }

        if (material != null) {
            MeshRenderer mr = GetComponent<MeshRenderer>();
            mr.sharedMaterial = material;
        }
    }

    public void Change(LoadOption option) {
        if (xml == null) {
            return;
        }

        XmlDocument xmldoc = new XmlDocument();
        try {
            StringReader sr = new StringReader(xml.text);
            xmldoc.Load(XmlReader.Create(sr));
            Change(xmldoc, option);
        } catch (Exception e) {
            Debug.LogError("Failed to load from asset!");
            Debug.LogError(e.Message);
        }
    }

    public void Change(string file, LoadOption option) {
        if (file == null) {
            return;
        }
        if (file.Length == 0) {
            return;
        }

        XmlDocument xmldoc = new XmlDocument();
        xmldoc.XmlResolver = null;
        try {
            xmldoc.Load(file);
            Change(xmldoc, option);

            xml = null;
        } catch (Exception e) {
            Debug.LogError(e.Message);
        }
    }

    /// <summary>
    /// Unlike Load, this leaves the mesh and the holes untouched, so existing children and geometry
    /// survive the change.
    /// </summary>
    public void Change(XmlDocument xmldoc, LoadOption option) {
        XmlElement ele = xmldoc.SelectSingleNode("/Fixer") as XmlElement;
        key     = ele.Attributes["key"].Value;
        name    = ele.Attributes["name"].Value;
        series  = ele.Attributes["series"].Value;
        author  = ele.Attributes["author"].Value;

        string textureName = ele.Attributes["image"].Value;
        if (textureName.Length > 0) {
            image = (Texture2D)Resources.Load("Texture/" + textureName, typeof(Texture2D));
        }

        ele = xmldoc.SelectSingleNode("/Fixer/Render") as XmlElement;
        string resName = ele.Attributes["material"].Value;
        if (resName.Length > 0) {
            material = (Material)Resources.Load("Material/" + resName, typeof(Material));
        }

        Refresh();
    }

    /// <summary>
    /// Builds a label with the name as text, the series as tooltip and the image as icon. Returns
    /// null for a null asset or on any failure.
    /// </summary>
    public static GUIContent GUIContentsFromAsset(TextAsset xml) {
        if (xml == null) {
            return null;
        }
        
        XmlDocument xmldoc = new XmlDocument();
        try {
            StringReader sr = new StringReader(xml.text);
            xmldoc.Load(XmlReader.Create(sr));

            XmlElement ele = xmldoc.SelectSingleNode("/Fixer") as XmlElement;
            GUIContent content = new GUIContent();
            content.text = ele.Attributes["name"].Value;
            content.tooltip = ele.Attributes["series"].Value;

            string textureName = ele.Attributes["image"].Value;
            if (textureName.Length > 0) {
                content.image = (Texture2D)Resources.Load("Texture/" + textureName, typeof(Texture2D));
            }

            return content;
        } catch (Exception) {
            return null;
        }
    }

    /// <summary>
    /// Returns null for a null asset but an empty string when parsing fails, so callers can tell
    /// the two cases apart.
    /// </summary>
    public static string MeshFromAsset(TextAsset xml) {
        if (xml == null) {
            return null;
        }

        XmlDocument xmldoc = new XmlDocument();
        try {
            StringReader sr = new StringReader(xml.text);
            xmldoc.Load(XmlReader.Create(sr));

            XmlElement ele = xmldoc.SelectSingleNode("/Fixer/Render") as XmlElement;
            string name = ele.Attributes["mesh"].Value;

            return name;
        } catch (Exception) {
            return string.Empty;
        }
    }

    /// <summary>
    /// A missing use attribute throws inside the try and yields false, as does an empty value.
    /// Otherwise bool.Parse accepts true or false in any letter case, and any other text also ends
    /// in false.
    /// </summary>
    public static bool UseFromAsset(TextAsset xml) {
        if (xml == null) {
            return false;
        }

        XmlDocument xmldoc = new XmlDocument();
        try {
            StringReader sr = new StringReader(xml.text);
            xmldoc.Load(XmlReader.Create(sr));

            XmlElement ele = xmldoc.SelectSingleNode("/Fixer") as XmlElement;
            string s = ele.Attributes["use"].Value;
            if (string.IsNullOrEmpty(s)) {
                return false;
            }
            return bool.Parse(s);
        } catch (Exception) {
            return false;
        }
    }
}
