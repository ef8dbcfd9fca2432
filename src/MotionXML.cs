/*
 * Reads and writes motion projects and joint offset files as XML through XmlDocument. Load checks
 * the Root version and then fills a Motion2 section by section: the design model and its joints,
 * then pages, flows, groups and buckets. That order matters, because later sections look up
 * earlier ones by name or size their data by the joint count. Save rebuilds the same tree from a
 * Motion2, serialises it indented and writes it to disk. LoadOffset and SaveOffset do the same for
 * a Motion2.Offset, which holds a skeleton and one angle string. Save failures are reported
 * through the shared exceptionMessage field and a false return, not by throwing.
 */
using System;
using UnityEngine;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;

public static class MotionXml
{
	/// <summary>
	/// Element names matched by the load switches and used when Save creates section children;
	/// section roots such as DesignRoot and PageRoot are written as string literals instead.
	/// </summary>
	private const string dataRootElementName = "Root";
	private const string designElementName = "Design";
	private const string flowElementName = "Flow";
	private const string pageElementName = "Page";
	private const string groupElementName = "Group";
	private const string bucketElementName = "Bucket";
	private const string offsetElementName = "Offsets";

	/// <summary>
	/// Holds the message of the most recent failed save. It is set only on failure and nothing here
	/// resets it, so it is meaningful only right after Save or SaveOffset returns false.
	/// </summary>
	public static string exceptionMessage = string.Empty;

	/// <summary>
	/// Errors from File.ReadAllText propagate to the caller. Malformed XML returns null. A missing
	/// element or attribute throws rather than returning null.
	/// </summary>
	public static Motion2.Offset LoadOffset(string filePath)
	{
		Debug.Log("XML ofsx LOAD : " + filePath);
		Motion2.Offset data = new Motion2.Offset();

		string text = File.ReadAllText(filePath);
		XmlDocument doc = new XmlDocument();
		// With no resolver, external resources such as DTDs that the file references are not
		// fetched while parsing.
		doc.XmlResolver = null;
		try {
			doc.LoadXml(text);
		} catch (XmlException) {
			return null;
		}

		// At the top level the XML declaration node is named "xml" and is skipped, and Root holds
		// the data. Any other node, a comment for instance, is only logged with its name.
		foreach (XmlNode child in doc.ChildNodes) {
			switch (child.Name) {
				case "xml" : break;
				case dataRootElementName:

				XmlElement designNode = (XmlElement)child["DesignRoot"];
				data.designKey = designNode.Attributes["name"].Value;

				data.skeletonData.Clear();
				foreach (XmlNode childnode in designNode.ChildNodes) {
					switch (childnode.Name) {
						case "skeleton":
						foreach (XmlNode skeletonElement in childnode.ChildNodes) {
							// Offset files carry no enable or mirror data, so each joint is
							// created enabled with mirror -1. A missing id2 falls back to id, so
							// id=3 with no id2 gives the pair 3, 3.
							Motion2.Joint joint = new Motion2.Joint(
								int.Parse(skeletonElement.Attributes["id"].Value),
								skeletonElement.Attributes["id2"] == null ? int.Parse(skeletonElement.Attributes["id"].Value) : int.Parse(skeletonElement.Attributes["id2"].Value),
								skeletonElement.Attributes["motor"].Value,
								true,
								-1
								);
							data.skeletonData.Add (joint);
						}
						break;
					}
				}

				XmlElement offsetNode = (XmlElement)child["OffsetsRoot"];
				// Each offsets element hands its angle string to SetOffset, in document order.
				foreach (XmlNode offsetElement in offsetNode.ChildNodes) {
					switch (offsetElement.Name) {
						case "offsets":
						data.SetOffset(offsetElement.Attributes["angle"].Value);
						break;
					}
				}
				break;
				default:
				Debug.LogError("�������� ���� �̸��Դϴ�."+child.Name);
				break;
			}
		}

		return data;
	}

	/// <summary>
	/// Fills the caller's Motion2 and returns that same instance. Malformed XML returns null
	/// without logging and leaves data untouched.
	/// </summary>
	public static Motion2 Load(Motion2 data, TextAsset textAsset)
	{
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		try {
			doc.LoadXml(textAsset.text);
		} catch (XmlException) {
			return null;
		}

		// The version is the dotted string with its dots removed, so "2.1.0" becomes 210 and
		// "2.0.0" becomes 200; these integers drive the >= 210 checks in _LoadModel and Save. A
		// document lacking Root or its version attribute throws here.
		string temp = doc[dataRootElementName].Attributes["version"].Value;
		temp = temp.Replace(".", string.Empty);
		data.version = int.Parse(temp);

		foreach (XmlNode child in doc.ChildNodes) {
			switch (child.Name) {
				case "xml" : break;
				// Order matters: pages are sized by the joint count that the model sets, flows
				// resolve pages by name, and buckets resolve flows by name.
				case dataRootElementName:
				_LoadModel(data, child["DesignRoot"]);
				_LoadPage(data, child["PageRoot"]);
				_LoadFlow(data, child["FlowRoot"]);
				_LoadGroup(data, child["GroupRoot"]);
				_LoadBucket(data, child["BucketRoot"]);
				break;
				default:
				Debug.LogError("�������� ���� �̸��Դϴ�."+child.Name);
				break;
			}
		}

		return data;
	}

	/// <summary>
	/// Works like the TextAsset overload, but reads the file into a new Motion2 and logs the parse
	/// exception before returning null.
	/// </summary>
	public static Motion2 Load(string filePath)
	{
		Motion2 data = new Motion2();

		string text = File.ReadAllText(filePath);
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		try {
			doc.LoadXml(text);
		} catch (XmlException e) {
			Debug.LogWarning(e);
			return null;
		}

		string temp = doc[dataRootElementName].Attributes["version"].Value;
		temp = temp.Replace(".", string.Empty);
		data.version = int.Parse(temp);

		foreach (XmlNode child in doc.ChildNodes) {
			switch (child.Name) {
				case "xml" : break;
				case dataRootElementName:
				_LoadModel(data, child["DesignRoot"]);
				_LoadPage(data, child["PageRoot"]);
				_LoadFlow(data, child["FlowRoot"]);
				_LoadGroup(data, child["GroupRoot"]);
				_LoadBucket(data, child["BucketRoot"]);
				break;
				default:
				Debug.LogError("�������� ���� �̸��Դϴ�."+child.Name);
				break;
			}
		}

		return data;
	}

	/// <summary>
	/// Reads the design key, the controller key and the joints from DesignRoot. When the controller
	/// attribute is absent, the key falls back to a fixed default.
	/// </summary>
	private static void _LoadModel(Motion2 data, XmlElement dataListNode)
	{
		data.designKey = dataListNode.Attributes["name"].Value;
		data.controllerKey = dataListNode.Attributes["controller"] == null ? "CM-530" : dataListNode.Attributes["controller"].Value;

		// From version 210 on, the whole DesignRoot element is kept, so Save can write it back
		// together with any content this loader does not interpret.
		if (data.version >= 210) {
			data.SknData = dataListNode;
		}
		
		data.jointData.Clear();
		foreach (XmlNode child in dataListNode.ChildNodes) {
			switch (child.Name) {
			case "skeleton":
				foreach (XmlNode skeletonElement in child.ChildNodes) {
					// Optional joint attributes default as follows: id2 to id, enable to true,
					// mirror to -1. bool.Parse accepts the "True" and "False" that Save writes.
					Motion2.Joint joint = new Motion2.Joint(
						int.Parse(skeletonElement.Attributes["id"].Value),
						skeletonElement.Attributes["id2"] == null ? int.Parse(skeletonElement.Attributes["id"].Value) : int.Parse(skeletonElement.Attributes["id2"].Value),
						skeletonElement.Attributes["motor"].Value,
						skeletonElement.Attributes["enable"] == null ? true : bool.Parse(skeletonElement.Attributes["enable"].Value),
						skeletonElement.Attributes["mirror"] == null ? -1 : int.Parse(skeletonElement.Attributes["mirror"].Value));
					data.jointData.Add (joint);
				}
				break;
			}
		}
	}

	/// <summary>
	/// Each Bucket's children are containers (Save writes one callFlows element), and their
	/// callFlow entries link a flow by name with a call index and an exit index. A missing
	/// exitIndex defaults to 0. Flows must already be loaded for FindFlow to resolve them.
	/// </summary>
	private static void _LoadBucket(Motion2 data, XmlNode dataListNode)
	{
		List<Motion2.Bucket> _bucketList = data.bucketData;
		_bucketList.Clear();

		foreach (XmlNode child in dataListNode.ChildNodes) {
			switch (child.Name) {
				case bucketElementName:
				Motion2.Bucket newBucket = new Motion2.Bucket();
				_bucketList.Add(newBucket);
				newBucket.name = child.Attributes["name"].Value;

				foreach (XmlNode childnode in child.ChildNodes) { //groups
					foreach (XmlNode callnode in childnode.ChildNodes) {
						int callIndex = int.Parse(callnode.Attributes["callIndex"].Value);
						int exitIndex = callnode.Attributes["exitIndex"] == null ? 0 : int.Parse(callnode.Attributes["exitIndex"].Value);
						Motion2.Flow flow = data.FindFlow(callnode.Attributes["flow"].Value);
						
						// Call and exit indices are added as a pair for each entry, matching how
						// Save reads indices[j] and exitIndices[j] together.
						newBucket.AddCallFlow(flow, callIndex);
						newBucket.AddExitFlow(flow, exitIndex);
					}
				}
				break;
				default:
				Debug.LogError("�������� ���� �̸��Դϴ�."+child.Name);
				break;
			}
		}
	}

	/// <summary>
	/// Each Group becomes a WeightGroup built from its name and the weights string of its param
	/// child; a Group without a param child throws.
	/// </summary>
	private static void _LoadGroup(Motion2 data, XmlNode dataListNode)
	{
		List<Motion2.WeightGroup> v = data.groupData;
		v.Clear();

		foreach (XmlNode child in dataListNode.ChildNodes) {
			switch (child.Name) {
				case groupElementName:
				Motion2.WeightGroup newGroup = new Motion2.WeightGroup(
					child.Attributes["name"].Value,
					child["param"].Attributes["weights"].Value
					);
				v.Add(newGroup);
				break;
				default:
				Debug.LogError("�������� ���� �̸��Դϴ�."+child.Name);
				break;
			}
		}
	}

	/// <summary>
	/// Units are read from the grandchildren of each Flow, that is the unit elements inside its
	/// units container. Main and exit pages are looked up by name, so pages must be loaded first.
	/// </summary>
	private static void _LoadFlow(Motion2 data, XmlNode dataListNode)
	{
		List<Motion2.Flow> v = data.flowData;
		v.Clear();

		foreach (XmlNode child in dataListNode.ChildNodes) {
			switch (child.Name) {
				case flowElementName:
				Motion2.Flow newFlow = new Motion2.Flow();
				v.Add(newFlow);
				newFlow.name = child.Attributes["name"].Value;
				newFlow.returnIndex = int.Parse(child.Attributes["return"].Value);
				newFlow.unitList = new List<Motion2.FlowUnit>();
				foreach (XmlNode childnode in child.ChildNodes) {
					foreach (XmlNode unitnode in childnode.ChildNodes) {
						Motion2.FlowUnit newUnit;
						newUnit = new Motion2.FlowUnit();
						newUnit.main = data.FindPage(unitnode.Attributes["main"].Value);
						// Commas become dots before parsing with the invariant culture, because
						// Save writes floats with the current culture, which may use a comma
						// decimal separator. "1,5" and "1.5" both parse as 1.5.
						newUnit.mainSpeed = float.Parse(unitnode.Attributes["mainSpeed"].Value.Replace(',', '.'), CultureInfo.InvariantCulture);
						newUnit.loop = int.Parse(unitnode.Attributes["loop"].Value);
						newUnit.exit = data.FindPage(unitnode.Attributes["exit"].Value);
						newUnit.exitSpeed = float.Parse(unitnode.Attributes["exitSpeed"].Value.Replace(',', '.'), CultureInfo.InvariantCulture);
						newUnit.callSite = bool.Parse(unitnode.Attributes["callSite"].Value);

						newFlow.unitList.Add(newUnit);
					}
				}
				break;
				default:
				Debug.LogError("�������� ���� �̸��Դϴ�."+child.Name);
				break;
			}
		}
	}

	/// <summary>
	/// A Page holds one param element and one steps element. The param element carries the compile
	/// size (1 when absent), the acceleration and the softness; each step child of steps carries a
	/// frame and a pose string.
	/// </summary>
	private static void _LoadPage(Motion2 data, XmlNode dataListNode)
	{
		List<Motion2.Page> v = data.pageData;
		v.Clear();

		foreach (XmlNode child in dataListNode.ChildNodes) {
			switch (child.Name) {
				case pageElementName:
				Motion2.Page newPage = new Motion2.Page(child.Attributes["name"].Value);
				v.Add(newPage);

				newPage.stepList = new List<Motion2.Step>();
				foreach (XmlNode childnode in child.ChildNodes) {
					switch (childnode.Name) {
						case "param":
						newPage.parameter.compileSize = childnode.Attributes["compileSize"] == null ? 1 : int.Parse(childnode.Attributes["compileSize"].Value);
						newPage.parameter.accelerationLevel = int.Parse(childnode.Attributes["acceleration"].Value);
						// Softness and pose strings are converted using the joint count, so
						// _LoadModel must run before this.
						newPage.parameter.compliances= Motion2.Compliance.ConvertStringToType(childnode.Attributes["softness"].Value, data.jointData.Count);
						break;
						case "steps":
						foreach (XmlNode stepnode in childnode.ChildNodes) {
							Motion2.Step newStep;
							newStep = new Motion2.Step();
							newStep.frame = int.Parse(stepnode.Attributes["frame"].Value);
							newStep.pose = Motion2.Pose.ConvertStringToType(stepnode.Attributes["pose"].Value, data.jointData.Count);
							newPage.stepList.Add(newStep);
						}
						break;
						default:
						Debug.LogError("�������� ���� �̸��Դϴ�."+childnode.Name);
						break;
					}
				}
				break;
				default:
				Debug.LogError("�������� ���� �̸��Դϴ�."+child.Name);
				break;
			}
		}
	}

	// offset
	public static bool SaveOffset(Motion2.Offset data, string filePath)
	{
		// Builds an offset document mirroring what LoadOffset reads. Root has a fixed name and
		// version 2.0.0, DesignRoot has motor, id and id2 for each joint, and OffsetsRoot has a
		// single offsets element whose angle is data.ToString(). Returns false and sets
		// exceptionMessage if the file write fails; serialisation errors are not caught.
		string text = string.Empty;

		// doc element
		XmlDocument doc = new XmlDocument();

		//xml
		doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", "yes"));

		// Root
		XmlElement rootXml = doc.CreateElement(dataRootElementName);
		doc.AppendChild(rootXml);
		XmlAttribute rootXmlAtt1 = doc.CreateAttribute("name");
		rootXml.Attributes.Append(rootXmlAtt1);
		rootXmlAtt1.Value = "R+Motion Offset";
		XmlAttribute rootXmlAtt2 = doc.CreateAttribute("version");
		rootXml.Attributes.Append(rootXmlAtt2);
		rootXmlAtt2.Value = "2.0.0";

		// Desgin Model
		XmlElement dmModel = doc.CreateElement("DesignRoot");
		rootXml.AppendChild(dmModel);
		XmlAttribute dmAtt1 = doc.CreateAttribute("name");
		dmModel.Attributes.Append(dmAtt1);
		dmAtt1.Value = data.designKey;

		XmlElement skeletonNode = doc.CreateElement("skeleton");
		dmModel.AppendChild(skeletonNode);
		foreach(Motion2.Joint model in data.skeletonData) {
			XmlElement joint = doc.CreateElement("joint");
			skeletonNode.AppendChild(joint);
			XmlAttribute skelAtt1 = doc.CreateAttribute("motor");
			joint.Attributes.Append(skelAtt1);
			skelAtt1.Value = model.partName;

			XmlAttribute skelAtt2 = doc.CreateAttribute("id");
			joint.Attributes.Append(skelAtt2);
			skelAtt2.Value = model.id.ToString();

			XmlAttribute skelAtt3 = doc.CreateAttribute("id2");
			joint.Attributes.Append(skelAtt3);
			skelAtt3.Value = model.id2.ToString();
		}
		//===========
		// Offset
		XmlElement offsetRoot = doc.CreateElement("OffsetsRoot");
		rootXml.AppendChild(offsetRoot);

		XmlElement offsets = doc.CreateElement("offsets");
		offsetRoot.AppendChild(offsets);
		XmlAttribute offsetAtt = doc.CreateAttribute("angle");
		offsets.Attributes.Append(offsetAtt);
		offsetAtt.Value = data.ToString();

		// write xml to string (need element , attribute write order)
		using (StringWriter sw = new StringWriter()) {
			using (XmlTextWriter xw = new XmlTextWriter(sw)) {
				xw.Formatting = Formatting.Indented;
				doc.WriteTo(xw);
				text = sw.ToString();
			}
		}

		// save
		try{
			File.WriteAllText(filePath, text);
			return true;
		} catch (Exception e) {
			exceptionMessage = e.Message;
			return false;
		}
	}

	/// <summary>
	/// Writes the whole project in the section layout the loaders read, with the root version taken
	/// from VersionStr. Returns false with exceptionMessage set when serialisation fails ten times
	/// or the file write fails.
	/// </summary>
	public static bool Save(Motion2 data, string filePath)
	{
		string text = string.Empty;

		// doc element
		XmlDocument doc = new XmlDocument();

		//xml
		doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", "yes"));

		// Root
		XmlElement rootXml = doc.CreateElement(dataRootElementName);
		doc.AppendChild(rootXml);
		XmlAttribute rootXmlAtt1 = doc.CreateAttribute("name");
		rootXml.Attributes.Append(rootXmlAtt1);
		rootXmlAtt1.Value = "R+Motion";
		XmlAttribute rootXmlAtt2 = doc.CreateAttribute("version");
		rootXml.Attributes.Append(rootXmlAtt2);
		rootXmlAtt2.Value = data.VersionStr;

		// For 2.1.0 and later, the DesignRoot kept by _LoadModel is copied into this document
		// first. The lookup below then finds it and refreshes its attributes and skeleton instead
		// of creating a new element.
		if (data.version >= 210) {
			XmlNode newNode = doc.ImportNode(data.SknData, true);
			rootXml.AppendChild(newNode);
		}
		
		// Desgin Model
		
		XmlElement dmModel = rootXml["DesignRoot"];
		if (dmModel == null) {
			dmModel = doc.CreateElement("DesignRoot");
			rootXml.AppendChild(dmModel);
		}

		// Appending an attribute whose name already exists replaces the old one, so an imported
		// DesignRoot ends up with the current design and controller keys.
		XmlAttribute dmAtt1 = doc.CreateAttribute("name");
		dmModel.Attributes.Append(dmAtt1);
		dmAtt1.Value = data.designKey;

		XmlAttribute dmAtt2 = doc.CreateAttribute("controller");
		dmModel.Attributes.Append(dmAtt2);
		dmAtt2.Value = data.controllerKey;
		
		XmlElement skeletonNode = dmModel["skeleton"];
		if (skeletonNode == null) {
			skeletonNode = doc.CreateElement("skeleton");
			dmModel.AppendChild(skeletonNode);
		}

		// RemoveAll clears the skeleton's existing joints and attributes, so only the current
		// jointData is written, while other children of DesignRoot stay as imported.
		skeletonNode.RemoveAll();

		foreach(Motion2.Joint model in data.jointData) {
			XmlElement joint = doc.CreateElement("joint");
			skeletonNode.AppendChild(joint);
			XmlAttribute skelAtt1 = doc.CreateAttribute("motor");
			joint.Attributes.Append(skelAtt1);
			skelAtt1.Value = model.partName;

			XmlAttribute skelAtt2 = doc.CreateAttribute("id");
			joint.Attributes.Append(skelAtt2);
			skelAtt2.Value = model.id.ToString();

			XmlAttribute skelAtt3 = doc.CreateAttribute("enable");
			joint.Attributes.Append(skelAtt3);
			skelAtt3.Value = model.enable.ToString();

			XmlAttribute skelAtt4 = doc.CreateAttribute("id2");
			joint.Attributes.Append(skelAtt4);
			skelAtt4.Value = model.id2.ToString();

			XmlAttribute skelAtt5 = doc.CreateAttribute("mirror");
			joint.Attributes.Append(skelAtt5);
			skelAtt5.Value = model.mirrorID.ToString();
		}
		
		// Flow
		XmlElement flowRoot = doc.CreateElement("FlowRoot");
		rootXml.AppendChild(flowRoot);
		
		foreach(Motion2.Flow flow in data.flowData) {
			XmlElement flowNode = doc.CreateElement(flowElementName);
			flowRoot.AppendChild(flowNode);
			XmlAttribute flowNodeAtt1 = doc.CreateAttribute("name");
			flowNode.Attributes.Append(flowNodeAtt1);
			flowNodeAtt1.Value = flow.name;
			XmlAttribute flowNodeAtt2 = doc.CreateAttribute("return");
			flowNode.Attributes.Append(flowNodeAtt2);
			flowNodeAtt2.Value = flow.returnIndex.ToString();
			
			XmlElement unitsNode = doc.CreateElement("units");
			flowNode.AppendChild(unitsNode);
			foreach(Motion2.FlowUnit unit in flow.unitList) {
				XmlElement unitNode = doc.CreateElement("unit");
				unitsNode.AppendChild(unitNode);
				// Attributes are appended in a fixed order and then set by position, so index 0 is
				// main through index 5, callSite. Reordering the appends changes which value lands
				// in which attribute.
				unitNode.Attributes.Append(doc.CreateAttribute("main"));
				unitNode.Attributes.Append(doc.CreateAttribute("mainSpeed"));
				unitNode.Attributes.Append(doc.CreateAttribute("loop"));
				unitNode.Attributes.Append(doc.CreateAttribute("exit"));
				unitNode.Attributes.Append(doc.CreateAttribute("exitSpeed"));
				unitNode.Attributes.Append(doc.CreateAttribute("callSite"));
				unitNode.Attributes[0].Value = unit.main.name;
				unitNode.Attributes[1].Value = unit.mainSpeed.ToString();
				unitNode.Attributes[2].Value = unit.loop.ToString();
				// A unit without an exit page is written with an empty exit name.
				unitNode.Attributes[3].Value = unit.exit == null ? string.Empty : unit.exit.name;
				unitNode.Attributes[4].Value = unit.exitSpeed.ToString();
				unitNode.Attributes[5].Value = unit.callSite.ToString();
			}
		}
		
		// Page
		XmlElement pageRoot = doc.CreateElement("PageRoot");
		rootXml.AppendChild(pageRoot);
		
		foreach(Motion2.Page page in data.pageData) {
			XmlElement pageNode = doc.CreateElement(pageElementName);
			pageRoot.AppendChild(pageNode);
			XmlAttribute pageNodeAtt1 = doc.CreateAttribute("name");
			pageNode.Attributes.Append(pageNodeAtt1);
			pageNodeAtt1.Value = page.name;

			XmlElement paramNode = doc.CreateElement("param");
			pageNode.AppendChild(paramNode);
			
			XmlAttribute paramFist = doc.CreateAttribute("compileSize");
			paramNode.Attributes.Append(paramFist);
			paramFist.Value = page.parameter.compileSize.ToString();

			XmlAttribute paramSecond = doc.CreateAttribute("acceleration");
			paramNode.Attributes.Append(paramSecond);
			paramSecond.Value = page.parameter.accelerationLevel.ToString();
			
			XmlAttribute paramThird = doc.CreateAttribute("softness");
			paramNode.Attributes.Append(paramThird);
			paramThird.Value = page.parameter.compliances.ToString();
			
			XmlElement stepsNode = doc.CreateElement("steps");
			pageNode.AppendChild(stepsNode);
			int size = page.stepList.Count;
			for(int i = 0 ; i < size; i++) {
				XmlElement stepNode = doc.CreateElement("step");
				stepsNode.AppendChild(stepNode);
				// As with units, frame and pose are set by their append position 0 and 1.
				stepNode.Attributes.Append(doc.CreateAttribute("frame"));
				stepNode.Attributes.Append(doc.CreateAttribute("pose"));
				stepNode.Attributes[0].Value = page.stepList[i].frame.ToString();
				stepNode.Attributes[1].Value = page.stepList[i].pose.ToString();
			}
		}
		
		// Group
		XmlElement groupRoot = doc.CreateElement("GroupRoot");
		rootXml.AppendChild(groupRoot);
		
		foreach(Motion2.WeightGroup group in data.groupData) {
			XmlElement groupNode = doc.CreateElement(groupElementName);
			groupRoot.AppendChild(groupNode);
			XmlAttribute groupNodeAtt1 = doc.CreateAttribute("name");
			groupNode.Attributes.Append(groupNodeAtt1);
			groupNodeAtt1.Value = group.name;

			XmlElement paramNode = doc.CreateElement("param");
			groupNode.AppendChild(paramNode);

			paramNode.Attributes.Append(doc.CreateAttribute("weights"));
			// The weights come from the group's own ToString, which is the string _LoadGroup
			// passes back to the WeightGroup constructor.
			paramNode.Attributes[0].Value = group.ToString();
		}

		// Bucket

		XmlElement bucketRoot = doc.CreateElement("BucketRoot");
		rootXml.AppendChild(bucketRoot);

		foreach (Motion2.Bucket bucket in data.bucketData)
		{
			XmlElement bucketNode = doc.CreateElement(bucketElementName);
			bucketRoot.AppendChild(bucketNode);
			XmlAttribute bucketNodeAtt1 = doc.CreateAttribute("name");
			bucketNode.Attributes.Append(bucketNodeAtt1);
			bucketNodeAtt1.Value = bucket.name;
			
			XmlElement callflows = doc.CreateElement("callFlows");
			bucketNode.AppendChild(callflows);

			// One callFlow element is written for each stored call index. subIndex is that index's
			// position j in the flow's list, and exitIndices[j] is paired with indices[j], so
			// exitIndices needs at least as many entries. Entries with no flow are skipped.
			for (int i = 0, n = bucket.CallFlows.Count; i < n; i++) {
				Motion2.Flow cf = bucket.CallFlows[i].flow;
				List<int> indices = bucket.CallFlows[i].indices;
				List<int> exitIndices = bucket.CallFlows[i].exitIndices;
				if (cf != null) {
					for (int j = 0; j < indices.Count; j++) {
						XmlElement callNode = doc.CreateElement("callFlow");
						callflows.AppendChild(callNode);
						callNode.Attributes.Append(doc.CreateAttribute("callIndex"));
						callNode.Attributes.Append(doc.CreateAttribute("subIndex"));
						callNode.Attributes.Append(doc.CreateAttribute("exitIndex"));
						callNode.Attributes.Append(doc.CreateAttribute("flow"));
						callNode.Attributes[0].Value = indices[j].ToString();
						callNode.Attributes[1].Value = j.ToString();
						callNode.Attributes[2].Value = exitIndices[j].ToString();
						callNode.Attributes[3].Value = cf.name;
					}
				}
			}
		}
		
		// may be save fail.
		bool saveOk = false;
		int saveopportunity = 0;
		// Serialising is attempted up to 10 times; if every attempt fails, nothing is written and
		// false is returned.
		while (saveOk == false && saveopportunity < 10) {
			// Each attempt starts with a fresh writer; text is assigned only when WriteTo
			// completes.
			using (StringWriter sw = new StringWriter()) {
				using (XmlTextWriter xw = new XmlTextWriter(sw)) {
					try {
						xw.Formatting = Formatting.Indented;
						doc.WriteTo(xw);
						text = sw.ToString();
						saveOk = true;
					} catch (Exception e) {
						saveOk = false;
						exceptionMessage = e.Message;
					}
				}
			}
			saveopportunity++;
		}
		if (!saveOk) {
			return false;
		}
		
		// save
		try{
			File.WriteAllText(filePath, text);
			return true;
		} catch (Exception e){
			exceptionMessage = e.Message;
			return false;
		}
	}
}
