/*
 * Holds an array of bundle hash records, empty by default, as one stored object.
 */
using NinjaWarriorClassLib.Reply;

public class AssetBundleHashContainer
{
	public NWAssetBundleHashData[] contents = new NWAssetBundleHashData[0];

	public AssetBundleHashContainer ()
	{
	}
	
	public AssetBundleHashContainer (NWAssetBundleHashData[] contents)
	{
		this.contents = contents;
	}
}
