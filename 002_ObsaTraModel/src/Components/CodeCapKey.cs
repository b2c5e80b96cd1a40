/*
 * Represents one code-cap key: a Key of type CODECAP, a dedicated drink article with settings
 * chosen for just this key, a DedicatedArticle linking the two, and the pouring transponders that
 * use the key. The constructor builds all of them with defaults and wires them together, and the
 * setters keep Key, DrinkArticleDedicated and DedicatedArticle pointing at the same objects.
 * Loading runs through InitCodeCapKey and InitDrinkArticleKey, and Clone copies every part.
 * Equality and hash code rest on Id, Key and DedicatedArticle.
 */
using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Components
{
	[Serializable()]
	public class CodeCapKey : SmartProduct, IEquatable<CodeCapKey>
	{
		#region Member

		private int _id;

		/// <summary>
		/// Setting Id also writes it into the inherited DB key, so the DB key always follows the
		/// id.
		/// </summary>
		public int Id
		{
			get
			{
				return _id;
			}

			set
			{
				_id = value;
				_dBKey.Key1.KeyInt32 = value;
			}
		}

		public Key Key { get; private set; }

		/// <summary>Dieser Artikel enthält Einstellungen, die nur für diese Schranktaste gewählt, bzw. überschrieben worden sind</summary>
		public DrinkArticle DrinkArticleDedicated { get; private set; }

		/// <summary>
		/// Created once in the constructor and never replaced; SetDedicatedArticle and SetKey only
		/// change its links and contents.
		/// </summary>
		private readonly DedicatedArticle DedicatedArticle;

		/// <summary>TransponderIDs der Benutzer, die diesen Schrankbutten verwenden</summary>
		public List<PouringTransponder> PouringTransponders { get; set; }

		#endregion Member

		#region Konstruktoren

		/// <summary>
		/// Defaults: CODECAP key with sequence 0, credit automode active, one piece, enabled from
		/// 00:00 to 23:59. The key gets its own KNOWN drink article, separate from the CODECAP
		/// dedicated article.
		/// </summary>
		public CodeCapKey(short moduleNr) : base()
		{
			ModuleNr = moduleNr;
			Key = new Key(moduleNr, int.MinValue);
			Key.Type = KeyTypeEnum.CODECAP;
			Key.SequenceNumber = 0;
			Key.CreditAutomode = CreditAutomodeEnum.ACTIVE;
			Key.Pieces = 1;
			Key.ColorScheme = int.MinValue;
			Key.TimeEnabled = "00:00";
			Key.TimeDisabled = "23:59";

			DrinkArticleDedicated = new DrinkArticle();
			DrinkArticleDedicated.SetType(DrinkArticleTypeEnum.CODECAP);

			DrinkArticle drinkArticleKey = new DrinkArticle();
			drinkArticleKey.SetType(DrinkArticleTypeEnum.KNOWN);
			Key.SetDrinkArticle(drinkArticleKey);

			DedicatedArticle = new DedicatedArticle(moduleNr);
			DedicatedArticle.SetDrinkArticle(DrinkArticleDedicated);
			DedicatedArticle.SetKey(Key);

			PouringTransponders = new List<PouringTransponder>();
		}

		/// <summary>
		/// Copies Id (and with it the DB key) and module, then the dedicated article and the key.
		/// SetKey must run last because SetDedicatedArticle adopts the cloned article's key, while
		/// the final Key has to be the clone of item.Key. Each pouring transponder is cloned too; a
		/// null item gives null.
		/// </summary>
		public static CodeCapKey Clone(CodeCapKey item)
		{
			if (item == null)
			{
				return null;
			}

			CodeCapKey newCodecCapKey = new (item.ModuleNr)
			{
				Id = item.Id,
				ModuleNr = item.ModuleNr
			};
			newCodecCapKey.SetDedicatedArticle(DedicatedArticle.Clone(item.DedicatedArticle));
			newCodecCapKey.SetKey(Key.Clone(item.Key));
			newCodecCapKey.PouringTransponders = new();
			foreach (PouringTransponder p in item.PouringTransponders)
			{
				newCodecCapKey.PouringTransponders.Add(PouringTransponder.Clone(p));
			}
			return newCodecCapKey;
		}

		#endregion Konstruktoren

		#region Methoden

		internal void InitCodeCapKey(Key key)
		{
			// Update copies the loaded key's data into the existing Key, so DedicatedArticle keeps
			// referring to the same object; then both the Key id and this object's Id, and thereby
			// the DB key, take key.Id.
			Key.Update(key);
			_ = Key.Id = key.Id;
			Id = key.Id;
		}

		internal DedicatedArticle GetDedicatedArticle() => DedicatedArticle;

		/// <summary>
		/// Key enthält einen DrinkArticle-Indirect mit den Felder KeyId, wo die Tastennummer (im Moment = 1) steht.<br/>
		/// Key kann dann daran erkennen, dass das CodeCapKey nach der CircuitBoardID abgefragt werden muss.
		/// </summary>
		internal void InitDrinkArticleKey(DrinkArticle drinkArticleKey)
		{
			// Null and non-drink articles are both logged and replaced by a new article named
			// Ausgabetexte.DbError plus a reason, so in every branch the key ends up with a drink
			// article.
			if (drinkArticleKey == null)
			{
				DrinkArticle da = new ();
				da.Name = Ausgabetexte.DbError + " Missing CodeCap";
				LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "CodeCapKeys: DrinkArticle konnte nicht als CodeCapName eingefügt werden, da er nicht den Status KNOWN hat!", drinkArticleKey);
				Key.SetDrinkArticle(da);
			}
			else if (drinkArticleKey.IsDrinkArticle())
			{
				Key.SetDrinkArticle(drinkArticleKey);
				// A valid article lends its name to the dedicated article, whose Plu is reset to
				// int.MinValue.
				DedicatedArticle.DrinkArticle.Plu = int.MinValue;
				DedicatedArticle.DrinkArticle.Name = drinkArticleKey.Name;
			}
			else
			{
				LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "CodeCapKeys: DrinkArticle konnte nicht als CodeCapName eingefügt werden, da er nicht den Status KNOWN hat!", drinkArticleKey);
				DrinkArticle da = new ();
				da.Name = Ausgabetexte.DbError + " Wrong Drinkarticle";
				Key.SetDrinkArticle(da);
			}
		}

		internal void SetDedicatedArticle(DrinkArticle drinkArticle)
		{
			// Swaps only the drink article; Key is left as it is.
			DrinkArticleDedicated = drinkArticle;
			DedicatedArticle.SetDrinkArticle(drinkArticle);
		}

		internal void SetDedicatedArticle(DedicatedArticle dedicatedArticle)
		{
			// Adopts both the drink article and the key object of the given article, relinks the
			// existing DedicatedArticle to them, then copies its remaining data with Update.
			DrinkArticleDedicated = dedicatedArticle.DrinkArticle;
			Key = dedicatedArticle.Key;
			DedicatedArticle.SetDrinkArticle(dedicatedArticle.DrinkArticle);
			DedicatedArticle.SetKey(dedicatedArticle.Key);
			DedicatedArticle.Update(dedicatedArticle);
		}

		internal void SetKey(Key key)
		{
			Key = key;
			DedicatedArticle.SetKey(key);
		}

		/// <summary>Für den CanNode, mit der der Key aktiviert werden soll</summary>
		internal void SetDrinkArticleKey(DrinkArticle drinkArticle) => Key.SetDrinkArticle(drinkArticle);

		internal DrinkArticle GetDrinkArticleKey() => Key.DrinkArticle;

		/// <summary>Wird u.a. vom DuplicateMessageManager verwendet</summary>
		internal override string GetTechnicalDescription() => "codeCapKey " + Id.ToString() + ", " + GetTopInfo() + ", " + GetButtonInfo();

		/// <summary> Liest jeweils den Drinkarticle und Key aus. Darf nicht null sein.</summary>
		internal override string GetTopInfo() => GetDrinkArticleKey() != null ? GetDrinkArticleKey().DisplayMember : Ausgabetexte.UnknownArticle;

		/// <summary>
		/// Falls back to the id when no Key is set.
		/// </summary>
		internal override string GetButtonInfo() => Key != null ? Key.Description : "CodeCapKey " + Id.ToString();

		public override bool Equals(object obj) => Equals(obj as CodeCapKey);

		/// <summary>
		/// Compares Id, Key and DedicatedArticle; null or a non-CodeCapKey object passed to the
		/// object overload gives false.
		/// </summary>
		public bool Equals(CodeCapKey other) => other != null &&
				   Id == other.Id &&
				   Key.Equals(other.Key) &&
				   DedicatedArticle.Equals(other.DedicatedArticle);

		/// <summary>
		/// Sort key is built from the key's module and the PLU of the key's drink article.
		/// </summary>
		internal override DBKey GetSortKey() => new (Key.ModuleNr, GetDrinkArticleKey().Plu);

		public override int GetHashCode()
		{
			// Combines the hashes of Id, the key's DB key and DedicatedArticle in a fixed
			// multiply-and-add chain.
			int hashCode = 1946896508;
			hashCode = hashCode * -1521134295 + Id.GetHashCode();
			hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(Key);
			hashCode = hashCode * -1521134295 + DedicatedArticle.GetHashCode();
			return hashCode;
		}

		#endregion Methoden
	}
}
