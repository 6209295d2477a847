/*
 * Exposes single settings from the "GuildBaseInfo" JSON table, one getter per top-level key. Each
 * getter indexes the root `data` by a fixed key and returns a fallback if the result is null. The
 * fallback is -1 for the account-level and member-limit getters, null for the three list getters,
 * and 0 or 0.0f for the rest. The list getters copy every element of a JSON array into a new
 * List<int>, so callers get a fresh list on each call.
 */
using UnityEngine;
using LitJson;

namespace TELRIVIO
{
public class IOGuildBaseInfo : BaseJsonIO<IOGuildBaseInfo>
{
    private static readonly string FILE_NAME		= "GuildBaseInfo";

    /// <summary>
    /// Key strings must match the JSON exactly. Several getter names below differ from the key they
    /// read, so the key constant is the reliable guide.
    /// </summary>
    private static readonly string REQUIRED_ACCOUNTLEVEL    = "RequiredAccountLevel";
    private static readonly string GUILD_MEMBER_LIMIT   = "GuildMemberLimit";
    private static readonly string GUILD_COIN_DONATION   = "GuildCoinDonation";
    private static readonly string GUILD_COINBOX_LIMIT  = "GuildCoinBoxLimit";
    private static readonly string GUILD_COINDONATION_BONUS = "GuildCoinDonationBonus";
    private static readonly string GUILD_MEMBER_EXP     = "GuildMemberExp";
    private static readonly string GUILD_COINDONATION_EXP = "GuildCoinDonationExp";
    private static readonly string GUILD_FOUNDATION_COST = "GuildFoundationCost";
    private static readonly string GUILDMARK_CHANGCOST   = "GuildMarkChangeCost";
    private static readonly string GUILDBOXCOST         = "GuildBoxCost";
    private static readonly string GUILD_POSTCOST       = "GuildPostCost";
    private static readonly string PRAISE_RECEIVE_STAMINA = "PraiseReceiveStamina";
    private static readonly string PRAISE_SEND_STAMINA  = "PraiseSendStamina";
    private static readonly string CONTRIBUTION_BY_GUILDCOIN= "ContributionByGuildCoin";
    private static readonly string CONTRIBUTION_BY_PRAISERECEIVE = "ContributionByPraiseReceive";
    private static readonly string CONTRIBUTION_BY_GUILDRAID= "ContributionByGuildRaid";
    private static readonly string CONTRIBUTION_BY_GUILDWAR = "ContributionByGuildWar";
    private static readonly string CONTRIBUTION_BY_RESET = "ContributionByReset";
    //==============================================================================
    //--
    //-- Constructor & Destructor
    //--
    //==============================================================================
    public IOGuildBaseInfo()
    {
        Load(FILE_NAME);
    }
	//===============================================================================
	//===============================================================================
    public int GetRequiredAccountLevel()
    { 
        // Falls back to -1 rather than 0, so a caller can tell a missing setting from a stored 0.
        JsonData jsonData = data[REQUIRED_ACCOUNTLEVEL];
        if (jsonData == null)
            return -1;

        return (int)jsonData;
    }
	//===============================================================================
	//===============================================================================
    public int GetGuildMemberLimit()
    { 
        // Uses the same -1 fallback as GetRequiredAccountLevel.
        JsonData jsonData = data[GUILD_MEMBER_LIMIT];
        if (jsonData == null)
            return -1;

        return (int)jsonData;
    }
    //===============================================================================
    //===============================================================================
    public System.Collections.Generic.List<int> GetGuildConinDonation() 
    { 
        // The list is allocated before the null check and is discarded when the key is missing.
        System.Collections.Generic.List<int> temp = new System.Collections.Generic.List<int>();

        JsonData jsonData = data[GUILD_COIN_DONATION];

        if (jsonData == null)
            return null;

        // For example, a stored array [100, 500, 1000] gives a list of three ints in the same
        // order.
        for(int i = 0; i < jsonData.Count; i++)
        {
            temp.Add((int)jsonData[i]);
        }
        return temp;
    }
	//===============================================================================
	//===============================================================================
    public int GetGuildCoinBoxLimit() 
    { 
        // Returns 0 when the key is absent, so an absent limit and a stored limit of 0 look the
        // same.
        JsonData jsonData = data[GUILD_COINBOX_LIMIT];
        if (jsonData == null)
            return 0;

        return (int)jsonData;
    }
	//===============================================================================
	//===============================================================================
    public int GetGuildDominationBonus()
    { 
        // Despite the method name, reads the GuildCoinDonationBonus key.
        JsonData jsonData = data[GUILD_COINDONATION_BONUS];
        if (jsonData == null)
            return 0;

        return (int)jsonData;
    }
	//===============================================================================
	//===============================================================================
    public int GetGuildMemberExp() 
    { 
        // Reads GuildMemberExp, falling back to 0.
        JsonData jsonData = data[GUILD_MEMBER_EXP];
        if (jsonData == null)
            return 0;

        return (int)jsonData;
    }
	//===============================================================================
	//===============================================================================
    public int GetGuildCoinDonationExp()
    { 
        // Reads GuildCoinDonationExp, falling back to 0.
        JsonData jsonData = data[GUILD_COINDONATION_EXP];
        if (jsonData == null)
            return 0;

        return (int)jsonData;
    }

	//===============================================================================
	//===============================================================================
    public int GetGuildFoundationCost()
    { 
        // Reads GuildFoundationCost, falling back to 0.
        JsonData jsonData = data[GUILD_FOUNDATION_COST];
        if (jsonData == null)
            return 0;

        return (int)jsonData;
    }
	//===============================================================================
	//===============================================================================
    public int GetGuildMarkChangeCost() 
    { 
        // Reads the GuildMarkChangeCost key.
        JsonData jsonData = data[GUILDMARK_CHANGCOST];
        if (jsonData == null)
            return 0;

        return (int)jsonData;
    }
	//===============================================================================
	//===============================================================================
    public int GetGuildBoxCost()
    { 
        // Reads GuildBoxCost.
        JsonData jsonData = data[GUILDBOXCOST];
        if (jsonData == null)
            return 0;

        return (int)jsonData;
    }
	//===============================================================================
	//===============================================================================
    public int GetGuildPostCost() 
    { 
        // Reads GuildPostCost.
        JsonData jsonData = data[GUILD_POSTCOST];
        if (jsonData == null)
            return 0;

        return (int)jsonData;
    }
	//===============================================================================
	//===============================================================================
    public int GetGuildReceiveStamina()
    { 
        // Reads the PraiseReceiveStamina key.
        JsonData jsonData = data[PRAISE_RECEIVE_STAMINA];
        if (jsonData == null)
            return 0;

        return (int)jsonData;
    }
	//===============================================================================
	//===============================================================================
    public int GetGuildSendStamina() 
    { 
        // Reads the PraiseSendStamina key.
        JsonData jsonData = data[PRAISE_SEND_STAMINA];
        if (jsonData == null)
            return 0;

        return (int)jsonData;
    }
    //===============================================================================
    //===============================================================================
    public System.Collections.Generic.List<int> GetGuildContributinGuildCoin() 
    { 
        // Same array-to-list conversion as GetGuildConinDonation, applied to
        // ContributionByGuildCoin; returns null when the key is missing.
        System.Collections.Generic.List<int> temp = new System.Collections.Generic.List<int>();

        JsonData jsonData = data[CONTRIBUTION_BY_GUILDCOIN];

        if (jsonData == null)
            return null;

        for(int i = 0; i < jsonData.Count; i++)
        {
            temp.Add((int)jsonData[i]);
        }
        return temp;
    }
	//===============================================================================
	//===============================================================================
    public int GetGuildPraiseReceive()
    { 
        // Reads ContributionByPraiseReceive as a single int, not a list.
        JsonData jsonData = data[CONTRIBUTION_BY_PRAISERECEIVE];
        if (jsonData == null)
            return 0;

        return (int)jsonData;
    }
    //===============================================================================
    //===============================================================================
    public System.Collections.Generic.List<int> GetGuildContributinRaid() 
    { 
        // Reads ContributionByGuildRaid as a list in array order; returns null when absent.
        System.Collections.Generic.List<int> temp = new System.Collections.Generic.List<int>();

        JsonData jsonData = data[CONTRIBUTION_BY_GUILDRAID];

        if (jsonData == null)
            return null;

        for(int i = 0; i < jsonData.Count; i++)
        {
            temp.Add((int)jsonData[i]);
        }
        return temp;
    }
	//===============================================================================
	//===============================================================================
    public int GetGuildContributinWar() 
    { 
        // Reads ContributionByGuildWar as a single int.
        JsonData jsonData = data[CONTRIBUTION_BY_GUILDWAR];
        if (jsonData == null)
            return 0;

        return (int)jsonData;
    }

	//===============================================================================
	//===============================================================================
    public float GetGuildContributinReset() 
    { 
        // The only float getter in this class. A stored 0.5 is returned as 0.5f, and a missing key
        // gives 0.0f.
        JsonData jsonData = data[CONTRIBUTION_BY_RESET];
        if (jsonData == null)
            return 0.0f;

        return (float)jsonData;
    }
}
}
