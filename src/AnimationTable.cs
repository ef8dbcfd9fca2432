/*
 * Keeps a table of bounded integer control items keyed by address, and mirrors the goal-position
 * slot into a servo. CtrlItem holds a value that its Value setter clamps to the item's min and
 * max. CtrlTable builds a Hashtable from its items array on first use or on RefreshTable, and
 * resets every item to its initial value when it does. Writing or reading the address that equals
 * GoalPositionAddress for the selected address type also pushes the value to the servo, or pulls
 * it from the servo, when one is assigned.
 */
using UnityEngine;
using System.Collections;


[System.Serializable]
public class CtrlItem
{
	public int    address;
	public string name;
	public int    initValue;
	public int    minValue;
	public int    maxValue;
	
	private int   _value;

	
	//<++++++++++++++++++++++++++++++++++++++++++++++>//
	// Constructor                                    //
	//<++++++++++++++++++++++++++++++++++++++++++++++>//
	
	public CtrlItem (int addr, string name, int init, int min, int max)
	{
		this.address    = addr;
		this.name       = name;
		this.initValue  = init;
		this.minValue   = min;
		this.maxValue   = max;
		
		Reset();
	}
	
	
	//<++++++++++++++++++++++++++++++++++++++++++++++>//
	// methods                                        //
	//<++++++++++++++++++++++++++++++++++++++++++++++>//
	
	public void Reset()
	{
		// Reset assigns initValue directly, without the clamp that the Value setter applies.
		_value = initValue;
	}
	
	
	//<----------------------------------------------> set/get
	
	public int Value
	{
		// Example: with min 0 and max 1023, setting 2000 stores 1023 and setting -5 stores 0.
		set { _value = Mathf.Clamp(value, minValue, maxValue); }
		get { return _value; }
	}
}

public class CtrlTable : CachedComponentBase 
{
	//<++++++++++++++++++++++++++++++++++++++++++++++>//
	// fields                                         //
	//<++++++++++++++++++++++++++++++++++++++++++++++>//
	
	public AddressType    addressType = AddressType.Dynamixel1;
	public ServoController servo;
	
	 [SerializeField] public
	CtrlItem[] items;
	
	private Hashtable _hashTable;
	
	
	/// <summary>
	/// If two items share an address, Hashtable.Add throws. Each call also resets all items, so
	/// values written earlier are lost.
	/// </summary>
	public void RefreshTable()
	{
		if(_hashTable == null)
			_hashTable = new Hashtable();
		_hashTable.Clear();
		
		foreach(CtrlItem item in items)
		{
			item.Reset();
			_hashTable.Add(item.address, item);
		}
	}

	
	//<++++++++++++++++++++++++++++++++++++++++++++++>//
	// methods                                        //
	//<++++++++++++++++++++++++++++++++++++++++++++++>//
	
	public CtrlItem GetItem(int address)
	{
		if(_hashTable == null) RefreshTable();
		
		// The Hashtable indexer returns null when no item has that address.
		return (CtrlItem)_hashTable[address];
	}
	
	public void WriteItemValue(int address, int value)
	{
		if(_hashTable == null) RefreshTable();
		
		// The address must exist in the table. A missing one yields null, and the next line then
		// throws.
		CtrlItem item = (CtrlItem)_hashTable[address];
		item.Value = value;
		if((addressType == AddressType.Dynamixel1 && item.address == 30) ||
		   (addressType == AddressType.Dynamixel2 && item.address == 116))
		{
			if(servo != null) servo.GoalValue = item.Value;
		}
	}
	
	public int ReadItemValue(int address)
	{
		if(_hashTable == null) RefreshTable();
		
		CtrlItem item = (CtrlItem)_hashTable[address];
		if((addressType == AddressType.Dynamixel1 && item.address == 30) ||
		   (addressType == AddressType.Dynamixel2 && item.address == 116))
		{
			// This goes through the Value setter, so a servo goal outside the item's range is
			// clamped before it is returned.
			if(servo != null) item.Value = servo.GoalValue;
		}
		return item.Value;
	}

	public void RefreshEmulator()
	{
		if(servo != null) servo.Refresh();
	}
	
	
	//<----------------------------------------------> set/get
	
	public int IdAddress
	{
		get { if(addressType == AddressType.Dynamixel1) return 3;
			  if(addressType == AddressType.Dynamixel2) return 7;
			  return -1;
		}
	}
	
	public int TorqueEnableAddress
	{
		get { if(addressType == AddressType.Dynamixel1) return 24;
			  if(addressType == AddressType.Dynamixel2) return 64;
			  return -1;
		}
	}
	
	public int GoalPositionAddress
	{
		get { if(addressType == AddressType.Dynamixel1) return 30;
			  if(addressType == AddressType.Dynamixel2) return 116;
			  return -1;
		}
	}
	
	public int GoalVelocityAddress
	{
		get { if(addressType == AddressType.Dynamixel1) return 32;
			  if(addressType == AddressType.Dynamixel2) return 104;
			  return -1;
		}
	}
}
