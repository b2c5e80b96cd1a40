/*
 * Builds and stores CodeCapKey objects, each combining a CODECAP-typed Key with its drink article
 * and the dedicated article linked to that key, per module. Keys are read per module from the key
 * controller's reservoir and turned into CodeCapKeys through CreateCodeCapKey and LoadData. Keys
 * in different modules that share a dedicated drink article (matched by DBKey) are handled as one
 * code cap. SetModuleAssignment adds or removes a module's copy, Update pushes key changes to
 * every copy, and Delete removes every copy before deleting the dedicated drink article. Alter is
 * not supported.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.Components
{
	public class CodeCapKeyCtl : SmartProductCtl
	{
		/// <summary>
		/// Reservoir and factory are passed as null; the methods below read keys and dedicated
		/// articles from the other controllers' reservoirs instead.
		/// </summary>
		public CodeCapKeyCtl()
		{
			SetReservoir(null);
			SetFactory(null);
		}

		internal List<short> GetModuleNumbers()
		{
			return DataLoaderFactory.Instance.GetModuls().Select(m => m.Number).ToList();
		}

		/// <summary>
		/// Returns one CodeCapKey per distinct dedicated drink article Id across all modules.
		/// Modules are visited in GetModuleNumbers order, and HashSet.Add returns false for an Id
		/// already seen, so the first module wins. For example, dedicated article Id 7 present in
		/// modules 1 and 2 yields only module 1's key.
		/// </summary>
		internal List<CodeCapKey> CrtFirstOfCodeCapKeys()
		{
			List<CodeCapKey> codeCapKeys = new List<CodeCapKey>();
			HashSet<int> existingMappedIDs = new HashSet<int>();
			List<short> modulenumbers = GetModuleNumbers();

			foreach (var moduleNr in modulenumbers)
			{
				List<Key> sourceKeys = GetDataLoader().GetKeyCtl(null).GetReservoir().GetSmartProducts(moduleNr).Where(x => x.Type == KeyTypeEnum.CODECAP).ToList();
				foreach (Key key in sourceKeys)
				{
					CodeCapKey codeCapKey = CreateCodeCapKey(key.ModuleNr, key);
					int dedicatedID = codeCapKey.GetDedicatedArticle().DrinkArticle.Id;
					if (existingMappedIDs.Add(dedicatedID))
					{
						codeCapKeys.Add(codeCapKey);
					}
				}
			}

			// The result is sorted by the PLU of each key's drink article, not by module.
			return codeCapKeys.OrderBy(X => X.GetDrinkArticleKey().Plu).ToList();
		}

		/// <summary>
		/// Loads keys the same way as the method above, but for one module and without dropping
		/// duplicates.
		/// </summary>
		internal List<CodeCapKey> GetCodeCapKeys(short moduleNr)
		{
			List<CodeCapKey> codeCapKeys = new List<CodeCapKey>();
			List<Key> sourceKeys = GetDataLoader().GetKeyCtl(null).GetReservoir().GetSmartProducts(moduleNr).Where(x => x.Type == KeyTypeEnum.CODECAP).ToList();
			foreach (Key key in sourceKeys)
			{
				codeCapKeys.Add(CreateCodeCapKey(key.ModuleNr, key));
			}
			return codeCapKeys.OrderBy(X => X.GetDrinkArticleKey().Plu).ToList();
		}

		/// <summary>
		/// Produces an unsaved CodeCapKey for a module, initialised from the Key its own
		/// constructor created.
		/// </summary>
		internal CodeCapKey CreateCodeCapKey(short moduleNr)
		{
			return CreateCodeCapKey(moduleNr, null);
		}

		private CodeCapKey CreateCodeCapKey(short moduleNr, Key key)
		{
			CodeCapKey codeCapKey = new CodeCapKey(moduleNr);
			// With no source key, LoadData receives the CodeCapKey's own Key, so new and loaded
			// objects go through the same initialisation.
			if (key == null)
			{
				LoadData(codeCapKey, codeCapKey.Key);
			}
			else
			{
				LoadData(codeCapKey, key);
			}
			return codeCapKey;
		}
		/// <summary>
		/// Copies the key data and the dedicated drink article into a CodeCapKey for another
		/// module. Both Ids are set to int.MinValue, the value GetKeys also checks to recognise a
		/// new entity.
		/// </summary>
		public CodeCapKey CreateCodeNewCapKeyFromCodeCapKey(short moduleNr, CodeCapKey codeCapKey)
		{
			CodeCapKey codeCapKeyNew = new CodeCapKey(moduleNr);
			codeCapKeyNew.InitCodeCapKey(codeCapKey.Key);
			codeCapKeyNew.SetDedicatedArticle(codeCapKey.DrinkArticleDedicated);
			codeCapKeyNew.Id = int.MinValue;
			codeCapKeyNew.Key.Id = int.MinValue;
			return codeCapKeyNew;
		}

		/// <summary>
		/// Lists every module whose dedicated-article reservoir has an entry whose drink article
		/// DBKey equals this code cap's dedicated drink article. A module is added once for each
		/// matching entry.
		/// </summary>
		internal List<short> GetModules(CodeCapKey codeCapKey)
		{
			List<short> modulenumbers = new List<short>();
			List<ObsaTraModule> scModules = DataLoaderFactory.Instance.GetModuls();
			foreach (ObsaTraModule scm in scModules)
			{
				List<DedicatedArticle> dedicatedArticles = DataLoaderFactory.Instance.GetDataLoader().GetDedicatedArticleCtl().GetReservoir().GetSmartProducts(scm.Number).Where(x => x.DrinkArticle.DBKey.Equals(codeCapKey.DrinkArticleDedicated.DBKey)).ToList();
				foreach (DedicatedArticle dedicatedArticle in dedicatedArticles)
				{
					modulenumbers.Add(dedicatedArticle.ModuleNr);
				}
			}
			return modulenumbers;
		}

		/// <summary>
		/// Gathers the CodeCapKey of every module that shares the dedicated drink article.
		/// SetModuleAssignment relies on this count to refuse removing the last copy.
		/// </summary>
		internal List<CodeCapKey> GetCodeCapKeys(CodeCapKey codeCapKey)
		{
			List<CodeCapKey> codeCapKeys = new List<CodeCapKey>();
			List<short> modulenumbers = GetModules(codeCapKey);

			foreach (short modulenumber in modulenumbers)
			{
				List<DedicatedArticle> dedicatedArticles = DataLoaderFactory.Instance.GetDataLoader().GetDedicatedArticleCtl().GetReservoir().GetSmartProducts(modulenumber).Where(x => x.DrinkArticle.DBKey.Equals(codeCapKey.DrinkArticleDedicated.DBKey)).ToList();
				foreach (DedicatedArticle dedicatedArticle in dedicatedArticles)
				{
					codeCapKeys.Add(CreateCodeCapKey(dedicatedArticle.ModuleNr, dedicatedArticle.Key));
				}
			}
			return codeCapKeys;
		}

		/// <summary>
		/// Returns null when the module has no match, and also when it has several, after logging a
		/// serious error. Callers therefore cannot tell these two cases apart from the return
		/// value.
		/// </summary>
		internal CodeCapKey GetCodeCapKey(short moduleNr, DrinkArticle drinkArticleDedicated)
		{
			List<CodeCapKey> codeCapKeys = new List<CodeCapKey>();
			List<DedicatedArticle> dedicatedArticles = DataLoaderFactory.Instance.GetDataLoader().GetDedicatedArticleCtl().GetReservoir().GetSmartProducts(moduleNr).Where(x => x.DrinkArticle.DBKey.Equals(drinkArticleDedicated.DBKey)).ToList();
			foreach (DedicatedArticle dedicatedArticle in dedicatedArticles)
			{
				codeCapKeys.Add(CreateCodeCapKey(dedicatedArticle.ModuleNr, dedicatedArticle.Key));
			}
			if (codeCapKeys.Count == 0) return null;
			if (codeCapKeys.Count == 1) return codeCapKeys[0];
			LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "CodeCapKeyCtl.GetCodeCapKey() gibt für DrinkArticle drinkArticleDedicated mehr als einen Treffer aus!");
			return null;
		}

		/// <summary>
		/// Fills the CodeCapKey in order: key data, Id and drink article first, then the dedicated
		/// article. Only dedicated entries whose drink article has type CODECAP are attached.
		/// Entries of any other type are logged as serious errors, and entries with no drink
		/// article are skipped. Pouring transponders are fetched last because they are looked up by
		/// the dedicated drink article set in the loop.
		/// </summary>
		private void LoadData(CodeCapKey codeCapKey, Key key)
		{
			codeCapKey.InitCodeCapKey(key);
			codeCapKey.Id = key.Id;
			codeCapKey.InitDrinkArticleKey(key.DrinkArticle);

			List<DedicatedArticle> dedicatedArticles = GetDataLoader().GetDedicatedArticleCtl().GetDedicatedArticles(key);
			foreach (DedicatedArticle dedicatedArticle in dedicatedArticles)
			{
				if (dedicatedArticle.DrinkArticle != null)
				{
					if (dedicatedArticle.DrinkArticle.Type == DrinkArticleTypeEnum.CODECAP)
					{
						codeCapKey.SetDedicatedArticle(dedicatedArticle);
					}
					else
					{
						LogWriter.Instance.Log(MessageType.ERROR_SERIOUS,  "Für CodeCap gibt es keine Folgekredite!");
					}
				}
			}
			codeCapKey.PouringTransponders = DataLoaderFactory.Instance.GetDataLoader().GetPouringTransponderCtl().GetTransponders(codeCapKey.DrinkArticleDedicated);
		}

		/// <summary>
		/// Null or any non-CodeCapKey argument is logged and gives null, which Insert and Update
		/// turn into a false result.
		/// </summary>
		private CodeCapKey GetCodeCapKey(SmartProduct smartProduct)
		{
			CodeCapKey codeCapKey = null;
			if (smartProduct != null) codeCapKey = smartProduct as CodeCapKey;

			if (codeCapKey == null)
			{
				LogWriter.Instance.Log(MessageType.ERROR_SERIOUS,  "CodeCapKeyCtl konnte CodeCapKey nicht ermitteln aus:", smartProduct);
				return null;
			}
			return codeCapKey;
		}
		/// <summary>
		/// The loop never stops early, so with several matches the last one in the list is
		/// returned. Keys without a drink article are skipped.
		/// </summary>
		internal CodeCapKey GetCodeCapKey(List<CodeCapKey> codeCapKeys, DrinkArticle drinkArticleKey)
		{
			if (drinkArticleKey == null) return null;
			CodeCapKey result = null;
			foreach (CodeCapKey codeCapKey in codeCapKeys)
			{
				if (codeCapKey.GetDrinkArticleKey() != null)
				{
					if (codeCapKey.GetDrinkArticleKey().DBKey.Equals(drinkArticleKey.DBKey)) result = codeCapKey;
				}
			}
			return result;
		}
		internal bool IsDrinkArticleKeyInUse(List<CodeCapKey> codeCapKeys, DrinkArticle drinkArticleKey)
		{
			return GetCodeCapKey(codeCapKeys, drinkArticleKey) != null;
		}
		/// <summary>
		/// Selecting a module that has no key inserts a copy. Deselecting a module that has one
		/// deletes its Key, unless only one copy exists across all modules. In that case nothing
		/// changes and false is returned. Every other case, including selecting an existing key,
		/// returns true.
		/// </summary>
		internal bool SetModuleAssignment(CodeCapKey codeCapKey, short moduleNr, bool isSelected)
		{
			CodeCapKey codeCapKeyExisting = GetCodeCapKey(moduleNr, codeCapKey.DrinkArticleDedicated);
			if (codeCapKeyExisting == null)
			{
				//Codecapkey gibt es noch nicht.
				if (isSelected)
				{
					CodeCapKey codeCapKeyNew = CreateCodeNewCapKeyFromCodeCapKey(moduleNr, codeCapKey);
					Insert(codeCapKeyNew);
				}
				return true;
			}
			else
			{
				//Codecapkey gibt es schon.
				if (!isSelected)
				{
					List<CodeCapKey> ccks = GetCodeCapKeys(codeCapKey);
					if (ccks.Count == 1) return false;
					GetDataLoader().GetKeyCtl(null).Delete(codeCapKeyExisting.Key, null);
				}
				return true;
			}
		}

		/// <summary>
		/// Performs the same last-match search, but on the CodeCapKey's own DBKey.
		/// </summary>
		internal CodeCapKey GetCodeCapKey(List<CodeCapKey> codeCapKeys, DBKey dBKey)
		{
			CodeCapKey result = null;
			foreach (CodeCapKey ccKey in codeCapKeys)
			{
				if (ccKey.DBKey.Equals(dBKey)) result = ccKey;
			}
			return result;
		}

		/// <summary>
		/// Stores the key, the dedicated drink article, the key's drink article and the dedicated
		/// article, in that order. Because of &amp;&amp;, the first failing Alter skips the rest.
		/// The article type update and the re-initialisation from Key run whatever the result.
		/// </summary>
		internal override bool Insert(SmartProduct smartProduct)
		{
			CodeCapKey codeCapKey = GetCodeCapKey(smartProduct);
			if (codeCapKey == null) return false;
			bool result = GetDataLoader().GetKeyCtl(null).Alter(codeCapKey.Key, codeCapKey.Key.DBKey)
				&& GetDataLoader().GetDrinkArticleCtl().Alter(codeCapKey.DrinkArticleDedicated)
				&& GetDataLoader().GetDrinkArticleCtl().Alter(codeCapKey.GetDrinkArticleKey())
				&& GetDataLoader().GetDedicatedArticleCtl().Alter(codeCapKey.GetDedicatedArticle());
			GetDataLoader().GetDrinkArticleCtl().UpdateArticleTypeAndUse(codeCapKey.ModuleNr, codeCapKey.GetDrinkArticleKey());
			codeCapKey.InitCodeCapKey(codeCapKey.Key);

			return result;
		}
		/// <summary>
		/// Updates the drink article, copies the edited key data into the Key of every module
		/// sharing the dedicated article, and then updates the dedicated drink article and the
		/// dedicated article. After the first failure, &amp;&amp; skips the remaining controller
		/// calls. ccKey.Key.Update still runs in memory for each copy.
		/// </summary>
		internal override bool Update(SmartProduct smartProduct, DBKey dbKey)
		{
			CodeCapKey codeCapKey = GetCodeCapKey(smartProduct);
			if (codeCapKey == null) return false;
			bool result = true;
			result = result && GetDataLoader().GetDrinkArticleCtl().Update(codeCapKey.GetDrinkArticleKey(), codeCapKey.GetDrinkArticleKey().DBKey);

			foreach (CodeCapKey ccKey in GetCodeCapKeys(codeCapKey))
			{
				ccKey.Key.Update(codeCapKey.Key);
				result = result && GetDataLoader().GetKeyCtl(null).Update(ccKey.Key, ccKey.Key.DBKey);
			}
			result = result && GetDataLoader().GetDrinkArticleCtl().Update(codeCapKey.DrinkArticleDedicated, codeCapKey.DrinkArticleDedicated.DBKey);
			result = result && GetDataLoader().GetDedicatedArticleCtl().Update(codeCapKey.GetDedicatedArticle(), codeCapKey.GetDedicatedArticle().DBKey);
			GetDataLoader().GetDrinkArticleCtl().UpdateArticleTypeAndUse(codeCapKey.ModuleNr, codeCapKey.GetDrinkArticleKey());
			return result;
		}

		/// <summary>
		/// Deletes each module's Key, then the dedicated drink article. A clone of that article is
		/// taken before any key is deleted, and the clone is what the final delete receives. Once a
		/// delete fails, &amp;&amp; skips the rest.
		/// </summary>
		internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
		{
			//logging
			bool result = true;
			CodeCapKey codeCapKey = (CodeCapKey)smartProduct;
			LogWriter.Instance.Log(MessageType.BASIC,
				"Start löschen CodeCapKey mit dem DedicatedtArtikel " +
				(null != codeCapKey.DrinkArticleDedicated ? codeCapKey.DrinkArticleDedicated.ToString() : "")
				+ " für ALLE Module der Konfiguration", smartProduct);

			DrinkArticle drinkArticleKeyTmp = DrinkArticle.Clone(codeCapKey.DrinkArticleDedicated);
			foreach (short modulenumber in GetModules(codeCapKey))
			{
				// Each module is resolved again here; a module where GetCodeCapKey finds none or
				// several keys is skipped.
				CodeCapKey ccKeyExisting = GetCodeCapKey(modulenumber, codeCapKey.DrinkArticleDedicated);
				if (ccKeyExisting == null) continue;
				result = result && GetDataLoader().GetKeyCtl(null).Delete(ccKeyExisting.Key, preReporting);
			}

			result = result && GetDataLoader().GetDrinkArticleCtl().Delete(drinkArticleKeyTmp, preReporting);
			return result;
		}

		internal override bool Alter(SmartProduct smartProduct)
		{
			throw new NotSupportedException("Der Aufruf von ALTER in CodeCapKeyCtl wird nicht unterstützt!");
		}

		/// <summary>
		/// Returns the CODECAP keys offered for a CAN node, and none if the node's module has no
		/// code cap device. Only the first device is checked. For a new node (Id int.MinValue)
		/// whose device display lock is not set, only keys not yet bound to a CAN node are
		/// returned. Otherwise, all CODECAP keys of the module are returned if the device's lock
		/// index equals the node's BusId, and none if it does not.
		/// </summary>
		internal List<Key> GetKeys(CanNode canNode)
		{
			List<Key> keys = new List<Key>();

			//Ist ein CodedCapDevice (Codierkasten) an diesem Modul angeschlossen?
			if (GetDataLoader().GetCodeCapDeviceCtl().GetReservoir().GetSmartProducts(canNode.ModuleNr).Count == 0)
			{
				return keys;
			}
			else
			{
				CodeCapDevice codeCapDevice = GetDataLoader().GetCodeCapDeviceCtl().GetReservoir().GetSmartProducts(canNode.ModuleNr).First();

				if (canNode.Id == int.MinValue && (codeCapDevice == null || !codeCapDevice.LockDisplayLock.IsDisplayLock()))
				{
					//CanNode für neue Entität, Codierkasten ist NICHT angeschlossen
					List<Key> codeCapKeys = GetDataLoader().GetKeyCtl(null).GetReservoir().GetSmartProducts(canNode.ModuleNr).Where(x => x.Type == KeyTypeEnum.CODECAP).ToList();
					foreach (Key codeCapKey in codeCapKeys)
					{
						if (canNode.Id == int.MinValue && codeCapKey.CanNode == null)
						{
							keys.Add(codeCapKey);
						}
					}
				}
				else if (codeCapDevice.LockDisplayLock.Index == canNode.BusId)
				{
					//Codierkasten ist angeschlossen, Codierplätze sind gemappt
					List<Key> codeCapKeys = GetDataLoader().GetKeyCtl(null).GetReservoir().GetSmartProducts(canNode.ModuleNr).Where(x => x.Type == KeyTypeEnum.CODECAP).ToList();
					foreach (Key codeCapKey in codeCapKeys)
					{
						keys.Add(codeCapKey);
					}
				}
			}
			return keys;
		}
	}
}
