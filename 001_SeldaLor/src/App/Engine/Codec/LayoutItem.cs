using Topology;
using System.Collections.Generic;

namespace App.Engine.Codec
{
	/// <summary>
	/// Layout Class
	/// </summary>
	internal abstract class LayoutItem
	{
		/// <summary>
		/// Dictionary definition
		/// </summary>
		private DictionaryDefinition definition;
		/// <summary>
		/// Name
		/// </summary>
		private string name;
		/// <summary>
		/// Depth
		/// </summary>
		private uint depth;
		/// <summary>
		/// List of LayoutElement
		/// </summary>
		private System.Collections.Generic.List<LayoutElement> children;

		/// <summary>
		/// Dictionary definition
		/// </summary>
		public DictionaryDefinition Definition
		{
			get
			{
				return this.definition;
			}
			set
			{
				this.definition = value;
			}
		}

		/// <summary>
		/// Name
		/// </summary>
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		/// <summary>
		/// Depth
		/// </summary>
		public uint Depth
		{
			get
			{
				return this.depth;
			}
			set
			{
				this.depth = value;
			}
		}

		/// <summary>
		/// List of LayoutElement
		/// </summary>
		public List<LayoutElement> Children
		{
			get
			{
				return this.children;
			}
			private set
			{
				this.children = value;
			}
		}

		/// <summary>
		/// Children starts as an empty list and has a private setter, so it is never null; derived
		/// classes add to it but cannot replace it.
		/// </summary>
		protected LayoutItem(DictionaryDefinition definition)
		{
			this.Definition = definition;

			//Generate collection
			this.Children = new System.Collections.Generic.List<LayoutElement>();
		}

		/// <summary>
		/// Returns null until Name is set.
		/// </summary>
		public override string ToString()
		{
			return this.Name;
		}

		/// <summary>
		/// Does nothing by default; derived types override it to fill their own fields from XML.
		/// </summary>
		public virtual void ReadFrom(EsiContext context, System.Xml.XPath.XPathNavigator navigator)
		{
		}

		/// <summary>
		/// Does nothing by default, so an item that does not override this writes no element at
		/// all.
		/// </summary>
		public virtual void WriteTo(System.Xml.XmlWriter writer)
		{
		}
	}
}
