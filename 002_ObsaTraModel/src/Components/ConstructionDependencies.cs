/*
 * Holds a small tree of SmartProducts. Each ConstructionDependencies wraps one root TaltanorNode,
 * and every node keeps separate lists of sibling and child nodes. Adding another
 * ConstructionDependencies links its root node into this root's lists by reference, so one node
 * can be reached from several trees. Lookups compare products with Equals and only look at one
 * level below the node they start from.
 */
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Components
{
	public class ConstructionDependencies
	{
		public ConstructionDependencies(SmartProduct smartProduct)
		{
			this.Root = new TaltanorNode(smartProduct);
		}
		public TaltanorNode Root { get; set; }
		/// <summary>
		/// Null arguments are ignored here, unlike in the TaltanorNode overloads, which dereference
		/// their argument directly.
		/// </summary>
		internal void AddSibling(ConstructionDependencies constructionDependencies)
		{
			if(constructionDependencies != null) Root.SiblingNodes.Add(constructionDependencies.Root);
		}
		internal void AddChild(ConstructionDependencies constructionDependencies)
		{
			if (constructionDependencies != null) Root.AddChild(constructionDependencies);
		}

		internal void AddChild(SmartProduct smartProduct)
		{
			if (smartProduct != null) Root.AddChild(smartProduct);
		}

		/// <summary>
		/// Checks the root and its direct siblings and children only; deeper nodes are not
		/// searched.
		/// </summary>
		private List<TaltanorNode> SearchNodes(SmartProduct smartProduct)
		{
			List<TaltanorNode> smartProducts = new List<TaltanorNode>();
			if (Root.GetProduct().Equals(smartProduct)) smartProducts.Add(Root);

			foreach(TaltanorNode taltanorNode in Root.SiblingNodes)
			{
				if (taltanorNode.GetProduct().Equals(smartProduct)) smartProducts.Add(taltanorNode);
			}
			foreach (TaltanorNode taltanorNode in Root.ChildNodes)
			{
				if (taltanorNode.GetProduct().Equals(smartProduct)) smartProducts.Add(taltanorNode);
			}
			return smartProducts;
		}
	}
	/// <summary>
	/// Both lists start empty in the constructor, so AddSibling and AddChild can append to them at
	/// once.
	/// </summary>
	public class TaltanorNode
	{

		public SmartProduct SmartProduct { get; set; }
		public List<TaltanorNode> SiblingNodes { get; set; }
		public List<TaltanorNode> ChildNodes { get; set; }

		public TaltanorNode(SmartProduct smartProduct)
		{
			this.SmartProduct = smartProduct;
			this.SiblingNodes = new List<TaltanorNode>();
			this.ChildNodes = new List<TaltanorNode>();
		}

		public SmartProduct GetProduct()
		{
			return this.SmartProduct;
		}

		/// <summary>
		/// Wrapping the product in a new ConstructionDependencies only serves to create a fresh
		/// node for it.
		/// </summary>
		public void AddSibling(SmartProduct sibling)
		{
			this.AddSibling(new ConstructionDependencies(sibling));
		}
		internal void AddSibling(ConstructionDependencies constructionDependencies)
		{
			this.SiblingNodes.Add(constructionDependencies.Root);
		}

		public void AddChild(SmartProduct child)
		{
			this.AddChild(new ConstructionDependencies(child));
		}

		public void AddChild(ConstructionDependencies constructionDependencies)
		{
			this.ChildNodes.Add(constructionDependencies.Root);
		}

		/// <summary>
		/// Returns the first direct child whose product equals the given one, or null;
		/// grandchildren are not searched.
		/// </summary>
		public TaltanorNode GetChild(SmartProduct child)
		{
			foreach (TaltanorNode child1 in ChildNodes)
			{
				if (child1.GetProduct().Equals(child)) return child1;
			}
			return null;
		}

	}
}
