/*
 * Keeps the player's owned counts of materials and equipment in two dictionaries. Which dictionary
 * an id uses depends on whether ContainerUtil.GetContentsFromItemId returns "01" for it, and
 * evolution, ownership and craftability questions are answered from these counts. LoadMaterialData
 * fills the counts from server JSON, and ConsumeMaterial lowers them locally. Crafting runs
 * CraftEquip → RequestCraftEquip → ResponseCraftEquip, with the caller's callback held in a field
 * between request and response. Material display info is built on demand and cached in
 * materialData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using TELRIVIO;

namespace TELRIVIO
{
	public class MaterialManager : Singleton<MaterialManager>
	{
		/// <summary>
		/// Display-info cache keyed by material id, filled only by GetRequiredEvolMaterial.
		/// </summary>
		public Dictionary<int, BaseMaterialInfo> materialData;
		/// <summary>
		/// Amounts for ids not classified "01"; equipmentCount holds the "01" ones, and every
		/// lookup below picks the dictionary by that same test.
		/// </summary>
		public Dictionary<int, int> materialCount;
		public Dictionary<int, int> equipmentCount;

		private static readonly string KEY_CRAFT_EQUIP = "craft_equipment";

		public MaterialManager()
		{
			// The dictionaries are created here, so other members can assume they are non-null;
			// calling Init again discards all counts and cached info.
			Init();
		}

		/// <summary>
		/// Set by CraftEquip before the request and cleared after a successful response, so only
		/// one pending callback is held; a second CraftEquip before the response replaces the
		/// first.
		/// </summary>
		System.Action craftEquipCallback = null;
		public MaterialBaseInfo materialBaseInfo
		{
			get { return Singleton<MaterialBaseInfo>.GetInstance; }
		}

		public EquipmentBaseInfo equipmentBaseInfo
		{
			get { return Singleton<EquipmentBaseInfo>.GetInstance; }
		}

		public EquipmentCraftInfo equipmentCraftInfo
		{
			get { return Singleton<EquipmentCraftInfo>.GetInstance; }
		}

		public CharacterEvolutionInfo characterEvolutionInfo
		{
			get { return Singleton<CharacterEvolutionInfo>.GetInstance; }
		}

		public void Init()
		{
			materialData = new Dictionary<int, BaseMaterialInfo>();
			materialCount = new Dictionary<int, int>();
			equipmentCount = new Dictionary<int, int>();
		}

		/// <summary>
		/// Accepts either one object with "base" and "amount" fields or an array whose elements
		/// hold id and amount at indexes 0 and 1. Amounts replace any earlier count, so the data is
		/// taken as the current total, not a delta. Null input is ignored.
		/// </summary>
		public void LoadMaterialData(JsonData materialsData)
		{
			if (materialsData == null)
				return;

			if (!materialsData.IsArray)
			{
				int materialBaseId = (int)materialsData.GetField("base");
				int amount = (int)materialsData.GetField("amount");

				if (ContainerUtil.GetContentsFromItemId(materialBaseId.ToString()) == "01")
				{
					if (equipmentCount.ContainsKey(materialBaseId))
						equipmentCount[materialBaseId] = amount;
					else
						equipmentCount.Add(materialBaseId, amount);
				}
				else
				{
					if (materialCount.ContainsKey(materialBaseId))
						materialCount[materialBaseId] = amount;
					else
						materialCount.Add(materialBaseId, amount);
				}

				return;
			}

			for (int i = 0; i < materialsData.Count; ++i)
			{
				JsonData json = materialsData[i];
				int materialBaseId = (int)json[0];
				int amount = (int)json[1];

				if (ContainerUtil.GetContentsFromItemId(materialBaseId.ToString()) == "01")
				{
					if (equipmentCount.ContainsKey(materialBaseId))
						equipmentCount[materialBaseId] = amount;
					else
						equipmentCount.Add(materialBaseId, amount);
				}
				else
				{
					if (materialCount.ContainsKey(materialBaseId))
						materialCount[materialBaseId] = amount;
					else
						materialCount.Add(materialBaseId, amount);
				}
			}
		}

		/// <summary>
		/// Looks up name, description and icon from MaterialBaseInfo, using the id as a string key.
		/// </summary>
		BaseMaterialInfo IdToMaterialInfo(int materialId)
		{
			return new BaseMaterialInfo(
				materialId,
				materialBaseInfo.GetName(materialId.ToString()),
				materialBaseInfo.GetDescription(materialId.ToString()),
				materialBaseInfo.GetIcon(materialId.ToString())
				);
		}

		/// <summary>
		/// Returns 0 when the hero's required material is not in materialCount; unlike the int
		/// overload, it never checks equipmentCount.
		/// </summary>
		public int GetOwningMaterialCount(BaseHeroInfo baseHeroInfo)
		{
			int materialId = GetRequiredEvolMaterialId(baseHeroInfo);

			if (materialCount.ContainsKey(materialId))
				return materialCount[materialId];

			return 0;
		}

		public int GetOwningMaterialCount(int materialId)
		{
			if (ContainerUtil.GetContentsFromItemId(materialId.ToString()) == "01")
			{
				if (equipmentCount.ContainsKey(materialId))
					return equipmentCount[materialId];
				else
					return 0;
			}

			if (materialCount.ContainsKey(materialId))
				return materialCount[materialId];

			return 0;
		}

		/// <summary>
		/// The requirement is keyed by hero id and a target grade. At evolution 0 the grade is the
		/// hero's initial grade from IOCharacterBaseInfo; otherwise it is evolution + 1, so a hero
		/// at evolution 2 looks up "3". At or above the configured maximum it returns 0.
		/// </summary>
		public int GetRequiredEvolMaterialCount(BaseHeroInfo baseHeroInfo)
		{
			if (baseHeroInfo.evolution >= Singleton<GeneralInfo>.GetInstance.GetCharacterEvolutionMax())
				return 0;

			if (baseHeroInfo.evolution == 0)
				return characterEvolutionInfo.RequireMaterialCount(baseHeroInfo.heroId.ToString(), Singleton<IOCharacterBaseInfo>.GetInstance.GetInitGrade(baseHeroInfo.heroId.ToString()).ToString());

			return characterEvolutionInfo.RequireMaterialCount(baseHeroInfo.heroId.ToString(), (baseHeroInfo.evolution + 1).ToString());
		}

		/// <summary>
		/// Builds and stores the info on first request, so the table lookups run once per id. At
		/// max evolution the id is 0, and an entry for 0 is cached like any other.
		/// </summary>
		public BaseMaterialInfo GetRequiredEvolMaterial(BaseHeroInfo baseHeroInfo)
		{
			int position = GetRequiredEvolMaterialId(baseHeroInfo);

			if (materialData.ContainsKey(position))
				return materialData[position];

			BaseMaterialInfo newMaterial = IdToMaterialInfo(position);
			materialData.Add(position, newMaterial);
			return newMaterial;
		}

		/// <summary>
		/// Same grade choice as GetRequiredEvolMaterialCount, but returns the material id; 0 at max
		/// evolution.
		/// </summary>
		public int GetRequiredEvolMaterialId(BaseHeroInfo baseHeroInfo)
		{
			if (baseHeroInfo.evolution >= Singleton<GeneralInfo>.GetInstance.GetCharacterEvolutionMax())
				return 0;

			if (baseHeroInfo.evolution == 0)
				return characterEvolutionInfo.RequireMaterialID(baseHeroInfo.heroId.ToString(), Singleton<IOCharacterBaseInfo>.GetInstance.GetInitGrade(baseHeroInfo.heroId.ToString()).ToString());

			return characterEvolutionInfo.RequireMaterialID(baseHeroInfo.heroId.ToString(), (baseHeroInfo.evolution + 1).ToString());
		}

		/// <summary>
		/// True only if the id is present with a count of at least requireAmount; a missing id is
		/// not owned even when requireAmount is 0.
		/// </summary>
		public bool IsOwningMaterial(int materialId, int requireAmount)
		{
			if (ContainerUtil.GetContentsFromItemId(materialId.ToString()) == "01")
			{
				if (equipmentCount.ContainsKey(materialId) && equipmentCount[materialId] >= requireAmount)
					return true;
				else
					return false;
			}

			if (materialCount.ContainsKey(materialId) && materialCount[materialId] >= requireAmount)
				return true;

			return false;
		}

		/// <summary>
		/// Subtracts only when the whole amount is available; otherwise it logs and returns false
		/// with counts unchanged. The next LoadMaterialData for the same id overwrites these local
		/// changes.
		/// </summary>
		public bool ConsumeMaterial(int materialId, int amount)
		{
			if (ContainerUtil.GetContentsFromItemId(materialId.ToString()) == "01")
			{
				if (equipmentCount.ContainsKey(materialId))
				{
					if (equipmentCount[materialId] >= amount)
						equipmentCount[materialId] -= amount;
					else
					{
						Debug.Log("MaterialManaver.cs - > Not enough equipment");
						return false;
					}
				}
				else
				{
					Debug.Log("MaterialManaver.cs - > Not enough equipment");
					return false;
				}

			}
			else
			{
				if (materialCount.ContainsKey(materialId))
				{
					if (materialCount[materialId] >= amount)
						materialCount[materialId] -= amount;
					else
					{
						Debug.Log("MaterialManaver.cs - > Not enough material");
						return false;
					}
				}
				else
				{
					Debug.Log("MaterialManaver.cs - > Not enough material");
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Recursively decides whether requireAmount of an item is owned or craftable from owned
		/// parts. exEquipsList holds the chain of items already being expanded, and meeting one of
		/// them again fails as a cycle.
		/// </summary>
		public bool IsAcquireableEquip(int equipmentId, int requireAmount, List<int> exEquipsList)
		{
			bool isCraftable = true;

			string equipList = string.Empty;
			exEquipsList.ForEach(delegate(int s) {
				equipList += s.ToString() + ",";
			});

			if (IsOwningMaterial(equipmentId, requireAmount))
				return true;

			if (equipmentCraftInfo.IsCraftable(equipmentId.ToString()))
			{
				if (exEquipsList.Contains(equipmentId))
				{
					string debug = string.Empty;
					exEquipsList.ForEach(delegate(int s) {
						debug += s + ",";
					});
					Debug.Log("One of material in [" + debug + "] will cause infiniteLoop:Found at " + equipmentId);
					return false;
				}

				// Each recursive call gets its own copy of the chain, so sibling branches do not
				// see each other's items.
				List<int> nextExEquipList = new List<int>();
				exEquipsList.ForEach(delegate(int s) {
					nextExEquipList.Add(s);
				});
				nextExEquipList.Add(equipmentId);
					
				List<int[]> requireMaterials = equipmentCraftInfo.GetRequiredMaterial(equipmentId.ToString());
				// Each part is asked for its per-unit amount times the shortfall: needing 3 while
				// owning 1, with a recipe of 2 of part X, asks for 2 × 2 = 4 of X. Every part must
				// succeed, and all parts are evaluated without stopping early.
				for (int i = 0; i < requireMaterials.Count; ++i)
					isCraftable &= IsAcquireableEquip(requireMaterials[i][0], requireMaterials[i][1] * (requireAmount - GetOwningMaterialCount(equipmentId)), nextExEquipList);

				return isCraftable;
			}

			return false;
		}

		/// <summary>
		/// Checks only the direct recipe parts, without consuming them, then sends the request.
		/// True means the request was sent; ResponseCraftEquip calls del later, and only on
		/// success.
		/// </summary>
		public bool CraftEquip(int materialId, System.Action del)
		{
			List<int[]> requireMaterials = equipmentCraftInfo.GetRequiredMaterial(materialId.ToString());

			for (int i = 0; i < requireMaterials.Count; ++i)
			{
				int requireMaterialId = requireMaterials[i][0];
				int requiredAmount = requireMaterials[i][1];

				if (!IsOwningMaterial(requireMaterialId, requiredAmount))
				{
					Debug.Log("MaterialManager.cs -> Not enought material");
					return false;
				}
			}

			craftEquipCallback = del;
			RequestCraftEquip(materialId);
			return true;
		}

		void RequestCraftEquip(int materialId)
		{
			NetworkManager networkManager = MonoSingletonWithCreate<NetworkManager>.GetInstance;
			JsonData param = new JsonData();

			param["mbase"] = materialId;

			networkManager.RequestProtocol2(KEY_CRAFT_EQUIP, param, new NetworkManager.Response(ResponseCraftEquip), new NetworkManager.FailMsg(OnFailedCraftEquip));

			Debug.Log(materialId);
		}

		/// <summary>
		/// On "succeeded" it reloads the server counts for spent materials and for the crafted
		/// item, which is a single object handled by LoadMaterialData's non-array branch. It then
		/// logs the recipe's gold cost and runs and clears the callback. Other statuses only log.
		/// </summary>
		void ResponseCraftEquip(JsonData data)
		{
			if(data.GetField("status").ToString() != "succeeded")
			{
				Debug.Log("Protocol Failed");
				return;
			}

			LoadMaterialData(data.GetField("materials"));
			LoadMaterialData(data.GetField("crafted_material"));

			string gold = Singleton<EquipmentCraftInfo>.GetInstance.GetRequireGold(data["crafted_material"]["base"].ToString());
			Singleton<GoogleAnalyticsLog>.GetInstance.CraftEquipment(gold);

			if(craftEquipCallback != null)
				craftEquipCallback();

			craftEquipCallback = null;
		}

		/// <summary>
		/// Only logs; the stored callback is not invoked.
		/// </summary>
		void OnFailedCraftEquip(string msg)
		{
			Debug.Log(msg);
		}

		/// <summary>
		/// Collects ids with a positive count whose decimal text has "06" at characters 4 and 5;
		/// Substring needs at least five digits.
		/// </summary>
		public List<string> GetLegoList()
		{
			List<string> LegoList = new List<string>();
			foreach (int k in materialCount.Keys)
			{
				if (k.ToString().Substring(3, 2) == "06" && materialCount[k] > 0)
				{
					LegoList.Add(k.ToString());
				}
			}  
			return LegoList;
		}
	}

	/// <summary>
	/// Display info built by IdToMaterialInfo and cached in MaterialManager.materialData.
	/// </summary>
	public struct BaseMaterialInfo
	{
		public int materialId;
		public string name;
		public string description;
		public string icon;

		public BaseMaterialInfo(int _materialId, string _name, string _description, string _icon)
		{
			this.materialId = _materialId;
			this.name = _name;
			this.description = _description;
			this.icon = _icon;
		}
	}

	/// <summary>
	/// The equipment id is fixed after construction, while the equipped flag can change.
	/// </summary>
	public class BaseEquipInfo
	{
		public int equipId { get; private set; }
		public bool isEquiped { get; set; }

		public BaseEquipInfo(int _equipId, bool _isEquiped)
		{
			this.equipId = _equipId;
			this.isEquiped = _isEquiped;
		}
	}
}
