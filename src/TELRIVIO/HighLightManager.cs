/*
 * Keeps the on/off state of UI highlight flags, stored as HighLightBool objects under string keys,
 * and recomputes them from quest, shop, dungeon, hero and material data held by other singletons.
 * Initialize must run before anything else. It rebuilds every container, registers the fixed flags
 * and adds the per-hero flags: portrait and evolution flags for every hero, and promotion and
 * equipment-slot flags for acquired heroes. Only then does it build the material lack tables,
 * which switch slot flags that must already exist. The lack tables map each material id to the
 * hero slots that need it, with an inverse map from slot to material ids, so the On... event
 * methods can re-evaluate only the slots a change touches. Most Check methods read live game state
 * and write one flag or a family of flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TELRIVIO
{
	/// <summary>
	/// Single shared instance reached through Singleton&lt;HighLightManager&gt;; all state lives in
	/// the containers below, which Initialize discards and rebuilds.
	/// </summary>
	public class HighLightManager : Singleton<HighLightManager>
	{
		#region Constructor & Properties

		private Dictionary<string, HighLight>		highLightPool;
		/// <summary>
		/// Every flag lives here. Fixed flags use the HighLightType name as key; per-hero flags
		/// append the hero id and a suffix, e.g. hero 1001 gives battleResult_hero_card1001,
		/// battleResult_hero_card1001_evol, battleResult_hero_card1001_pro and
		/// battleResult_hero_card1001_0 for slot 0.
		/// </summary>
		private Dictionary<string, HighLightBool>	booleanDataPool;

		/// <summary>
		/// Forward lack tables map a material id to the hero slots whose missing equipment needs
		/// it. The table is picked by ContainerUtil.GetContentsFromItemId returning "01", "02" or
		/// "03"; any other code falls into table 03.
		/// </summary>
		private Dictionary<string, List<MaterialToHero>>	materialLackTable01;
		private Dictionary<string, List<MaterialToHero>>	materialLackTable02;
		private Dictionary<string, List<MaterialToHero>>	materialLackTable03;
		/// <summary>
		/// Inverse of the three tables: for each hero slot, every material id it was registered
		/// under, so RemoveLackTable can unhook a slot without scanning all tables. Lookups build
		/// fresh MaterialToHero keys, so they only match if MaterialToHero compares equal by heroId
		/// and equipPos.
		/// </summary>
		private Dictionary<MaterialToHero, List<string>>	materialLackTableInv;

		/// <summary>
		/// Slots whose equipment is obtainable but whose hero level is below the equipment's
		/// required level; they stay dark until CheckLvLackTable sees that level reached.
		/// </summary>
		private List<MaterialToHero>	lvLackTable;

		/// <summary>
		/// The constructor only allocates empty containers; no flags exist until Initialize runs,
		/// so GetBooleanData returns null for every key before that.
		/// </summary>
		public HighLightManager() : base()
		{
			highLightPool = new Dictionary<string, HighLight>();
			booleanDataPool = new Dictionary<string, HighLightBool>();
			materialLackTable01 = new Dictionary<string, List<MaterialToHero>>();	// 강화석
			materialLackTable02 = new Dictionary<string, List<MaterialToHero>>();	// 재료
			materialLackTable03 = new Dictionary<string, List<MaterialToHero>>();	// 장비
			materialLackTableInv = new Dictionary<MaterialToHero, List<string>>();
			lvLackTable = new List<MaterialToHero>();
		}

		/// <summary>
		/// Each access fetches the current singleton instance rather than caching it.
		/// </summary>
		private MaterialManager materialManager { get { return Singleton<MaterialManager>.GetInstance; } }
		private HeroManager     heroManager     { get { return Singleton<HeroManager>.GetInstance; } }
		private EquipmentCraftInfo equipCraftInfo { get { return Singleton<EquipmentCraftInfo>.GetInstance; } }

		#endregion

		#region 초기화

		/// <summary>
		/// Replaces every container, so calling it again drops all earlier flags and table entries.
		/// Fixed flags start off. InitLackTable must follow InitHeroData because it switches slot
		/// flags that InitHeroData creates.
		/// </summary>
		public void Initialize()
		{
			highLightPool = new Dictionary<string, HighLight>();
			booleanDataPool = new Dictionary<string, HighLightBool>();
			materialLackTable01 = new Dictionary<string, List<MaterialToHero>>();
			materialLackTable02 = new Dictionary<string, List<MaterialToHero>>();
			materialLackTable03 = new Dictionary<string, List<MaterialToHero>>();
			materialLackTableInv = new Dictionary<MaterialToHero, List<string>>();
			lvLackTable = new List<MaterialToHero>();


			// Keys are enum member names from ToString, and every lookup in this class rebuilds
			// them the same way.
			booleanDataPool.Add(HighLightType.battleResult.ToString(),						new HighLightBool(HighLightType.battleResult, false, null));

			booleanDataPool.Add(HighLightType.battleResult_hero.ToString(),					new HighLightBool(HighLightType.battleResult_hero, false, null));

			booleanDataPool.Add(HighLightType.battleResult_sidemenu.ToString(),				new HighLightBool(HighLightType.battleResult_sidemenu, false, null));
			booleanDataPool.Add(HighLightType.battleResult_sidemenu_dailyQuest.ToString(),	new HighLightBool(HighLightType.battleResult_sidemenu_dailyQuest, false, null));
			booleanDataPool.Add(HighLightType.battleResult_sidemenu_mainQuest.ToString(),   new HighLightBool(HighLightType.battleResult_sidemenu_mainQuest, false, null));

			booleanDataPool.Add(HighLightType.mail.ToString(),                              new HighLightBool(HighLightType.mail, false, null));
			booleanDataPool.Add(HighLightType.treasureShop.ToString(),                      new HighLightBool(HighLightType.treasureShop, false, null));
			booleanDataPool.Add(HighLightType.conditiondungeon.ToString(),                  new HighLightBool(HighLightType.conditiondungeon, false, null));
			booleanDataPool.Add(HighLightType.arena.ToString(),                             new HighLightBool(HighLightType.arena, false, null));
			booleanDataPool.Add(HighLightType.subscript.ToString(),                         new HighLightBool(HighLightType.subscript, false, null));
			booleanDataPool.Add(HighLightType.arenaReward.ToString(),                       new HighLightBool(HighLightType.arenaReward, false, null));
			booleanDataPool.Add(HighLightType.golddungeon.ToString(),                       new HighLightBool(HighLightType.golddungeon, false, null));
			booleanDataPool.Add(HighLightType.expdungeon.ToString(),                        new HighLightBool(HighLightType.expdungeon, false, null));
			
			InitHeroData();
			InitLackTable();
		}
		/// <summary>
		/// Registers per-hero flags from the three hero lists kept by HeroManager. Available and
		/// unacquired heroes get only portrait and evolution flags, so their slot and promote keys
		/// appear only after OnSummonHero.
		/// </summary>
		private void InitHeroData()
		{
			List<CommonHeroInfo> acquiredHeroList = heroManager.acquiredHeroes;
			for (int i = 0; i < acquiredHeroList.Count; i++)
			{
				// 영웅 초상이 반짝 달지 말지 결정
				AddHeroData(acquiredHeroList[i]);
				// 초월 아이콘이 반짝 달지 말지 결정
				AddHeroEvolData(acquiredHeroList[i]);
				// 출격 버튼이 반짝 달지 말지 결정
				AddHeroPromoteData(acquiredHeroList[i]);

				// 장비 칸에 반짝 달지 말지 결정
				for (int j = 0; j < acquiredHeroList[i].equipments.Length; j++)
				{
					// j is the same slot index later stored in MaterialToHero.equipPos and used to
					// rebuild this key.
					AddHeroEquipData(acquiredHeroList[i], j);
				}
			}

			List<CommonHeroInfo> availableHeroList = heroManager.availableHeroes;
			for (int i = 0; i < availableHeroList.Count; i++)
			{
				// 영웅 초상이 반짝 달지 말지 결정
				AddHeroData(availableHeroList[i]);
				// 초월 아이콘이 반짝 달지 말지 결정
				AddHeroEvolData(availableHeroList[i]);
			}

			List<CommonHeroInfo> unacquiredHeroList = heroManager.unacquiredHeroes;
			for (int i = 0; i < unacquiredHeroList.Count; i++)
			{
				// 영웅 초상이 반짝 달지 말지 결정
				AddHeroData(unacquiredHeroList[i]);
				// 초월 아이콘이 반짝 달지 말지 결정
				AddHeroEvolData(unacquiredHeroList[i]);
			}
		}
		/// <summary>
		/// The ContainsKey guard makes each Add... method safe to repeat, so later calls such as
		/// those from OnSummonHero never throw on duplicate keys. All per-hero flags share the
		/// battleResult_hero_card type and differ only by the string passed as the third argument.
		/// </summary>
		private void AddHeroData(CommonHeroInfo heroInfo)
		{
			// 영웅 초상이 반짝 달지 말지 결정
			if (!booleanDataPool.ContainsKey(HighLightType.battleResult_hero_card.ToString() + heroInfo.heroId.ToString()))
			{
				booleanDataPool.Add(HighLightType.battleResult_hero_card.ToString() + heroInfo.heroId.ToString(),
					new HighLightBool(HighLightType.battleResult_hero_card, false, heroInfo.heroId.ToString()));
			}
		}
		private void AddHeroEvolData(CommonHeroInfo heroInfo)
		{
			if (!booleanDataPool.ContainsKey(HighLightType.battleResult_hero_card.ToString() + heroInfo.heroId.ToString() + "_evol"))
			{
				booleanDataPool.Add(HighLightType.battleResult_hero_card.ToString() + heroInfo.heroId.ToString() + "_evol",
					new HighLightBool(HighLightType.battleResult_hero_card, false, heroInfo.heroId.ToString() + "_evol"));
			}
		}
		private void AddHeroPromoteData(CommonHeroInfo heroInfo)
		{
			if (!booleanDataPool.ContainsKey(HighLightType.battleResult_hero_card.ToString() + heroInfo.heroId.ToString() + "_pro"))
			{
				booleanDataPool.Add(HighLightType.battleResult_hero_card.ToString() + heroInfo.heroId.ToString() + "_pro",
					new HighLightBool(HighLightType.battleResult_hero_card, false, heroInfo.heroId.ToString() + "_pro"));
			}
		}
		/// <summary>
		/// The slot number follows an underscore, so slot keys stay distinct from the _evol and
		/// _pro suffixes.
		/// </summary>
		private void AddHeroEquipData(CommonHeroInfo heroInfo, int equipPos)
		{
			if (!booleanDataPool.ContainsKey(HighLightType.battleResult_hero_card.ToString() + heroInfo.heroId.ToString() + "_" + equipPos.ToString()))
			{
				booleanDataPool.Add(HighLightType.battleResult_hero_card.ToString() + heroInfo.heroId.ToString() + "_" + equipPos.ToString(),
					new HighLightBool(HighLightType.battleResult_hero_card, false, heroInfo.heroId.ToString() + "_" + equipPos.ToString()));
			}
		}
		#endregion

		#region Data 관련

		/// <summary>
		/// Returns the flag for an exact key. When the key is missing, the dictionary indexer
		/// throws KeyNotFoundException, which is caught here; the method logs it and returns null.
		/// </summary>
		public HighLightBool GetBooleanData(string name)
		{
			try
			{
				return booleanDataPool[name];
			}
			catch (Exception e)
			{
				Debug.Log(e);
				Debug.Log(string.Format("There's no data for type {0}", name));
				return null;
			}
		}

		/// <summary>
		/// Builds one string covering every flag (name, parent, children, state), the three lack
		/// tables, the inverse table as hero id plus slot, and the level-lack list, then logs it in
		/// a single Debug.Log call.
		/// </summary>
		public void DebugAllBools()
		{
			string debug = "========HighLight========\n";
			foreach (string key in booleanDataPool.Keys)
			{
				HighLightBool debugBool = booleanDataPool[key];
				debug += debugBool.name + "\n";
				if (debugBool.parent != null)
				{
					debug += "Parent: " + debugBool.parent.name + "\n";
				}
				debug += "Childs: [";
				debugBool.childs.ForEach(s =>
				{
					debug += s.name + ",";
				});
				debug += "]\n";

				debug += "IsOn: " + debugBool.isHighLightOn.ToString();
				debug += "\n\n";
			}
			debug += "========Table 01========\n";
			foreach (string key in materialLackTable01.Keys)
			{
				debug += key + "  [";
				materialLackTable01[key].ForEach(s =>
				{
					debug += s.heroId.ToString() + "|" + s.equipPos.ToString() + ",";
				});
				debug += "]\n";
			}

			debug += "========Table 02========\n";
			foreach (string key in materialLackTable02.Keys)
			{
				debug += key + "  [";
				materialLackTable02[key].ForEach(s =>
				{
					debug += s.heroId.ToString() + "|" + s.equipPos.ToString() + ",";
				});
				debug += "]\n";
			}

			debug += "========Table 03========\n";
			foreach (string key in materialLackTable03.Keys)
			{
				debug += key + "  [";
				materialLackTable03[key].ForEach(s =>
				{
					debug += s.heroId.ToString() + "|" + s.equipPos.ToString() + ",";
				});
				debug += "]\n";
			}

			debug += "========Table Inv========\n";
			foreach (MaterialToHero mToH in materialLackTableInv.Keys)
			{
				debug += mToH.heroId.ToString() + "Pos: " + mToH.equipPos.ToString() + " [";
				materialLackTableInv[mToH].ForEach(s =>
				{
					debug += s + ",";
				});
				debug += "]\n";
			}
			debug += "========lv Table========\n";
			lvLackTable.ForEach(s =>
			{
				debug += s.heroId.ToString() + "|" + s.equipPos.ToString() + ",";
			});

			Debug.Log(debug);
		}

		#endregion

		#region 일괄 처리

		/// <summary>
		/// Refreshes the quest, hero evolution/promotion, subscription, treasure shop and
		/// arena-reward flags and switches the mail flag off; dungeon flags and equipment-slot
		/// flags are not recomputed here.
		/// </summary>
		public void CheckAllData()
		{
			CheckMainQuest();
			CheckDailyQuest();
			CheckHeroData();
			MailOff();
			CheckSubscripting();
			CheckTresureShop();
			CheckAreanReward();
		}



		#endregion

		#region 후방 주시 (메일)

		public void CheckMail()
		{
		}

		/// <summary>
		/// MailOn and MailOff only set the flag; nothing in this class decides when mail is
		/// pending.
		/// </summary>
		public void MailOn()
		{
			HighLightBool tmpBool = this.GetBooleanData(HighLightType.mail.ToString());
			tmpBool.SetHighLightOn(true);
		}
		public void MailOff()
		{
			HighLightBool tmpBool = this.GetBooleanData(HighLightType.mail.ToString());
			tmpBool.SetHighLightOn(false);
		}

		#endregion

		#region 유물 상점
		/// <summary>
		/// The flag is on if either treasure key reports a highlight from MarketManager; both
		/// checks always run because |= does not short-circuit.
		/// </summary>
		public void CheckTresureShop()
		{
			bool bHighlight = false;

			// 일반적인 상황
			bHighlight |= MonoSingletonWithCreate<MarketManager>.GetInstance.CheckTresureHighLight("CommonTreasure03");
			// 특수 상황
			bHighlight |= MonoSingletonWithCreate<MarketManager>.GetInstance.CheckTresureHighLight("RareTreasure03");

			HighLightBool tmpBool = this.GetBooleanData(HighLightType.treasureShop.ToString());
			tmpBool.SetHighLightOn(bHighlight);
		}
		#endregion

		#region 던전
		// 일일
		private string[] DailyListKey = new string[2] { StageListInfo.KEY_DAILY01, StageListInfo.KEY_DAILY02 };
		/// <summary>
		/// Indexes pair with DailyListKey: index 0 is used by CheckGoldDungeon and index 1 by
		/// CheckExpDungeon.
		/// </summary>
		private string[] DailyTimeKey = new string[2] { StageTypeTimeInfo.KEY_DAILY01, StageTypeTimeInfo.KEY_DAILY02 };

		// 조건
		private string[] CondtionListKey = new string[4] { StageListInfo.KEY_CONDITION01, StageListInfo.KEY_CONDITION02, StageListInfo.KEY_CONDITION03, StageListInfo.KEY_CONDITION04 };
		/// <summary>
		/// Paired by index with CondtionListKey; CheckConditionDungeon walks all four pairs.
		/// </summary>
		private string[] ConditionTimeKey = new string[4] { StageTypeTimeInfo.KEY_CONDITION01, StageTypeTimeInfo.KEY_CONDITION02, StageTypeTimeInfo.KEY_CONDITION03, StageTypeTimeInfo.KEY_CONDITION04 };

		/// <summary>
		/// Lit only while the dungeon is open and uses remain. When IsCompleteLimited is true the
		/// completion limit counts, otherwise the entrance limit. E.g. a limit of 3 with 3 consumed
		/// leaves 0 and the flag goes off; with 2 consumed it stays on.
		/// </summary>
		public void CheckGoldDungeon()
		{
			bool bHighlight = false;
			// 황금 던전
			bool isOpen = Singleton<StageTypeTimeInfo>.GetInstance.IsOpenedDungeon(DailyTimeKey[0]);
			if (isOpen)
			{
				bool canHave = Singleton<StageTypeTimeInfo>.GetInstance.IsCompleteLimited(DailyListKey[0]);
				if (canHave)
				{
					int remainCount = Singleton<StageTypeTimeInfo>.GetInstance.GetCompleteLimit(DailyListKey[0])
						- MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageCompleteConsume(DailyListKey[0]);

					if (remainCount > 0)
					{
						bHighlight = true;
					}
				}
				else
				{
					int remainCount = Singleton<StageTypeTimeInfo>.GetInstance.GetEnteranceLimit(DailyListKey[0])
						- MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageEnteranceConsume(DailyListKey[0]);

					if (remainCount > 0)
					{
						bHighlight = true;
					}
				}
			}

			HighLightBool tmpBool = this.GetBooleanData(HighLightType.golddungeon.ToString());
			tmpBool.SetHighLightOn(bHighlight);
		}

		/// <summary>
		/// Same rule as CheckGoldDungeon, using index 1 of both key arrays.
		/// </summary>
		public void CheckExpDungeon()
		{
			bool bHighlight = false;
			// 경험치 던전
			bool isOpen = Singleton<StageTypeTimeInfo>.GetInstance.IsOpenedDungeon(DailyTimeKey[1]);
			if (isOpen)
			{
				bool canHave = Singleton<StageTypeTimeInfo>.GetInstance.IsCompleteLimited(DailyListKey[1]);
				if (canHave)
				{
					int remainCount = Singleton<StageTypeTimeInfo>.GetInstance.GetCompleteLimit(DailyListKey[1])
						- MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageCompleteConsume(DailyListKey[1]);

					if (remainCount > 0)
					{
						bHighlight = true;
					}
				}
				else
				{
					int remainCount = Singleton<StageTypeTimeInfo>.GetInstance.GetEnteranceLimit(DailyListKey[1])
						- MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageEnteranceConsume(DailyListKey[1]);

					if (remainCount > 0)
					{
						bHighlight = true;
					}
				}
			}

			HighLightBool tmpBool = this.GetBooleanData(HighLightType.expdungeon.ToString());
			tmpBool.SetHighLightOn(bHighlight);
		}

		/// <summary>
		/// The flag is on if any one of the four condition dungeons is open with remaining uses;
		/// once bHighlight is true, later iterations cannot turn it off.
		/// </summary>
		public void CheckConditionDungeon()
		{
			bool bHighlight = false;
			// 조건 던전
			for (int i = 0; i < 4; ++i)
			{
				int[] stageList = Singleton<StageListInfo>.GetInstance.GetConditionStageList(CondtionListKey[i]);
				bool isOpen = Singleton<StageTypeTimeInfo>.GetInstance.IsOpenedDungeon(ConditionTimeKey[i]);
				if (isOpen)
				{
					bool canHave = Singleton<StageTypeTimeInfo>.GetInstance.IsCompleteLimited(CondtionListKey[i]);
					if (canHave)
					{
						int remainCount = Singleton<StageTypeTimeInfo>.GetInstance.GetCompleteLimit(CondtionListKey[i])
							- MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageCompleteConsume(CondtionListKey[i]);

						if (remainCount > 0)
						{
							bHighlight = true;
						}
					}
					else
					{
						int remainCount = Singleton<StageTypeTimeInfo>.GetInstance.GetEnteranceLimit(CondtionListKey[i])
							- MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageEnteranceConsume(CondtionListKey[i]);

						if (remainCount > 0)
						{
							bHighlight = true;
						}
					}
				}
			}

			HighLightBool tmpBool = this.GetBooleanData(HighLightType.conditiondungeon.ToString());
			tmpBool.SetHighLightOn(bHighlight);
		}
		#endregion

		#region 퀘스트 (메인, 일일)

		/// <summary>
		/// The flag mirrors QuestManager's answer directly, so it also switches off when no
		/// completed main quest remains.
		/// </summary>
		public void CheckMainQuest()
		{
			HighLightBool tmpBool = this.GetBooleanData(HighLightType.battleResult_sidemenu_mainQuest.ToString());
			tmpBool.SetHighLightOn(MonoSingletonWithCreate<QuestManager>.GetInstance.CheckCompleteMainQuest());
		}


		public void CheckDailyQuest()
		{
			HighLightBool tmpBool = this.GetBooleanData(HighLightType.battleResult_sidemenu_dailyQuest.ToString());
			tmpBool.SetHighLightOn(MonoSingletonWithCreate<QuestManager>.GetInstance.CheckCompleteDailyQuest());
		}

		#endregion
		#region 서물 가능
		/// <summary>
		/// On only when the player's subscription state equals available; every other state clears
		/// it.
		/// </summary>
		public void CheckSubscripting()
		{
			HighLightBool tmpBool = this.GetBooleanData(HighLightType.subscript.ToString());
			tmpBool.SetHighLightOn(MonoSingletonWithCreate<PlayerContext>.GetInstance.subscriptings ==
				PlayerContext.SubScriptState.available);
		}
		#endregion

		#region 아레나 보상
		public void CheckAreanReward()
		{
			HighLightBool tmpBool = this.GetBooleanData(HighLightType.arenaReward.ToString());
			tmpBool.SetHighLightOn(MonoSingletonWithCreate<PlayerContext>.GetInstance.arenaRewad);
		}
		#endregion

		#region 유닛(초상,진화,승급)

		/// <summary>
		/// Called from CheckAllData; the two steps write separate keys (_evol and _pro).
		/// </summary>
		private void CheckHeroData()
		{
			CheckHeroEvolution();
			CheckHeroPromote();
		}

		/// <summary>
		/// Only ever switches evolution flags on, never off; clearing is done by OnEvolutionHero
		/// and OnSummonHero. An acquired hero lights when materialPercent is at least 1 and
		/// evolution is below GeneralInfo's maximum; every available hero lights without any
		/// condition.
		/// </summary>
		private void CheckHeroEvolution()
		{
			List<CommonHeroInfo>	acquiredHeroList	= heroManager.acquiredHeroes;
			for (int i = 0; i < acquiredHeroList.Count; i++)
			{
				if (acquiredHeroList[i].materialPercent >= 1f && acquiredHeroList[i].evolution < Singleton<GeneralInfo>.GetInstance.GetCharacterEvolutionMax())
				{
					this.GetBooleanData(HighLightType.battleResult_hero_card.ToString() + acquiredHeroList[i].heroId.ToString() + "_evol").SetHighLightOn(true);
				}
			}

			List<CommonHeroInfo>	availableHeroList	= heroManager.availableHeroes;
			for (int i = 0; i < availableHeroList.Count; i++)
			{
				this.GetBooleanData(HighLightType.battleResult_hero_card.ToString() + availableHeroList[i].heroId.ToString() + "_evol").SetHighLightOn(true);
			}
		}

		/// <summary>
		/// Recomputes the _pro flag of every acquired hero: on only when the hero is below the
		/// maximum promote level and every equipment slot reports isEquiped. E.g. with a maximum of
		/// 5, a hero at promote 5 stays dark even when fully equipped; a hero with no slots lights
		/// whenever below the maximum.
		/// </summary>
		private void CheckHeroPromote()
		{
			List<CommonHeroInfo>	acquiredHeroList	= heroManager.acquiredHeroes;
			for (int i = 0; i < acquiredHeroList.Count; i++)
			{
				BaseEquipInfo[]	equipments	= acquiredHeroList[i].equipments;
				bool			isAllEquiped	= true;

				if (acquiredHeroList[i].promote >= Singleton<GeneralInfo>.GetInstance.GetCharacterPromoteMax())
				{
					isAllEquiped = false;
				}

				// The loop stops at the first empty slot; for a hero already at the maximum,
				// isAllEquiped is already false and can only stay false.
				for (int j = 0; j < equipments.Length; j++)
				{
					if (!equipments[j].isEquiped)
					{
						isAllEquiped = false;
						break;
					}
				}

				this.GetBooleanData(HighLightType.battleResult_hero_card.ToString() + acquiredHeroList[i].heroId.ToString() + "_pro").SetHighLightOn(isAllEquiped);
			}
		}

		#endregion
		#region 장비
		// 1. 영웅별 부족한 재료 리스트 생성
		// 2. 재료 테이블 생성
		// 3. 재료 획득 시

		#region Methods
		private void InitLackTable()
		{
			// Builds lack-table entries for acquired heroes only, matching the heroes that
			// received slot flags in InitHeroData.
			List<CommonHeroInfo>	acquiredHeroList	= heroManager.acquiredHeroes;
			for (int i = 0; i < acquiredHeroList.Count; i++)
			{
				InitLackTable(acquiredHeroList[i]);
			}
		}

		/// <summary>
		/// For each unequipped slot, walks the recipe tree of its equipment with a need of 1 and
		/// sets the slot flag. The flag goes on when the equipment is owned or coverable and the
		/// hero meets the required level. It goes off, with the slot queued in lvLackTable, when
		/// only the level is short, and off when materials are short. Equipped slots keep their
		/// flags unchanged.
		/// </summary>
		private void InitLackTable(CommonHeroInfo heroInfo)
		{
			for (int i = 0; i < heroInfo.equipments.Length; i++)
			{
				if (heroInfo.equipments[i].isEquiped == false)
				{
					int         equipId = heroInfo.equipments[i].equipId;
					MaterialToHero mToh = new MaterialToHero(heroInfo.heroId, i);
					// A fresh empty list starts the recursion's loop-detection path.
					if (AddMaterialToTable(equipId.ToString(), 1, mToh, new List<string>()))
					{
						if (Singleton<EquipmentBaseInfo>.GetInstance.GetRequiredEquipLv(equipId.ToString()) > heroInfo.level)
						{
							lvLackTable.Add(mToh);
							this.GetBooleanData(HighLightType.battleResult_hero_card.ToString() + heroInfo.heroId.ToString() + "_" + i.ToString()).SetHighLightOn(false);
						}
						else
						{
							this.GetBooleanData(HighLightType.battleResult_hero_card.ToString() + heroInfo.heroId.ToString() + "_" + i.ToString()).SetHighLightOn(true);
						}
					}
					else
					{
						this.GetBooleanData(HighLightType.battleResult_hero_card.ToString() + heroInfo.heroId.ToString() + "_" + i.ToString()).SetHighLightOn(false);
					}
				}
			}
		}

		// 마지막에 fasle가 한번이라도 들어온다면 result는 false
		private bool AddMaterialToTable(string id, int needAmount, MaterialToHero hero, List<string> exMaterials)
		{
			// Registers hero's slot under id and, if id is craftable, under every ingredient of
			// its recipe, recursing through the tree. Returns whether needAmount of id is owned or
			// can be covered by owned ingredients. exMaterials is the chain of craftable ids above
			// this call; meeting id in it again means a recipe loop, which is logged and counts as
			// not coverable.
			bool result = true;

			if (exMaterials.Contains(id))
			{
				string debug = string.Empty;
				exMaterials.ForEach(s => debug += s + ",");
				Debug.Log("One of material in [" + debug + "] will cause infiniteLoop:Found at " + id.ToString());
				return false;
			}

			// Craftable ids join the chain before recursing, and each child receives its own copy.
			// Sibling branches therefore never see each other's ids, and only a repeat along one
			// path, such as A needing B needing A, is caught.
			if (equipCraftInfo.IsCraftable(id))
			{
				exMaterials.Add(id);

				List<string>    newExMaterials = new List<string>();
				exMaterials.ForEach(s => newExMaterials.Add(s));

				// Each entry is a pair: [0] is the ingredient id and [1] the amount needed per
				// crafted unit.
				List<int[]> requiredMaterial = equipCraftInfo.GetRequiredMaterial(id);
				Dictionary<string, List<MaterialToHero>> table;
				switch (ContainerUtil.GetContentsFromItemId(id))
				{
					case "01": table = materialLackTable01; break;
					case "02": table = materialLackTable02; break;
					case "03": table = materialLackTable03; break;
					default: table = materialLackTable03; break;
				}

				if (!table.ContainsKey(id))
				{
					table.Add(id, new List<MaterialToHero>());
				}
				// Duplicate guards keep a slot listed once per material even when several recipes
				// in the tree share it.
				if (!table[id].Contains(hero))
				{
					table[id].Add(hero);
				}

				if (!materialLackTableInv.ContainsKey(hero))
				{
					materialLackTableInv.Add(hero, new List<string>());
				}
				if (!materialLackTableInv[hero].Contains(id))
				{
					materialLackTableInv[hero].Add(id);
				}

				// Children are asked only for the shortfall: amount per unit times (needAmount
				// minus owned). E.g. needing 1 of an item with 0 owned and a recipe of 3 X asks
				// for 3 X; owning 1 asks for 0, and owning 2 gives a negative need that any owned
				// count meets. Children are visited in every case, so their table entries are
				// always written.
				for (int i = 0; i < requiredMaterial.Count; i++)
				{
					result &= AddMaterialToTable(requiredMaterial[i][0].ToString(),
						(requiredMaterial[i][1] * (needAmount - materialManager.GetOwningMaterialCount(int.Parse(id)))), hero, new List<string>(newExMaterials));
				}

				// Owning enough of id itself wins regardless of the ingredients; otherwise the
				// result is the AND over all ingredients, so one short ingredient makes the whole
				// item unavailable.
				if (materialManager.GetOwningMaterialCount(int.Parse(id)) >= needAmount)
				{
					return true;
				}
				else
				{
					return result;
				}
			}
			else
			{
				// Non-craftable materials are leaves: they are registered and their owned count is
				// compared against needAmount.
				Dictionary<string, List<MaterialToHero>> table;
				switch (ContainerUtil.GetContentsFromItemId(id))
				{
					case "01": table = materialLackTable01; break;
					case "02": table = materialLackTable02; break;
					case "03": table = materialLackTable03; break;
					default: table = materialLackTable03; break;
				}

				if (!table.ContainsKey(id))
				{
					table.Add(id, new List<MaterialToHero>());
				}
				table[id].Add(hero);
				if (!materialLackTableInv.ContainsKey(hero))
				{
					materialLackTableInv.Add(hero, new List<string>());
				}
				if (!materialLackTableInv[hero].Contains(id))
				{
					materialLackTableInv[hero].Add(id);
				}

				if (materialManager.GetOwningMaterialCount(int.Parse(id)) >= needAmount)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Re-evaluates every slot registered under matId after that material changed, asking
		/// MaterialManager.IsAcquireableEquip about the slot's current equipment instead of
		/// rebuilding the tables. Entries are resolved with GetAcquiredHeroById, so they are
		/// expected to belong to acquired heroes. The outcome per slot follows InitLackTable: on;
		/// off and queued in lvLackTable for a level shortfall; or off.
		/// </summary>
		private void CheckMatLackTable(string matId)
		{
			List<MaterialToHero> matLackList;

			Dictionary<string, List<MaterialToHero>> table;
			switch (ContainerUtil.GetContentsFromItemId(matId))
			{
				case "01": table = materialLackTable01; break;
				case "02": table = materialLackTable02; break;
				case "03": table = materialLackTable03; break;
				default: table = materialLackTable03; break;
			}

			// A material missing from its table has no waiting slot, so nothing changes.
			if (table.ContainsKey(matId))
			{
				matLackList = table[matId];
				for (int i = 0; i < matLackList.Count; i++)
				{
					CommonHeroInfo forCheck = heroManager.GetAcquiredHeroById(matLackList[i].heroId);
					int wearId = forCheck.equipments[matLackList[i].equipPos].equipId;
					if (materialManager.IsAcquireableEquip(wearId, 1, new List<int>()))
					{
						if (Singleton<EquipmentBaseInfo>.GetInstance.GetRequiredEquipLv(wearId.ToString()) > forCheck.level)
						{
							lvLackTable.Add(matLackList[i]);
							this.GetBooleanData(HighLightType.battleResult_hero_card.ToString() + forCheck.heroId.ToString() + "_" + matLackList[i].equipPos.ToString()).SetHighLightOn(false);
						}
						else
						{
							this.GetBooleanData(HighLightType.battleResult_hero_card.ToString() + forCheck.heroId.ToString() + "_" + matLackList[i].equipPos.ToString()).SetHighLightOn(true);
						}
					}
					else
					{
						this.GetBooleanData(HighLightType.battleResult_hero_card.ToString() + forCheck.heroId.ToString() + "_" + matLackList[i].equipPos.ToString()).SetHighLightOn(false);
					}
				}
			}
		}

		/// <summary>
		/// Looks only at this hero's slots already queued in lvLackTable. Once the hero's level
		/// reaches the equipment's required level, the slot leaves the queue and lights; otherwise
		/// it stays queued and dark. E.g. required level 30 with hero level 29 keeps it dark, and
		/// at level 30 it lights.
		/// </summary>
		private void CheckLvLackTable(CommonHeroInfo heroInfo)
		{
			for (int i = 0; i < heroInfo.equipments.Length; i++)
			{
				MaterialToHero mToH = new MaterialToHero(heroInfo.heroId, i);
				if (lvLackTable.Contains(mToH))
				{
					if (Singleton<EquipmentBaseInfo>.GetInstance.GetRequiredEquipLv(heroInfo.equipments[i].equipId.ToString()) <= heroInfo.level)
					{
						lvLackTable.Remove(mToH);
						this.GetBooleanData(HighLightType.battleResult_hero_card.ToString() + heroInfo.heroId.ToString() + "_" + mToH.equipPos.ToString()).SetHighLightOn(true);
					}
					else
					{
						this.GetBooleanData(HighLightType.battleResult_hero_card.ToString() + heroInfo.heroId.ToString() + "_" + mToH.equipPos.ToString()).SetHighLightOn(false);
					}
				}
			}
		}

		/// <summary>
		/// Unhooks a slot whose equipment was worn. It removes the slot from each material list
		/// named by the inverse table, deletes materials left with no slots, and drops the slot's
		/// inverse entry and its lvLackTable entry.
		/// </summary>
		private void RemoveLackTable(CommonHeroInfo heroInfo, int equipPos)
		{
			MaterialToHero mToH = new MaterialToHero(heroInfo.heroId, equipPos);
			if (materialLackTableInv.ContainsKey(mToH))
			{
				List<string>    matIdList   = materialLackTableInv[mToH];
				for (int i = 0; i < matIdList.Count; i++)
				{
					Dictionary<string, List<MaterialToHero>> table;
					switch (ContainerUtil.GetContentsFromItemId(matIdList[i]))
					{
						case "01": table = materialLackTable01; break;
						case "02": table = materialLackTable02; break;
						case "03": table = materialLackTable03; break;
						default: table = materialLackTable03; break;
					}

					if (table.ContainsKey(matIdList[i]))
					{
						List<MaterialToHero> matToHeroList   = table[matIdList[i]];
						matToHeroList.Remove(mToH);
						if (matToHeroList.Count == 0)
						{
							table.Remove(matIdList[i]);
						}
					}
				}
				materialLackTableInv.Remove(mToH);
			}
			if (lvLackTable.Contains(mToH))
			{
				lvLackTable.Remove(mToH);
			}

			// If no copies of this equipment remain owned, other slots queued in lvLackTable for
			// the same equipment id also leave the queue. Matches are collected first and removed
			// afterwards so the list does not change while being indexed.
			int equipId = heroInfo.equipments[equipPos].equipId;
			List<MaterialToHero> removeList = new List<MaterialToHero>();
			if (materialManager.GetOwningMaterialCount(equipId) <= 0)
			{
				for (int i = 0; i < lvLackTable.Count; i++)
				{
					CommonHeroInfo forCheck = heroManager.GetAcquiredHeroById(lvLackTable[i].heroId);
					if (forCheck.equipments[lvLackTable[i].equipPos].equipId == equipId)
					{
						removeList.Add(lvLackTable[i]);
					}
				}
			}
			for (int i = 0; i < removeList.Count; i++)
			{
				lvLackTable.Remove(removeList[i]);
			}
		}

		/// <summary>
		/// Order matters. The slot is unhooked and darkened first, so it is no longer listed when
		/// slots waiting on the same equipment id are re-evaluated. All promote flags are
		/// recomputed last, because this slot may have been the hero's last empty one.
		/// </summary>
		public void OnWearEquip(CommonHeroInfo heroInfo, int equipPos)
		{
			MaterialToHero mToh = new MaterialToHero(heroInfo.heroId, equipPos);
			RemoveLackTable(heroInfo, equipPos);
			this.GetBooleanData(HighLightType.battleResult_hero_card.ToString() + heroInfo.heroId.ToString() + "_" + equipPos.ToString()).SetHighLightOn(false);

			CheckMatLackTable(heroInfo.equipments[equipPos].equipId.ToString());
			CheckHeroPromote();
		}

		/// <summary>
		/// Sets up a newly obtained hero. It adds slot and promote flags (the Add methods ignore
		/// existing keys) and builds its lack-table entries. It then sets its evolution flag from
		/// materialPercent alone and refreshes every promote flag.
		/// </summary>
		public void OnSummonHero(CommonHeroInfo heroInfo)
		{
			for (int i = 0; i < heroInfo.equipments.Length; i++)
			{
				AddHeroEquipData(heroInfo, i);
				AddHeroPromoteData(heroInfo);
			}
			InitLackTable(heroInfo);
			if (heroInfo.materialPercent >= 1f)
			{
				this.GetBooleanData(HighLightType.battleResult_hero_card.ToString() + heroInfo.heroId.ToString() + "_evol").SetHighLightOn(true);
			}
			else
			{
				this.GetBooleanData(HighLightType.battleResult_hero_card.ToString() + heroInfo.heroId.ToString() + "_evol").SetHighLightOn(false);
			}
			CheckHeroPromote();
		}

		/// <summary>
		/// Re-runs the lack-table build for the hero's unequipped slots, resetting their slot
		/// flags, then recomputes all promote flags.
		/// </summary>
		public void OnPromoteHero(CommonHeroInfo heroInfo)
		{
			InitLackTable(heroInfo);
			CheckHeroPromote();
		}

		
		/// <summary>
		/// Sets the evolution flag from the hero's current state: on when materialPercent is at
		/// least 1 and evolution is below the maximum, off otherwise. Unlike CheckHeroEvolution, it
		/// can clear the flag.
		/// </summary>
		public void OnEvolutionHero(CommonHeroInfo heroInfo)
		{
				if (heroInfo.materialPercent >= 1f && heroInfo.evolution < Singleton<GeneralInfo>.GetInstance.GetCharacterEvolutionMax())
				{
					this.GetBooleanData(HighLightType.battleResult_hero_card.ToString() + heroInfo.heroId.ToString() + "_evol").SetHighLightOn(true);
				}
				else
				{
					this.GetBooleanData(HighLightType.battleResult_hero_card.ToString() + heroInfo.heroId.ToString() + "_evol").SetHighLightOn(false);
				}
		}

		/// <summary>
		/// Lights the evolution flag without checking materialPercent or the evolution maximum.
		/// </summary>
		public void OnAcquiredSoulStone(CommonHeroInfo heroInfo)
		{
			this.GetBooleanData(HighLightType.battleResult_hero_card.ToString() + heroInfo.heroId.ToString() + "_evol").SetHighLightOn(true);
		}

		// 재료 획득 했을 때 materialTable 체크
		public void OnAcqruiedMaterial(string matId)
		{
			// Only slots registered under matId are re-evaluated; all other slot flags stay as
			// they were.
			CheckMatLackTable(matId);
		}

		// heroDetail 장비 창에 들어갔을 때 체크
		public void OnHeroLvUp(CommonHeroInfo heroInfo)
		{
			// Only the level queue is rechecked; slots that were short of materials are not
			// re-evaluated here.
			CheckLvLackTable(heroInfo);
		}
		#endregion

		#endregion
	}
}
