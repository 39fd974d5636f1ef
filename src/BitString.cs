/// <summary>
/// Plain pair of two integers, len and val, with no behaviour.
/// </summary>
internal struct BitString
{
	public int len;
	public int val;
}
