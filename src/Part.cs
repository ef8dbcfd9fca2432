/*
 * Converts a part GameObject to and from an XML description. Save gathers the current children and
 * writes identity, render resources, holes, ports, control table and servo emulation to a file.
 * The Load overloads parse from the TextAsset, a file path or an XmlDocument, destroy the existing
 * children and rebuild them from prefabs and new objects. Change reloads only identity and
 * materials and leaves the children and the mesh untouched. Refresh pushes mesh and materials onto
 * the MeshFilter, MeshCollider and MeshRenderer and is the last step of every load, while static
 * helpers read single fields from an asset without building a part.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using System.Text;
using UnityEngine;

[ RequireComponent (typeof(MeshFilter), typeof( MeshRenderer ) ) ]
public class Part : BaseComponent {
	
	// UI Icon resources
	public Texture2D	image;
	/// <summary>
	/// Assigned to the MeshFilter and any MeshCollider by Refresh; Save writes its name, and Load
	/// finds that name again under Mesh/ in Resources.
	/// </summary>
	public Mesh			mesh;
	public Material		material;
	/// <summary>
	/// Extra material slots that Refresh places after the main material, so they fill renderer
	/// slots 1 to n.
	/// </summary>
	public Material[]	subMaterials;
	
	/// <summary>
	/// Source read by Load(LoadOption) and Change(LoadOption); it is set to null after a successful
	/// load from a file path, so those overloads then return without doing anything.
	/// </summary>
	public TextAsset xml;
	
	// -----------------------------------------------------------------

	// Children
	[ HideInInspector]
	public ArrayList holes;
	/// <summary>
	/// RefreshChilds fills these lists from direct children; Load also appends the ports it
	/// instantiates, and emuls holds the GameObjects that carry a ServoController.
	/// </summary>
	[ HideInInspector]
	public ArrayList ports;
	//Emulation
	[ HideInInspector]
	public ArrayList emuls;
	
	#region MonoBehavior
	/// <summary>
	/// Prefabs one time initialization right before Start.
	/// Called once per lifetime.
	/// </summary>
	void Awake(){
		// Refresh runs first so the object is renamed and rendered from its serialized fields
		// before the child lists are gathered.
		Refresh();
		RefreshChilds();
	}
	#endregion
	
	#region Factory Methods
	/// <summary>
	/// Rebuilds the three lists from direct children only. A child with a Hole goes to holes and is
	/// not checked further; otherwise Port and ServoController are tested separately, so one child
	/// can end up in both ports and emuls.
	/// </summary>
	public void RefreshChilds(){
		if(holes == null) holes = new ArrayList();
		holes.Clear();
		if(ports == null) ports = new ArrayList();
		ports.Clear();
		if(emuls == null) emuls = new ArrayList();
		emuls.Clear();
		
		foreach(Transform child in this.transform){
			Hole hole = child.GetComponent<Hole>();
			if(hole != null){
				holes.Add(hole);
			} else {			
				Port port = child.GetComponent<Port>();
				if(port != null){
					ports.Add(port);
				}
				// Emulations
				ServoController servo = child.GetComponent<ServoController>();
				if(servo != null) emuls.Add( servo.gameObject );
			}
			
		} // end of tour all chiled's
	}
	
	/// <summary>
	/// The lists are rebuilt first so that every current child is found, and DestroyImmediate
	/// removes the children before Load adds new ones, also in the editor outside play mode.
	/// </summary>
	public void DestroyChilds(){
		RefreshChilds();
		foreach(Hole node in holes)
			DestroyImmediate(node.gameObject);
		holes.Clear();
		foreach(Port node in ports)
			DestroyImmediate(node.gameObject);
		ports.Clear();
		foreach(GameObject node in emuls)
			DestroyImmediate(node);
		emuls.Clear();
	}
	
	#endregion
	
	#region Save/Load
	/// <summary>
	/// Saves to file.
	/// </summary>
	/// <param name='file'>
	/// File.
	/// </param>
	public void Save(String file){
		// A null or empty path writes nothing.
		if(file == null) return;
		if(file.Length==0) return;
		
		//Refresh
		RefreshChilds();
		
		// The child lists were re-gathered just above, so holes, ports and servos added or removed
		// since the last refresh are written.
		XmlDocument xmldoc = new XmlDocument();
		// Make encoding comment
		XmlDeclaration documentDeclaration = xmldoc.CreateXmlDeclaration( "1.0", null, null );
		documentDeclaration.Encoding = "UTF-8";
		documentDeclaration.Standalone = "yes";
		xmldoc.AppendChild( documentDeclaration );
		
		// Make top element
		XmlElement ele, ele2;
		XmlAttribute attr;
		
		ele = xmldoc.CreateElement("Part");
		
		attr = xmldoc.CreateAttribute("key");
		attr.Value = this.key;
		ele.Attributes.Append(attr);
		
		attr = xmldoc.CreateAttribute("category");
		attr.Value = this.category;
		ele.Attributes.Append(attr);
		
		attr = xmldoc.CreateAttribute("series");
		attr.Value = this.series;
		ele.Attributes.Append(attr);
		
		attr = xmldoc.CreateAttribute("name");
		attr.Value = this.name;
		ele.Attributes.Append(attr);
		
		attr = xmldoc.CreateAttribute("author");
		attr.Value = this.author;
		ele.Attributes.Append(attr);
		
		attr = xmldoc.CreateAttribute("image");
		// A missing icon is saved as an empty string, which Load treats as no image to load.
		attr.Value = this.image != null ? this.image.name : "";
		ele.Attributes.Append(attr);
		
		attr = xmldoc.CreateAttribute("use");
		// The use flag is always written as true; UseFromAsset reads it back.
		attr.Value = "true";
		ele.Attributes.Append(attr);
		
		// Render Element
		ele2 = xmldoc.CreateElement("Render");

		attr = xmldoc.CreateAttribute("mesh");
		// Only resource names are stored; Load adds the Mesh/ and Material/ prefixes to find them
		// again.
		attr.Value = this.mesh.name;
		ele2.Attributes.Append(attr);
		attr = xmldoc.CreateAttribute("material");
		attr.Value = this.material.name;
		ele2.Attributes.Append(attr);
		
		// Each sub material becomes a Material child keyed by its name, in slot order, and Load
		// restores them to the same indices.
		for(int i=0; i<this.subMaterials.Length; ++i){
			XmlElement sub = xmldoc.CreateElement("Material");
			
			attr = xmldoc.CreateAttribute("key");
			attr.Value = this.subMaterials[i].name;
			sub.Attributes.Append(attr);
			
			ele2.AppendChild( sub ); 
		}
		ele.AppendChild( ele2 );
		
		// Holes element
		ele2 = xmldoc.CreateElement("Holes");
		foreach( Hole c in holes){
			XmlElement subele = xmldoc.CreateElement("Hole");
			
			attr = xmldoc.CreateAttribute("key");
			attr.Value = c.key;
			subele.Attributes.Append(attr);
			attr = xmldoc.CreateAttribute("p");
			// Positions and rotations are local to the part and turned into text by Common, so
			// Load can re-parent children and restore them.
			attr.Value = Common.VectorToString( c.CachedTransform.localPosition );
			subele.Attributes.Append(attr);
			attr = xmldoc.CreateAttribute("q");
			attr.Value = Common.QuaternionToString( c.CachedTransform.localRotation );
			subele.Attributes.Append(attr);
			
			ele2.AppendChild( subele );
		} // end of hole of each
		
		ele.AppendChild( ele2 );
		
		// Ports element
		ele2 = xmldoc.CreateElement("Ports");
		foreach( Port p in ports){
			XmlElement subele = xmldoc.CreateElement("Port");
			
			attr = xmldoc.CreateAttribute("key");
			attr.Value = p.key;
			subele.Attributes.Append(attr);
			attr = xmldoc.CreateAttribute("name");
			attr.Value = p.name;
			subele.Attributes.Append(attr);
			attr = xmldoc.CreateAttribute("p");
			attr.Value = Common.VectorToString( p.CachedTransform.localPosition );
			subele.Attributes.Append(attr);
			attr = xmldoc.CreateAttribute("q");
			attr.Value = Common.QuaternionToString( p.CachedTransform.localRotation );
			subele.Attributes.Append(attr);
			
			ele2.AppendChild( subele );
		} // end of ports of each
		
		ele.AppendChild(ele2);
		
		// Control Table
		CtrlTable tbl = GetComponent<CtrlTable>();
		// ControlTable is written only when the part has a CtrlTable; Load removes an existing
		// table when the document has no items.
		if(tbl != null){
			ele2 = xmldoc.CreateElement("ControlTable");
			foreach(CtrlItem i in tbl.items){
				XmlElement subele = xmldoc.CreateElement("Item");
				
				attr = xmldoc.CreateAttribute("address");
				// Values are written with ToString and read back with int.Parse.
				attr.Value = i.address.ToString();
				subele.Attributes.Append(attr);
				attr = xmldoc.CreateAttribute("name");
				attr.Value = i.name;
				subele.Attributes.Append(attr);
				attr = xmldoc.CreateAttribute("default");
				attr.Value = i.initValue.ToString();
				subele.Attributes.Append(attr);
				attr = xmldoc.CreateAttribute("min");
				attr.Value = i.minValue.ToString();
				subele.Attributes.Append(attr);
				attr = xmldoc.CreateAttribute("max");
				attr.Value = i.maxValue.ToString();
				subele.Attributes.Append(attr);
				
				ele2.AppendChild(subele);
			} // end of foreach(CtrlItem i in items)
			ele.AppendChild(ele2);
		} // end of if(tbl != null)
		
		//Emulation
		ele2 = xmldoc.CreateElement("Emulation");
		foreach(GameObject emul in emuls){
			ServoController servo = emul.GetComponent<ServoController>();
			if(servo != null){
				XmlElement subele = xmldoc.CreateElement("Servo");
				attr = xmldoc.CreateAttribute("p");
				attr.Value = Common.VectorToString( servo.CachedTransform.localPosition );
				subele.Attributes.Append(attr);
				attr = xmldoc.CreateAttribute("q");
				attr.Value = Common.QuaternionToString( servo.CachedTransform.localRotation );
				subele.Attributes.Append(attr);
				attr = xmldoc.CreateAttribute("angle");
				// angle and speed are floats, value and center are ints; Load parses them back
				// with float.Parse and int.Parse.
				attr.Value = servo.angleRange.ToString();
				subele.Attributes.Append(attr);
				attr = xmldoc.CreateAttribute("value");
				attr.Value = servo.valueRange.ToString();
				subele.Attributes.Append(attr);
				attr = xmldoc.CreateAttribute("speed");
				attr.Value = servo.maxSpeed.ToString();
				subele.Attributes.Append(attr);
				attr = xmldoc.CreateAttribute("center");
				attr.Value = servo.centerValue.ToString();
				subele.Attributes.Append(attr);				
				
				ele2.AppendChild(subele);
			}
		}
		ele.AppendChild(ele2);
				
		// Final rutine
		xmldoc.AppendChild( ele );
		// XmlDocument.Save overwrites any file already at the path.
		xmldoc.Save(file);
	}
	
	public void Load(LoadOption option){
		// Nothing happens without an assigned asset; parse and build errors are logged rather than
		// thrown.
		if(xml == null) return;
		
		XmlDocument xmldoc = new XmlDocument();
		try {
		    StringReader stream = new StringReader(xml.text);
		    xmldoc.Load(XmlReader.Create(stream));
			Load(xmldoc, option);
		} catch(System.Exception e) {
			Debug.LogError("Failed to load from asset!");
			Debug.LogError(e.Message);
		}
	}
	
	public void Load(string file, LoadOption option){
		if(file == null) return;
		if(file.Length==0) return;
		
		XmlDocument xmldoc = new XmlDocument();
		// With no resolver, any external DTDs or entities that the file references are not fetched
		// during loading.
		xmldoc.XmlResolver = null;
		try {
		    xmldoc.Load(file);
			Load(xmldoc, option);
			// Clearing the asset after a successful file load stops Load(LoadOption) and
			// Change(LoadOption) from reading the asset again over what the file loaded.
			xml = null;
		} catch(System.Exception e) {
			Debug.LogError(e.Message);
		}
	}
	
	public void Load(XmlDocument xmldoc, LoadOption option){
		// All existing children are destroyed before anything is read, so a document that throws
		// partway leaves the part without its old children and with only what was built up to that
		// point.
		DestroyChilds();
		
		XmlElement xelRoot;
		
		// Load element
		xelRoot = (XmlElement)xmldoc.SelectSingleNode("/Part");
		// Every attribute is read through the indexer, so a missing one throws, and the calling
		// overload catches and logs the exception.
		this.key = xelRoot.Attributes["key"].Value;
		this.category = xelRoot.Attributes["category"].Value;
		this.series = xelRoot.Attributes["series"].Value;
		this.name = xelRoot.Attributes["name"].Value;
		this.author = xelRoot.Attributes["author"].Value;
		XmlNodeList xnList;
		String val;

		val = xelRoot.Attributes["image"].Value;
		// An empty name skips the Resources lookup and keeps the current texture, mesh or
		// material.
		if (val.Length > 0) {
		    image = (Texture2D)Resources.Load( "Texture/" + val, typeof( Texture2D ) );
		}
		
		// Render element
		xelRoot = (XmlElement)xmldoc.SelectSingleNode("/Part/Render");

		val = xelRoot.Attributes["mesh"].Value;
		if (val.Length > 0) {
		    mesh = (Mesh)Resources.Load( "Mesh/" + val, typeof( Mesh ) );
		}

		val = xelRoot.Attributes["material"].Value;
		if (val.Length > 0) {
		    material = (Material)Resources.Load( "Material/" + val, typeof( Material ) );
		}

		// The array is sized to the number of Material elements; an entry with an empty key leaves
		// its slot null.
		xnList = xelRoot.SelectNodes("/Part/Render/Material");
		subMaterials = new Material[xnList.Count];
		for (int i = 0; i < xnList.Count; i++){
		    val = xnList[i].Attributes["key"].Value;
		    if (val.Length > 0) {
		        subMaterials[i] = (Material)Resources.Load( "Material/" + val, typeof( Material ) );
		    }
		}
				
		// The sections below run only for Skeleton, except emulation, which also runs for Full;
		// any other option loads only identity and render data.
		if(option == LoadOption.Skeleton){
			// Holes element
			xnList = xelRoot.SelectNodes("/Part/Holes/Hole");
			for (int i = 0; i < xnList.Count; i++){
			    val = xnList[i].Attributes["key"].Value;
			    // A Horn is created only when the hole key appears inside the part key, ignoring
			    // case, and the category is exactly Frame. For example, part key BaseFrame2 with
			    // hole key frame matches, but the same pair in category Servo does not.
			    if (val.Length > 0 && ( key.ToLower().Contains( val.ToLower() ) && category.Equals("Frame") ) ) {
					GameObject go = new GameObject();
					go.name = "horn";
					Horn horn = go.AddComponent<Horn>();
					horn.CachedTransform.parent = transform;
									
					horn.CachedTransform.localPosition = Common.StringToVector( xnList[i].Attributes["p"].Value );
					horn.CachedTransform.localRotation = Common.StringToQuaternion( xnList[i].Attributes["q"].Value );
				}
			}
		}
		// Ports element
		if(option == LoadOption.Skeleton){
			xnList = xelRoot.SelectNodes("/Part/Ports/Port");
			for (int i = 0; i < xnList.Count; i++){
			    val = xnList[i].Attributes["key"].Value;
			    if (val.Length > 0) {
					GameObject go;
					// Each port is instantiated from the prefab at Prefab/Port/ plus its key,
					// owned by this part, and appended to ports directly rather than through
					// RefreshChilds.
					go = (GameObject)UnityEngine.Object.Instantiate( Resources.Load("Prefab/Port/" + val, typeof ( GameObject )) );
					if(go == null) Debug.LogWarning("Prefab/Port/" + val);
					Port port = go.GetComponent<Port>();
					port.owner = this.gameObject;
					port.name = xnList[i].Attributes["name"].Value;
					ports.Add(port);
					
					// The parent is set before the local position and rotation, so the stored
					// values apply relative to the part.
					port.CachedTransform.parent = this.CachedTransform;
					port.CachedTransform.localPosition = Common.StringToVector( xnList[i].Attributes["p"].Value );
					port.CachedTransform.localRotation = Common.StringToQuaternion( xnList[i].Attributes["q"].Value );
				}
			}
		}
		
		// Control table
		if(option == LoadOption.Skeleton){
			xnList = xelRoot.SelectNodes("/Part/ControlTable/Item");
			if(xnList.Count > 0){
				CtrlTable tbl = this.GetComponent<CtrlTable>();
				// An existing CtrlTable is reused and its items are replaced as a whole; a table
				// is added only if none exists.
				if(tbl == null) tbl = this.gameObject.AddComponent<CtrlTable>();
				
				tbl.items = new CtrlItem[xnList.Count];
				for(int i=0; i<xnList.Count; ++i){
					// Each item is built from address, name, default, min and max in that order; a
					// value that is not a number makes int.Parse throw.
					tbl.items[i] = new CtrlItem(
						int.Parse( xnList[i].Attributes["address"].Value ),
						xnList[i].Attributes["name"].Value,
						int.Parse( xnList[i].Attributes["default"].Value ),
						int.Parse( xnList[i].Attributes["min"].Value ),
						int.Parse( xnList[i].Attributes["max"].Value )
					);
				} // end of for(int i=0; i<xnList.Count; ++i)
			} else {
				CtrlTable tbl = this.GetComponent<CtrlTable>();
				// When the document has no items, any earlier table is removed so its old entries
				// do not survive.
				if(tbl != null) DestroyImmediate(tbl);
			}// end of if(xnList.count > 0)
		}
		
		// Emulation
		if(option == LoadOption.Skeleton || option == LoadOption.Full){
			// This runs after the control table section, so the table found below is the one just
			// built or kept.
			xnList = xelRoot.SelectNodes("/Part/Emulation/Servo");
			if(xnList.Count > 0){
				for(int i=0; i<xnList.Count; ++i){
					// Each servo gets its own new GameObject named horn, parented to the part.
					GameObject horn = new GameObject("horn");
					ServoController servo = horn.AddComponent<ServoController>();
					servo.CachedTransform.parent = this.CachedTransform;
					servo.CachedTransform.localPosition = Common.StringToVector( xnList[i].Attributes["p"].Value );
					servo.CachedTransform.localRotation = Common.StringToQuaternion( xnList[i].Attributes["q"].Value );
					
					servo.angleRange = float.Parse( xnList[i].Attributes["angle"].Value );
					servo.maxSpeed = float.Parse( xnList[i].Attributes["speed"].Value );
					servo.valueRange = int.Parse( xnList[i].Attributes["value"].Value );
					servo.centerValue = int.Parse( xnList[i].Attributes["center"].Value);
					// Refresh derives the present value from the z angle set just above.
					servo.Refresh();
						
					CtrlTable tbl = this.GetComponent<CtrlTable>();
					// Every servo is assigned to the same table field, so when there are several
					// Servo entries the last one stays linked.
					if(tbl != null) tbl.servo = servo;
				}
			} // end of if(xnList.Count > 0)
		}

		// Final rutine
		Refresh();
	}
	
	#endregion
	
	#region Render/Refresh Methods
	
	
	public void Refresh(){
		// The GameObject is renamed from key and guid; for example, key AX12 with the default guid
		// -1 becomes AX12[-1].
		this.gameObject.name = string.Format("{0}[{1:d}]", key, guid);
		
		// A null mesh leaves the filter and the collider as they are; the collider is updated only
		// if one exists.
		if(mesh != null)
		{
			MeshFilter mf = this.GetComponent<MeshFilter>();
			mf.sharedMesh = mesh;
			MeshCollider mc = this.GetComponent<MeshCollider>();
			if(mc!=null){
				mc.sharedMesh = mesh;
			}
		}
		
		if(material != null)
		{
			MeshRenderer mr = this.GetComponent<MeshRenderer>();
			
			// Fill an array with materials from the renderer.
			Material[] tempMat = new Material[subMaterials.Length+1];
			// Slot 0 holds the main material and the sub materials follow, so two sub materials
			// give a three-entry array; nothing is assigned when the main material is null.
			tempMat[0] = this.material;
			for( int i=0; i<subMaterials.Length; ++i){
				tempMat[1+i] = subMaterials[i];
			}
			// Assign the array of materials to the renderer. 
			mr.sharedMaterials = tempMat;
		}
	}
	
	/// <summary>
	/// Works like Load(LoadOption) but applies Change, which keeps the children and the current
	/// mesh.
	/// </summary>
	public void Change(LoadOption option){
		if(xml == null) return;
		
		XmlDocument xmldoc = new XmlDocument();
		try {
		    StringReader stream = new StringReader(xml.text);
		    xmldoc.Load(XmlReader.Create(stream));
			Change(xmldoc, option);
		} catch(System.Exception e) {
			Debug.LogError("Failed to load from asset!");
			Debug.LogError(e.Message);
		}
	}
	
	public void Change(string file, LoadOption option){
		if(file == null) return;
		if(file.Length==0) return;
		
		XmlDocument xmldoc = new XmlDocument();
		xmldoc.XmlResolver = null;
		try {
		    xmldoc.Load(file);
			Change(xmldoc, option);
			xml = null;
		} catch(System.Exception e) {
			Debug.LogError(e.Message);
		}
	}
	
	/// <summary>
	/// Reloads identity, icon, main material and sub materials only. Children are not destroyed and
	/// the mesh attribute is not read, so the geometry stays the same while the look and metadata
	/// change.
	/// </summary>
	public void Change(XmlDocument xmldoc, LoadOption option){
		XmlElement xelRoot;
		
		// Load element
		xelRoot = (XmlElement)xmldoc.SelectSingleNode("/Part");
		this.key = xelRoot.Attributes["key"].Value;
		this.category = xelRoot.Attributes["category"].Value;
		this.series = xelRoot.Attributes["series"].Value;
		this.name = xelRoot.Attributes["name"].Value;
		this.author = xelRoot.Attributes["author"].Value;
		XmlNodeList xnList;
		String val;
		
		val = xelRoot.Attributes["image"].Value;
		if (val.Length > 0) {
		    image = (Texture2D)Resources.Load( "Texture/" + val, typeof( Texture2D ) );
		}
		
		// Render element
		xelRoot = (XmlElement)xmldoc.SelectSingleNode("/Part/Render");

		val = xelRoot.Attributes["material"].Value;
		if (val.Length > 0) {
		    material = (Material)Resources.Load( "Material/" + val, typeof( Material ) );
		}

		xnList = xelRoot.SelectNodes("/Part/Render/Material");
		subMaterials = new Material[xnList.Count];
		for (int i = 0; i < xnList.Count; i++){
		    val = xnList[i].Attributes["key"].Value;
		    if (val.Length > 0) {
		        subMaterials[i] = (Material)Resources.Load( "Material/" + val, typeof( Material ) );
		    }
		}
		
		Refresh();
	}
	#endregion
	
	#region ETC
	/// <summary>
	/// Builds a menu entry from the asset alone: name becomes the text, series the tooltip, and the
	/// image name an icon loaded from Texture/. Any parse error or missing attribute returns null.
	/// </summary>
	public static GUIContent GUIContentsFromAsset(TextAsset xml){
		if (xml == null) return null;
		
		XmlDocument xmldoc = new XmlDocument();
		
		try {
		    StringReader stream = new StringReader(xml.text);
		    xmldoc.Load(XmlReader.Create(stream));

		    XmlElement xelRoot = (XmlElement)xmldoc.SelectSingleNode("/Part");
			GUIContent content = new GUIContent();
			content.text = xelRoot.Attributes["name"].Value;
			content.tooltip = xelRoot.Attributes["series"].Value;
			
			String val;
			
		    val = xelRoot.Attributes["image"].Value;
		    if (val.Length > 0) {
		        content.image = (Texture)( Texture2D )Resources.Load( "Texture/" + val, typeof( Texture2D ) );
		    }
			
			return content;
			
		} catch (System.Exception) {
		    return null;
		}
	}
	
	/// <summary>
	/// Returns the stored mesh name without loading the mesh; a null asset gives null, while a
	/// parse error or missing attribute gives an empty string.
	/// </summary>
	public static string MeshFromAsset(TextAsset xml){
		if (xml == null) return null;
		
		XmlDocument xmldoc = new XmlDocument();
		
		try {
		    StringReader stream = new StringReader(xml.text);
		    xmldoc.Load(XmlReader.Create(stream));
			
			// Render element
		    XmlElement xelRoot = (XmlElement)xmldoc.SelectSingleNode("/Part/Render");
		    String val = xelRoot.Attributes["mesh"].Value;
		    return (String)val;
		
		} catch (System.Exception) {
		    return String.Empty;
		}
	}
	
	/// <summary>
	/// bool.Parse accepts true or false in any letter case; other text throws, and that case, an
	/// empty value, a null asset and any parse error all return false.
	/// </summary>
	public static bool UseFromAsset(TextAsset xml){
		if (xml == null) return false;
		
		XmlDocument xmldoc = new XmlDocument();
		
		try {
		    StringReader stream = new StringReader(xml.text);
		    xmldoc.Load(XmlReader.Create(stream));
			
		    XmlElement xelRoot = (XmlElement)xmldoc.SelectSingleNode("/Part");
		    String val = xelRoot.Attributes["use"].Value;
			if(string.IsNullOrEmpty(val)) return false;
		    return bool.Parse(val);
		
		} catch (System.Exception) {
		    return false;
		}
	}

	#endregion
}
