/// <summary>
/// Column indexes of the port list (Type, Content), the compliance list (Type1, Type2) and the
/// design joint list (Id, Name, Enable, Data; EnumCount is its column count).
/// </summary>
public static class ControlY3
{
	public enum ColumnLabel
	{
		Type = 0,
		Content = 1,

		Type1 = 0,
		Type2 = 1,

		Id = 0,
		Name = 1,
		Enable = 2,
		Data = 3,
		EnumCount = 4
	}
}

/// <summary>
/// Column indexes of list rows.
/// </summary>
public static class Index
{
	/// <summary>
	/// A call-flow row: call index, sub index, exit index, name and the Motion2.Flow.
	/// </summary>
	public enum CallFlow
	{
		CallIndex = 0,
		SubIndex = 1,
		ExitIndex = 2,
		Name = 3,
		Data = 4
	}
}

/// <summary>
/// Columns of JointListWindow's joint list.
/// </summary>
public static class UI_ConnectJointList
{
	public enum Column
	{
		INDEX = 0,
		NAME = 1,
		ID = 2
	}
}

/// <summary>
/// Columns of IDSettingsWindow's id list.
/// </summary>
public static class UI_IDSettingsList
{
	public enum Column
	{
		ID = 0,
		MIRROR = 1,
		JOINT = 2
	}
}

/// <summary>
/// Attributes of JointLinkWindow's tree rows.
/// </summary>
public static class UI_JointLinkTreeView
{
	public enum Column
	{
		NAME = 0,
		ID = 1,
		TYPE = 2,
		NODE = 3
	}
}
