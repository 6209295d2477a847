/// <summary>
/// Chat modes. Channel comes first, so a new ChattingInfo starts in channel mode, as the input's
/// default label does.
/// </summary>
public enum ChatType
{
	Channel,
	Whisper,
	Guild
}
