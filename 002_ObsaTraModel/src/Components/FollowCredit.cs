/*
 * Pairs a drink article with a piece count as a serializable SmartProduct. Name and Id fall back
 * to an empty string and int.MinValue when no drink article is set. Equality uses the drink
 * article and Pieces but ignores IsNew, so a new and a stored credit with the same content compare
 * equal.
 */
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Components
{
	[Serializable]
	public class FollowCredit : SmartProduct, IEquatable<FollowCredit>
	{
		public Data.DrinkArticle DrinkArticle { get; set; }
		public int Pieces { get; set; }

		public bool IsNew { get; set; }
		public string Name
		{
			get
			{
				if (DrinkArticle != null) return DrinkArticle.Name; else return "";
			}
		}
		public int Id
		{
			get
			{
				if (DrinkArticle != null) return DrinkArticle.Id; else return int.MinValue;
			}
		}

		/// <summary>
		/// Null in gives null out; the drink article is copied through DrinkArticle.Clone.
		/// </summary>
		public static FollowCredit Clone(FollowCredit item)
		{
			if (item == null) return null;
			return new FollowCredit()
			{
				DrinkArticle = Data.DrinkArticle.Clone(item.DrinkArticle),
				Pieces = item.Pieces,
				IsNew = item.IsNew
			};
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as FollowCredit);
		}

		public bool Equals(FollowCredit other)
		{
			return other != null &&
				   EqualityComparer<Data.DrinkArticle>.Default.Equals(DrinkArticle, other.DrinkArticle) &&
				   Pieces == other.Pieces;
		}

		/// <summary>
		/// Mixes the same two fields that Equals compares, so equal credits get equal hash codes.
		/// </summary>
		public override int GetHashCode()
		{
			int hashCode = -2051556634;
			hashCode = hashCode * -1521134295 + EqualityComparer<Data.DrinkArticle>.Default.GetHashCode(DrinkArticle);
			hashCode = hashCode * -1521134295 + Pieces.GetHashCode();
			return hashCode;
		}
	}
}
