/// <summary>
/// Looks up an id range by name in a fixed table of bounds. GetMin and GetMax each scan the table
/// for an exact, case-sensitive name match. When no entry matches, they fall back to the first
/// entry, whose range is 0 to 25.
/// </summary>
public static class IdChecker
{
	public class IdBound
	{
		public string boundName;
		public int idMin = 0;
		public int idMax = 25;
	}
	public static readonly IdBound[] bounds = 
	{
		new IdBound(){
			idMax = 25,
			boundName = "Default"
		},
		new IdBound() {
			idMin = 3, idMax = 10,
			boundName = "CM-200"
		}
	};
	
	public static int GetMin(string boundName)
	{
		foreach (var bound in bounds)
		{
			if (bound.boundName.Equals(boundName))
			{
				return bound.idMin;
			}
		}
		return bounds[0].idMin;
	}
	
	public static int GetMax(string boundName)
	{
		foreach (var bound in bounds)
		{
			if (bound.boundName.Equals(boundName))
			{
				return bound.idMax;
			}
		}
		return bounds[0].idMax;
	}
}
