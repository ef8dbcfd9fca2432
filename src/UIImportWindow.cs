using UnityEngine;

/// <summary>
/// Import window 클래스
/// </summary>
public class UIImportWindow : MotionWindowBase
{
	[SerializeField]
	private UIList3 _candidateFlowList;			//가져오기 Flow 후보 리스트
	
	[SerializeField]
	private UIList3 _myFlowList;				//Flow 리스트
	
	[SerializeField]
	private UIList3 _candidatePageList;			//가져오기 Page 후보 리스트
	
	[SerializeField]
	private UIList3 _myPageList;				//Page 리스트
	
	/// <summary>
	/// Flow 후보 리스트.
	/// </summary>
	public UIList3 CandidateFlowList
	{
		get { return _candidateFlowList; }
		set { _candidateFlowList = value; }
	}
	
	/// <summary>
	/// Flow 리스트;
	/// </summary>
	public UIList3 MyFlowList
	{
		get { return _myFlowList; }
		set { _myFlowList = value; }
	}
	
	/// <summary>
	/// Page 후보 리스트
	/// </summary>
	public UIList3 CandidatePageList
	{
		get { return _candidatePageList; }
		set { _candidatePageList = value; }
	}
	
	/// <summary>
	/// Page 리스트
	/// </summary>
	public UIList3 MyPageList
	{
		get { return _myPageList; }
		set { _myPageList = value; }
	}
}
