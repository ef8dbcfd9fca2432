using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Bucket (motion group) screen. bucketList rows hold the name at 0 and the Motion2.Bucket at 1.
/// addedFlowList shows the call flows of a bucket, one row per call site of each flow, with the
/// Index.CallFlow columns: call index, sub index (0 for the flow's start, then one per call site),
/// exit index (0 = none), flow name and the Motion2.Flow. Picking a bucket shows it there; the
/// editor (candidateFlowWindow) works on Bucket, a new bucket or a copy of the picked one, whose
/// flows, call indices and order change only there, with candidateFlowList holding the flows of
/// the project that are not in it yet. GUIMain applies the edit with NewBucket or EditBucket.
/// </summary>
public class UIBucketWindow : MotionWindowBase
{
	#region INSPECTOR

	public UIList3 bucketList;
	public Window candidateFlowWindow;
	public UIList3 candidateFlowList;
	public UIList3 addedFlowList;
	public UIValueInputWindow indexEditWindow;

	[SerializeField]
	private UILabel _nameLabel;

	#endregion

	#region FIELD

	/// <summary>
	/// The bucket the editor works on.
	/// </summary>
	private Motion2.Bucket _bucket;

	/// <summary>
	/// The bucket addedFlowList shows.
	/// </summary>
	private Motion2.Bucket _shownBucket;

	private bool _ignorePickAddedFlowCallback;

	#endregion

	#region GETTER

	public Motion2.Bucket Bucket
	{
		get
		{
			return _bucket;
		}
		set
		{
			_bucket = value;
		}
	}

	/// <summary>
	/// True while a new bucket is being made, false while the picked one is edited.
	/// </summary>
	public bool NewOrEdit { get; set; }

	public string NameInputText
	{
		get
		{
			return _nameLabel.text;
		}
		set
		{
			_nameLabel.text = value;
		}
	}

	/// <summary>
	/// The picked bucket row, or null when none is picked.
	/// </summary>
	public UIItemBase SelectedBucket
	{
		get
		{
			return bucketList.PickedItem;
		}
	}

	public string SelectedBucketName
	{
		get
		{
			return SelectedBucket.GetData<string>(0);
		}
	}

	public bool IsNotPickedBucket
	{
		get
		{
			return bucketList.PickedItems.Count == 0;
		}
	}

	public bool IsNotPickedCandidateFlow
	{
		get
		{
			return candidateFlowList.PickedItems.Count == 0;
		}
	}

	public bool IsNotPickedAddedFlow
	{
		get
		{
			return addedFlowList.PickedItems.Count == 0;
		}
	}

	#endregion

	#region LIST

	public void Clear()
	{
		if (candidateFlowWindow.IsOpened)
		{
			candidateFlowWindow.Close();
		}
		bucketList.Clear();
		candidateFlowList.Clear();
		ClearAddedFlowList();
		_bucket = null;
		NameInputText = string.Empty;
	}

	public void ClearAddedFlowList()
	{
		addedFlowList.Clear();
		_shownBucket = null;
	}

	public void LoadBucketList(List<Motion2.Bucket> buckets)
	{
		bucketList.Clear();

		for (int i = 0; i < buckets.Count; i++)
		{
			_FitCallSites(buckets[i]);

			DataListItem data = new DataListItem(2);
			data.attributes[0] = buckets[i].name;
			data.attributes[1] = buckets[i];

			bucketList.AddItem();
			bucketList.Bind(i, data);
		}

		bucketList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
	}

	#endregion

	#region EDITOR

	public void OpenBucketEditor()
	{
		candidateFlowWindow.Open();
		_LoadCandidateFlowList();
		_ShowBucket(_bucket);
	}

	/// <summary>
	/// Also empties the flow rows; Repick shows the picked bucket again.
	/// </summary>
	public void CloseBucketEditor()
	{
		if (candidateFlowWindow.IsOpened)
		{
			candidateFlowWindow.Close();
		}
		candidateFlowList.Clear();
		ClearAddedFlowList();
	}

	/// <summary>
	/// Picks the picked bucket again so the pick handlers run again.
	/// </summary>
	public void Repick()
	{
		if (IsNotPickedBucket)
			return;

		UIItemBase item = SelectedBucket;
		bucketList.Pick(item, item.SelectedState);
	}

	public void NewBucket()
	{
		_bucket.name = NameInputText;

		DataListItem data = new DataListItem(2);
		data.attributes[0] = _bucket.name;
		data.attributes[1] = _bucket;
		GUIMain.NewBucket(bucketList, data);
	}

	/// <summary>
	/// The edited copy replaces the picked row's bucket.
	/// </summary>
	public void EditBucket()
	{
		UIItemBase item = SelectedBucket;

		_bucket.name = NameInputText;
		item.SetData(0, _bucket.name);
		item.SetData(1, _bucket);
	}

	public void DeleteBucket()
	{
		GUIMain.DeleteBucket(bucketList);

		if (IsNotPickedBucket)
		{
			ClearAddedFlowList();
		}
	}

	/// <param name="data">the row data of the bucket to copy</param>
	/// <param name="itemID">the ItemID of that row; the copy goes after it</param>
	public void DuplicateBucket(string newName, DataListItem data, int itemID)
	{
		Motion2.Bucket newBucket = new Motion2.Bucket(newName, data.attributes[1] as Motion2.Bucket);

		DataListItem newData = new DataListItem(2);
		newData.attributes[0] = newName;
		newData.attributes[1] = newBucket;
		GUIMain.InsertBucket(bucketList, newData, itemID);
	}

	/// <summary>
	/// Each picked candidate flow joins the edited bucket with a new call index and no exit index
	/// for every call site it has.
	/// </summary>
	public void AddFlow()
	{
		foreach (UIItemBase item in candidateFlowList.PickedItems)
		{
			Motion2.Flow flow = item.GetData<Motion2.Flow>(1);
			for (int i = 0, count = flow.GetCallSiteCount(); i < count; i++)
			{
				_bucket.AddCallFlow(flow);
				_bucket.AddExitFlow(flow, 0);
			}
		}

		_LoadCandidateFlowList();
		_ShowBucket(_bucket);
	}

	/// <summary>
	/// The flows of the picked rows leave the edited bucket with all their call sites.
	/// </summary>
	public void RemoveFlow()
	{
		List<Motion2.Flow> flows = new List<Motion2.Flow>();
		foreach (UIItemBase item in addedFlowList.PickedItems)
		{
			Motion2.Flow flow = item.GetData<Motion2.Flow>((int)Index.CallFlow.Data);
			if (!flows.Contains(flow))
			{
				flows.Add(flow);
			}
		}

		foreach (Motion2.Flow flow in flows)
		{
			_bucket.RemoveCallFlow(flow);
		}

		_LoadCandidateFlowList();
		_ShowBucket(_bucket);
	}

	#endregion

	#region EVENT

	/// <summary>
	/// Picking a bucket shows its flows, unless the editor is showing the bucket being edited.
	/// </summary>
	public void RegisterOnPickBucket()
	{
		bucketList.onPick += (UIItemBase item) =>
		{
			if (candidateFlowWindow.IsOpened)
				return;

			if (IsNotPickedBucket)
			{
				ClearAddedFlowList();
				return;
			}

			_ShowBucket(SelectedBucket.GetData<Motion2.Bucket>(1));
		};
	}

	/// <summary>
	/// The rows of one flow are picked and released together, since a flow joins and leaves a
	/// bucket with all its call sites.
	/// </summary>
	public void RegisterOnPickAddedFlow()
	{
		addedFlowList.onPick += (UIItemBase item) =>
		{
			if (_ignorePickAddedFlowCallback)
				return;

			_ignorePickAddedFlowCallback = true;

			Motion2.Flow flow = item.GetData<Motion2.Flow>((int)Index.CallFlow.Data);
			foreach (UIItemBase row in addedFlowList.items)
			{
				if (row != item && row.GetData<Motion2.Flow>((int)Index.CallFlow.Data) == flow && row.SelectedState != item.SelectedState)
				{
					addedFlowList.ForcePick(row, item.SelectedState);
				}
			}

			_ignorePickAddedFlowCallback = false;
		};
	}

	/// <summary>
	/// Dropping rows in the editor reorders the edited bucket's flows by where their first rows now
	/// are. The rows are then shown again from the bucket, so each flow's call sites stay together.
	/// </summary>
	public void RegisterOnUpdateAddedFlow()
	{
		addedFlowList.onDrop += () =>
		{
			if (_shownBucket == null)
				return;

			if (candidateFlowWindow.IsOpened && _shownBucket == _bucket)
			{
				List<Motion2.CallFlow> callFlows = new List<Motion2.CallFlow>();
				foreach (UIItemBase row in addedFlowList.items)
				{
					int index = _bucket.IndexOf(row.GetData<Motion2.Flow>((int)Index.CallFlow.Data));
					if (!callFlows.Contains(_bucket.CallFlows[index]))
					{
						callFlows.Add(_bucket.CallFlows[index]);
					}
				}
				_bucket.CallFlows.Clear();
				_bucket.CallFlows.AddRange(callFlows);
			}

			_ShowBucket(_shownBucket);
		};
	}

	#endregion

	#region PRIVATE

	/// <summary>
	/// The project's flows, in the flow list's order, that the edited bucket does not hold.
	/// </summary>
	private void _LoadCandidateFlowList()
	{
		candidateFlowList.Clear();

		Motion2.Flow[] flows = MotionGUI.flowWindow.flowList.GetColumns<Motion2.Flow>(1);
		int row = 0;
		for (int i = 0; i < flows.Length; i++)
		{
			if (_bucket.IndexOf(flows[i]) >= 0)
				continue;

			DataListItem data = new DataListItem(2);
			data.attributes[0] = flows[i].name;
			data.attributes[1] = flows[i];

			candidateFlowList.AddItem();
			candidateFlowList.Bind(row, data);
			row++;
		}

		candidateFlowList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
	}

	private void _ShowBucket(Motion2.Bucket bucket)
	{
		addedFlowList.Clear();
		_shownBucket = bucket;
		if (bucket == null)
			return;

		_FitCallSites(bucket);

		int row = 0;
		foreach (Motion2.CallFlow callFlow in bucket.CallFlows)
		{
			for (int sub = 0; sub < callFlow.indices.Count; sub++)
			{
				DataListItem data = new DataListItem(5);
				data.attributes[(int)Index.CallFlow.CallIndex] = callFlow.indices[sub];
				data.attributes[(int)Index.CallFlow.SubIndex] = sub;
				data.attributes[(int)Index.CallFlow.ExitIndex] = callFlow.exitIndices[sub];
				data.attributes[(int)Index.CallFlow.Name] = callFlow.flow.name;
				data.attributes[(int)Index.CallFlow.Data] = callFlow.flow;

				UIListItem3 item = addedFlowList.AddItem();
				addedFlowList.Bind(row, data);
				_RegisterIndexButtons(item as UICallFlowListItem2);
				row++;
			}
		}

		addedFlowList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
	}

	/// <summary>
	/// Keeps one call index and one exit index per call site of each flow, as the compiler reads
	/// them: RefreshIndex drops the ones of call sites the flow no longer has, and call sites added
	/// to the flow since get a new call index and no exit index.
	/// </summary>
	private static void _FitCallSites(Motion2.Bucket bucket)
	{
		bucket.RefreshIndex();

		foreach (Motion2.CallFlow callFlow in bucket.CallFlows)
		{
			int count = callFlow.flow.GetCallSiteCount();
			while (callFlow.indices.Count < count)
			{
				bucket.AddCallFlow(callFlow.flow);
			}
			while (callFlow.exitIndices.Count < count)
			{
				bucket.AddExitFlow(callFlow.flow, 0);
			}
		}
	}

	private void _RegisterIndexButtons(UICallFlowListItem2 row)
	{
		if (row == null)
			return;

		// Assigned, not added, so a reused row does not keep handlers of its earlier use.
		row.indexButton.onClick = () => _EditIndex(row, row.indexButton, false);
		row.exitIndexButton.onClick = () => _EditIndex(row, row.exitIndexButton, true);
	}

	/// <summary>
	/// In the editor, a row's index buttons open indexEditWindow on the call or exit index of that
	/// call site. An index another call site holds is swapped with it (Bucket.ChangeIndex,
	/// ChangeExitIndex). A call index starts at 1; exit index 0 means no exit.
	/// </summary>
	private void _EditIndex(UICallFlowListItem2 row, UICommonButton button, bool isExit)
	{
		if (!candidateFlowWindow.IsOpened)
			return;

		Motion2.Bucket bucket = _bucket;
		// Rows follow the bucket's call sites in order, so the row's ItemID counts the call (or
		// exit) indices before it, as ChangeIndex and ChangeExitIndex count them.
		int itemID = row.ItemID;
		int current = row.GetData<int>(isExit ? (int)Index.CallFlow.ExitIndex : (int)Index.CallFlow.CallIndex);

		indexEditWindow.Initialize(current);
		indexEditWindow.defaultValue = current;
		indexEditWindow.numericInput.onSubmit = (string input) =>
		{
			int newIdx = indexEditWindow.Value;
			if (newIdx == current)
				return;

			if (newIdx < (isExit ? 0 : 1))
			{
				GUIMainBase.Log(GUIMainBase.LogType.Error, isExit ? "The exit index must be 0 or more." : "The call index must be 1 or more.");
				return;
			}

			int order;
			bool swappedExit;
			if (isExit)
			{
				bucket.ChangeExitIndex(itemID, newIdx, out order, out swappedExit);
			}
			else
			{
				bucket.ChangeIndex(itemID, newIdx, out order, out swappedExit);
			}

			if (_shownBucket == bucket)
			{
				_ShowBucket(bucket);
			}
		};
		indexEditWindow.transform.position = new Vector3(button.transform.position.x, button.transform.position.y, indexEditWindow.transform.position.z);
		indexEditWindow.Open();
	}

	#endregion
}
