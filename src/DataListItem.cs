/*
 * Holds one list row's attribute values in an ArrayList, built either as N nulls or as an
 * element-by-element shallow copy of another row.
 */
using System.Collections;

public class DataListItem
{
	public ArrayList attributes;

	public DataListItem(int attributeCount)
	{
		this.attributes = new ArrayList();
		for (int i = 0; i < attributeCount; i++)
		{
			this.attributes.Add(null);
		}
	}

	public DataListItem(DataListItem dataListItem)
	{
		this.attributes = new ArrayList();
		foreach (object obj in dataListItem.attributes)
		{
			this.attributes.Add(obj);
		}
	}
}
