/// <summary>
/// Clear record of one stage type, read from the server's stage_type_clear_records by JsonMapper.
/// The spelling of the name is the one every caller uses.
/// </summary>
public class StageTypeClearReocrd
{
	public int clear_count;
	public int highpass;
}
