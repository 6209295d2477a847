/*
 * Plays battles automatically and records what happens in them. SetConfiguration fills the
 * settings and loads preset files; without it presetDatas is empty and a stage run plays nothing.
 * StartBot picks a coroutine by botType. The coroutine waits for the battle singletons, registers
 * this object as a BattleEventListener and starts battles. It keeps auto-casting on until the
 * simulator object is active again. The listener callbacks append entries to logCursor, sharing
 * the client, battle and stage ids and the per-attacker damage totals. In stage mode each finished
 * battle's log is either posted over HTTP or kept in logs and written to LogPath at the end.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LitJson;
using TELRIVIO;
using BestHTTP;

public class BattleBot : MonoBehaviour, BattleEventListener {
	public enum BotType
	{
		stageBot,
        teamTypeBot
	}
	public enum LogPushTo
	{
		File,
		DataBase
	}

	public BotType botType = BotType.stageBot;
    LogPushTo PushResultTo;
    string LogPath;
    /// <summary>
    /// DataBaseUrl and ProtocolName are joined as plain strings to form the POST address.
    /// </summary>
    string DataBaseUrl;
    string ProtocolName;
    int PlayCount = 10;
	public float GameSpeed = 30f;

	/// <summary>
	/// Key is a stage id taken from a preset file name without ".json"; value is that file's JSON
	/// text.
	/// </summary>
	[NonSerialized]
	public Dictionary<string, string> presetDatas = new Dictionary<string, string>();

	/// <summary>
	/// One list per battle, filled only in File mode and serialized as a whole to LogPath.
	/// </summary>
	public List<List<BaseBattleLog>> logs = new List<List<BaseBattleLog>>();

	[NonSerialized]
	public bool playing;

    /// <summary>
    /// Counts passes over all presets; it is incremented before a pass, so it reads 1 during the
    /// first.
    /// </summary>
    [NonSerialized]
    public int playLoopCount;

	[NonSerialized]
	public string currentStage;

	public TextAsset BotConfiguration;
    public TextAsset TeamTypeConfiguration;

    /// <summary>
    /// Log of the battle in progress; the listener callbacks add to it, so it is created before
    /// StartBattle.
    /// </summary>
    List<BaseBattleLog> logCursor;

    string cursorBattleId;
    string cursorClientId;
    string cursorStageId;
    /// <summary>
    /// Damage totals keyed by attacker id; StartLoading replaces the dictionary and EndBattle hands
    /// it to the Leave entry.
    /// </summary>
    Dictionary<int, BattleLogDamage> damageCursor;

    public void StartBot()
	{
		playing = true;
        playLoopCount = 0;
        logs.Clear();
        // One id a bot run, so the logs of several clients pushed to one place stay apart.
        cursorClientId = Guid.NewGuid().ToString();
        if(botType == BotType.stageBot)
        {
		    StartCoroutine("BotUpdator");
        }
        else
        {
            StartCoroutine("TeamTypeUpdater");
        }
	}
	/// <summary>
	/// Presets are cleared, so a later StartBot needs SetConfiguration again before there are
	/// stages to play.
	/// </summary>
	public void StopBot()
	{
		playing = false;
		StopCoroutine("BotUpdator");
		BattleManager.GetInstance.UnregisterEventListener(this);
		presetDatas.Clear();
	}

	IEnumerator BotUpdator()
	{
		// Polls once a frame until every singleton the loop touches exists.
		while (!(BattleSimulator.HasInstance && BattleManager.HasInstance && BGMLoader.HasInstance
		&& BattleUIManager.HasInstance && BattleTimeScaleManager.HasInstance)) {
			yield return null;
		}
		BattleManager.GetInstance.RegisterEventListener (this);
		float startTime = Time.realtimeSinceStartup;
		BattleTimeScaleManager.GetInstance.GameSpeed = GameSpeed;

		List<string> stageIDList = new List<string> ();
		// Stage ids known to StageBaseInfo; a preset whose file name is not among them is logged
		// as an error and skipped.
		stageIDList.AddRange (StageBaseInfo.GetInstance.GetJsonData ().Keys);

		// Each pass plays every preset once, so PlayCount 10 with 3 presets plays up to 30
		// battles.
		for (int i = 0; i < PlayCount; i++) {
            playLoopCount++;
			foreach (var preset in presetDatas) {
				string stageid = preset.Key;
				string presetData = preset.Value;

				currentStage = stageid;

				if (!stageIDList.Contains (stageid)) {
					Debug.LogError (string.Format ("No stage ID {0} in StageBaseInfo.json", stageid));
					continue;
				}

				this.logCursor = new List<BaseBattleLog>();
				// The preset goes into the selection pref before pt.Init, which must come after it
				// for this stage's team to be used.
				PlayerPrefs.SetString (BattleSimulator.GetInstance.pt.selectionPrefKey, presetDatas [stageid]);
				BattleSimulator.GetInstance.pt.Init ();
				BattleSimulator.GetInstance.et.ImportStage (stageid);
				BattleSimulator.GetInstance.StartBattle ();

				// The battle counts as over once the simulator GameObject is active again; each
				// frame auto mode is switched back on if the player team stopped auto-casting
				// ultimates.
				while (!BattleSimulator.GetInstance.gameObject.activeSelf) {
					if(!BattleManager.GetInstance.PlayerTeam.CastUltimateSkillAutomatically)
					{
						BattleManager.GetInstance.SelectedUI.SetAutoBtn(true, true, true);
					}
					yield return null;
				}
				Debug.LogFormat ("Clear Play {0}", i);

                switch (PushResultTo)
                {
                    case LogPushTo.DataBase:

                        // The response callback does nothing and Send does not wait, so the next
                        // battle starts at once.
                        HTTPRequest httpRequest = new HTTPRequest(new Uri(DataBaseUrl + ProtocolName), HTTPMethods.Post, (request, response) => {});

                        var wform = new WWWForm();
                        // The battle's whole log goes as JSON in a form field named "text".
                        wform.AddField("text", JsonMapper.ToJson(logCursor));
                        Debug.Log(JsonMapper.ToJson(logCursor));

                        int timeOut = 10000;
				        // The timeout value is taken as milliseconds, so 10000 gives 10 seconds.
				        httpRequest.Timeout = TimeSpan.FromMilliseconds(timeOut);
				        httpRequest.SetFields(wform);
				        httpRequest.Send(); 
                        break;
                    case LogPushTo.File:
                        this.logs.Add(logCursor);
                        break;
                }
			}
			yield return null;
		}

		Debug.LogFormat ("ElapsedTime : {0}", Time.realtimeSinceStartup - startTime);
		BattleManager.GetInstance.UnregisterEventListener (this);

        switch (PushResultTo)
        {
            case LogPushTo.DataBase:
                // do nothing
                break;
            case LogPushTo.File:
                // In File mode everything is written once after all passes; an empty LogPath only
                // warns and leaves the logs in memory.
                if (string.IsNullOrEmpty(LogPath))
                {
                    Debug.LogWarningFormat("Please specify log path");
                }
                else
                {
                    File.WriteAllText(LogPath, JsonMapper.ToJson(logs));
                }
                break;
        }

		playing = false;
	}

    IEnumerator TeamTypeUpdater()
    {
        // The team-type run supports only File mode and ends at once otherwise.
        if(PushResultTo == LogPushTo.DataBase)
        {
            Debug.Log("This type only support local log");
            yield break;
        }
        while (!(BattleSimulator.HasInstance && BattleManager.HasInstance && BGMLoader.HasInstance
        && BattleUIManager.HasInstance && BattleTimeScaleManager.HasInstance))
        {
            yield return null;
        }
        BattleManager.GetInstance.RegisterEventListener(this);
        float startTime = Time.realtimeSinceStartup;
        BattleTimeScaleManager.GetInstance.GameSpeed = GameSpeed;

        // A single battle with whatever teams the simulator already holds; both teams are kept
        // auto-casting ultimates until it ends.
        this.logCursor = new List<BaseBattleLog>();

        BattleSimulator.GetInstance.StartBattle();

        while (!BattleSimulator.GetInstance.gameObject.activeSelf)
        {
            if (!BattleManager.GetInstance.PlayerTeam.CastUltimateSkillAutomatically)
            {
                BattleManager.GetInstance.SelectedUI.SetAutoBtn(true, true, true);
            }
            if(!BattleManager.GetInstance.EnemyTeam.CastUltimateSkillAutomatically)
            {
                BattleManager.GetInstance.EnemyTeam.CastUltimateSkillAutomatically = true;
            }
            yield return null;
        }

        BattleManager.GetInstance.UnregisterEventListener(this);
        playing = false;
    }

    /// <summary>
    /// Posts the whole logs list in one request; the coroutine ends on its first step without
    /// waiting for the response.
    /// </summary>
    public IEnumerator SendRequest()
    {
        HTTPRequest httpRequest = new HTTPRequest(new Uri(DataBaseUrl + ProtocolName), HTTPMethods.Post, (request, response) => { });

        var wform = new WWWForm();
        wform.AddField("text", JsonMapper.ToJson(logs));
        int timeOut = 10000;
        httpRequest.Timeout = TimeSpan.FromMilliseconds(timeOut);
        httpRequest.SetFields(wform);
        httpRequest.Send();

        yield break;
    }

    /// <summary>
    /// Stamps an entry with the ids current at the call; battleId and stageId are the ones set by
    /// the latest StartLoading.
    /// </summary>
    BattleLogCommon CreateCommonLog()
    {
        return new BattleLogCommon() 
        {
            battleId = this.cursorBattleId,
            clientId = this.cursorClientId,
            stageId = this.cursorStageId,
            dateTime = System.DateTime.Now.Millisecond,
        };
    }

    /// <summary>
    /// Called as the battle loads; it opens the battle's log with the Enter entry and starts fresh
    /// damage totals.
    /// </summary>
    public void StartLoading(BattleReferee referee, List<List<CommonHeroInfo>> pt, List<List<CommonHeroInfo>> et)
    {
        // Each battle gets its own id; the damage totals start over for its Leave entry.
        cursorBattleId = Guid.NewGuid().ToString();
        cursorStageId = referee.StageId;
        damageCursor = new Dictionary<int, BattleLogDamage>();
        logCursor.Add(new BattleLogEnter()
        {
            tag = "Enter",
            common = CreateCommonLog(),
            player = TeamMembers(pt),
            enemy = TeamMembers(et),
        });
    }

    /// <summary>
    /// Flattens the phases into one list in phase order, so 2 phases of 3 heroes give 6 members
    /// with no phase number kept.
    /// </summary>
    static List<BattleLogTeamMember> TeamMembers(List<List<CommonHeroInfo>> team)
    {
        var members = new List<BattleLogTeamMember>();
        team.ForEach(phase => phase.ForEach(hero => members.Add(new BattleLogTeamMember()
        {
            id = hero.heroId,
            level = hero.level,
            promote = hero.promote,
            evolution = hero.evolution,
        })));
        return members;
    }

    /// <summary>
    /// Auto skills are logged exactly like ultimates; the skillType field tells them apart.
    /// </summary>
    public void CastAutoSkill(int phase, BattleCharacter bc, BattleCharacterSkillInst inst, BattleTimeScaleManager btsm)
    {
        CastUltimateSkill(phase, bc, inst, btsm);
    }

    public void CastUltimateSkill(int phase, BattleCharacter bc, BattleCharacterSkillInst inst, BattleTimeScaleManager btsm)
    {
        logCursor.Add(new BattleLogCastSkill()
        {
            tag = "CastSkill",
            common = CreateCommonLog(),
            id = bc.Id,
            phase = phase,
            skillType = (int)inst.Data.ConvertToIOSkillType(),
            time = btsm.BattleElapsedTime,
        });
    }

    public void CharacterDead(int phase, BattleCharacter bc, BattleTimeScaleManager btsm)
    {
        logCursor.Add(new BattleLogCharacterDead()
        {
            tag = "CharacterDead",
            common = CreateCommonLog(),
            id = bc.Id,
            phase = phase,
            time = btsm.BattleElapsedTime,
        });
    }

    public void ClearPhase(int phase, BattleTimeScaleManager btsm)
    {
        logCursor.Add(new BattleLogClearPhase()
        {
            tag = "ClearPhase",
            common = CreateCommonLog(),
            phase = phase,
            time = btsm.BattleElapsedTime,
        });
    }

    /// <summary>
    /// An attacker's first hit creates its totals. A null skill, or any type other than the four
    /// listed, counts toward attack. For example, 50 with no skill and then 30 from Auto_Skill1
    /// gives attack 50 and auto1 30.
    /// </summary>
    public void Damage(BattleCharacter attacker, BattleDamageResult result, BattleCharacterSkillInst skill)
    {
        BattleLogDamage damage;
        if (!damageCursor.TryGetValue(attacker.Id, out damage))
        {
            damageCursor.Add(attacker.Id, damage = new BattleLogDamage());
        }
        switch (skill == null ? IOSkillInfo.SkillType.Invalid : skill.Data.ConvertToIOSkillType())
        {
            case IOSkillInfo.SkillType.Auto_Skill1:
                damage.auto1 += result.Damage;
                break;
            case IOSkillInfo.SkillType.Auto_Skill2:
                damage.auto2 += result.Damage;
                break;
            case IOSkillInfo.SkillType.Auto_Skill3:
                damage.auto3 += result.Damage;
                break;
            case IOSkillInfo.SkillType.Ultimate_Skill:
                damage.ultimate += result.Damage;
                break;
            default:
                damage.attack += result.Damage;
                break;
        }
    }

    /// <summary>
    /// The Leave entry keeps the damageCursor dictionary itself; the next StartLoading makes a new
    /// one, so this battle's totals stay as they are.
    /// </summary>
    public void EndBattle(int phase, bool win, bool timeout, BattleTimeScaleManager btsm)
    {
        logCursor.Add(new BattleLogLeave()
        {
            tag = "Leave",
            common = CreateCommonLog(),
            win = win,
            timeout = timeout,
            phase = phase,
            time = btsm.BattleElapsedTime,
            damage = damageCursor,
        });
    }

	/// <summary>
	/// Settings are copied over and the presets reloaded from every *.json file in
	/// PresetDirectoryPath, so "101.json" becomes key "101".
	/// </summary>
	public void SetConfiguration(BattleBotConfiguration config)
	{
		PlayCount = config.PlayCount;
		GameSpeed = config.GameSpeed;
        PushResultTo = config.PushResultTo;
        LogPath = config.LogPath;
        DataBaseUrl = config.DataBaseUrl;
        ProtocolName = config.ProtocolName;
		presetDatas.Clear();
		DirectoryInfo dinfo = new DirectoryInfo(config.PresetDirectoryPath);
		FileInfo[] fileInfo = dinfo.GetFiles("*.json");
		foreach (var file in fileInfo)
		{
			string namewithoutExt = file.Name;
			namewithoutExt = namewithoutExt.Replace(".json", string.Empty);
			presetDatas.Add(namewithoutExt, File.ReadAllText(file.FullName));
		}
	}
}
/// <summary>
/// Fields shared by every log entry, tying it to one bot run, one battle and one stage.
/// </summary>
public class BattleLogCommon
{
    public string battleId { get; set; }
    public string clientId { get; set; }
    public string stageId { get; set; }

    public long dateTime { get; set; }
}

/// <summary>
/// The tag names the entry kind, so readers of the serialized JSON can tell entries apart.
/// </summary>
public abstract class BaseBattleLog
{
    public string tag { get; set; }
    public BattleLogCommon common { get; set; }
}

public class BattleLogTeamMember
{
	public int id { get; set; }
	public int level { get; set; }
	public int promote { get; set; }
	public int evolution { get; set; }
}

public class BattleLogEnter : BaseBattleLog
{
    public List<BattleLogTeamMember> player { get; set; }
    public List<BattleLogTeamMember> enemy { get; set; }
}

public class BattleLogCastSkill : BaseBattleLog
{
    public int id { get; set; }
    public int phase { get; set; }
    public int skillType { get; set; }
    public float time { get; set; }
}

public class BattleLogCharacterDead : BaseBattleLog
{
    public int id { get; set; }
    public int phase { get; set; }
    public float time { get; set; }
}

public class BattleLogClearPhase : BaseBattleLog
{
    public int phase { get; set; }
    public float time { get; set; }
}

public class BattleLogLeave : BaseBattleLog
{
    public bool win { get; set; }
    public bool timeout { get; set; }
    public int phase { get; set; }
    public float time { get; set; }
    /// <summary>
    /// Damage totals keyed by the attacking character's id.
    /// </summary>
    public Dictionary<int, BattleLogDamage> damage { get; set; }
}

public class BattleLogDamage
{
    public float attack { get; set; }
    public float auto1 { get; set; }
    public float auto2 { get; set; }
    public float auto3 { get; set; }
    public float ultimate { get; set; }
}

/// <summary>
/// Settings read by SetConfiguration; PresetDirectoryPath is the folder scanned for preset .json
/// files.
/// </summary>
public class BattleBotConfiguration
{
	public int PlayCount { get; set; }
	public float GameSpeed { get; set; }
    public BattleBot.LogPushTo PushResultTo { get; set; }
    public string LogPath { get; set; }
    public string DataBaseUrl { get; set; }
    public string ProtocolName { get; set; }

	public string PresetDirectoryPath { get; set; }
}
