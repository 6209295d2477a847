/*
 * Builds system chat messages from templates in the SystemChat JSON by replacing the %User%,
 * %Content%, %Grade%, %Character% and %Channel% placeholders, and returns fixed error texts read
 * directly by key.
 */
using System;
using LitJson;
using UnityEngine;


using Random = UnityEngine.Random;

public class IOSystemChat : BaseJsonIO<IOSystemChat>
{
	private readonly string FILE_NAME = "SystemChat";

	public IOSystemChat()
	{
		Load(FILE_NAME);
	}
    
	public string EnterChannelString(string user, string channel)
	{
		// The template is coloured yellow before substitution, so the inserted user and channel
		// names end up inside the coloured text.
		var strProtocol = ChatTextInput.ColorString(data["SEnter"].ToString(), Color.yellow);
        
		// String.Replace substitutes every occurrence, so a template may repeat a placeholder.
		strProtocol = strProtocol.Replace("%User%", user);
		strProtocol = strProtocol.Replace("%Channel%", channel);
        
		return  strProtocol;
	}

	public string GetHeroString(string user, string content,string grade, string heroName)
	{
		var strProtocol = data["SHero"].ToString();

		strProtocol = strProtocol.Replace("%User%", user);
		strProtocol = strProtocol.Replace("%Content%", content);
		strProtocol = strProtocol.Replace("%Grade%", grade);
		strProtocol = strProtocol.Replace("%Character%", heroName);

		return strProtocol;
	}
	/// <summary>
	/// Uses the same %Character% placeholder as hero messages and fills it with the equipment name.
	/// </summary>
	public string GetEquipmentString(string user, string content, string grade, string equipmentName)
	{
		var strProtocol = data["SEquip"].ToString();

		strProtocol = strProtocol.Replace("%User%", user);
		strProtocol = strProtocol.Replace("%Content%", content);
		strProtocol = strProtocol.Replace("%Grade%", grade);
		strProtocol = strProtocol.Replace("%Character%", equipmentName);

		return strProtocol;
	}

    

	/// <summary>
	/// These getters return the stored text as is, with no placeholder substitution.
	/// </summary>
	public string NotFoundWhisperTouser()
	{
        
		return data["EUser"].ToString();
	}

	public string GuildError()
	{
        
		return data["EGuild"].ToString();
	}

	public string ChannelNameSizeError()
	{
        
		return data["EChSize"].ToString();
	}

	public string ChannelNameCharacterError()
	{
        
		return data["EChWord"].ToString();
	}

	public string WarnningChatPapers()
	{
        
		return data["EPaper"].ToString();
	}

	public string NetworkIsUnstable()
	{
        
		return data["ENetwork"].ToString();
	}

	public string ChatInputIsEmpty()
	{
        
		return data["EInput"].ToString();
	}
}
