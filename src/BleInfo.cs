/*
 * Serializable holder for a uuid, name and address, printed as the name above the address.
 */
using UnityEngine;

[System.Serializable]
public class BleInfo
{
    public string uuid;
    public string name;
    public string address;

    public BleInfo(string uuid, string name, string address)
    {
        this.uuid = uuid;
        this.name = name;
        // The address is stored upper-cased, and a null address throws here because ToUpper is
        // called on it.
        this.address = address.ToUpper();
    }

    public override string ToString()
    {
        return string.Format("{0}\n{1}", name, address);
    }
}
