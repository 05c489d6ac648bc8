
/// <summary>
/// Holds two flags about trial content; set copies both from another instance.
/// </summary>
internal class TrialContentInfo
{
	public bool hasRegularÄEItems;
	public bool hasRegularÅOItems;

	public TrialContentInfo()
	{
	}

	public void set(TrialContentInfo info)
	{
		this.hasRegularÄEItems = info.hasRegularÄEItems;
		this.hasRegularÅOItems = info.hasRegularÅOItems;
	}
}
