using Localization;
using Topology;
using App.Engine.Codec;
using System;
using System.Xml;
using System.Xml.XPath;

namespace App.Engine.Models
{
	/// <summary>
	/// Layout Class
	/// </summary>
	internal class PageLayout : LayoutItem
	{
		/// <summary>
		/// PartFamilyName
		/// </summary>
		private string familyName;
		/// <summary>
		/// Array of PageSize
		/// </summary>
		private PageSize[] pageSizes;

		/// <summary>
		/// PartFamilyName
		/// </summary>
		public string FamilyName
		{
			get
			{
				return this.familyName;
			}
			set
			{
				this.familyName = value;
			}
		}

		/// <summary>
		/// Array of PageSize
		/// </summary>
		public PageSize[] PageSizes
		{
			get
			{
				return this.pageSizes;
			}
			protected set
			{
				this.pageSizes = value;
			}
		}

		/// <summary>
		/// Starts with one default entry so PageSizes is never empty before ReadFrom runs.
		/// </summary>
		public PageLayout(DictionaryDefinition definition) : base(definition)
		{
			//Generate collection
			this.PageSizes = new PageSize[1];
			this.PageSizes[0] = new PageSize();
		}

		/// <summary>
		/// On a missing family name the error is reported and reading stops, leaving the default
		/// page sizes from the constructor in place.
		/// </summary>
		public override void ReadFrom(EsiContext context, XPathNavigator navigator)
		{
			//Ensure we have arguments
			if (global::EcResources.Logger.InternalError.AssertArgument(context != null && navigator != null, Messages.aCi()))
			{
				return;
			}

			//Set non-ceator specifc properties
			PrimitiveType.ReadCommon(context, this, navigator);

			XPathNavigator node;
			XPathNodeIterator iterator;

			//Obtain and set string based PartFamilyName
			node = navigator.SelectSingleNode(Messages.aCj());
			if (node == null)
			{
				// The message includes the item name, so Name must already be set by the call
				// above.
				EniFileWriter.ReportError(context, navigator, string.Format(Messages.aCK(), base.Name));
				return;
			}
			this.FamilyName = node.Value;

			//Obtain child node collection
			iterator = navigator.Select(Messages.SM());
			// The array is sized from the match count, so zero matches yields an empty array
			// rather than keeping the default entry.
			this.PageSizes = new PageSize[iterator.Count];

			// Count and MoveNext walk the same selection, so index never passes the array length.
			int index = 0;
			//Iterate through memory address collection within the layout
			while (iterator.MoveNext())
			{
				PageSize pageSize = new PageSize();
				// The entry is stored even if its own read returned early.
				pageSize.ReadFrom(context, iterator.Current);

				this.PageSizes[index] = pageSize;
				index++;
			}
		}

		/// <summary>
		/// Order is name, optional family name, depth, page sizes, then children.
		/// </summary>
		public override void WriteTo(System.Xml.XmlWriter writer)
		{
			//Ensure we have arguments
			if (global::EcResources.Logger.InternalError.AssertArgument(writer != null, Messages.SO()))
			{
				return;
			}

			//Write element
			writer.WriteStartElement(Messages.CM());

			//Write child element(s)
			writer.WriteElementString(Messages.Cb(), base.Name);
			// Omitted when null; ReadFrom then stops with an error when reading this output back.
			if (this.FamilyName != null)
			{
				writer.WriteElementString(Messages.aCj(), this.FamilyName);
			}
			writer.WriteElementString(Messages.Cl(), this.Depth.ToString());

			//Iterate through memory addresses (if we have any) and write elements
			if (this.PageSizes != null)
			{
				foreach (PageSize pageSize in this.PageSizes)
				{
					pageSize.WriteTo(writer);
				}
			}

			// Children are written last, inside this element, before it is closed.
			PrimitiveType.WriteChildren(writer, this.Children);

			//End element
			writer.WriteEndElement();
		}
	}
}
