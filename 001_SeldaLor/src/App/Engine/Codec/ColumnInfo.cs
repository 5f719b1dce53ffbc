using Localization;
using Topology;
using System;
using System.Xml;
using System.Xml.XPath;

namespace App.Engine.Codec
{
	/// <summary>
	/// Column Information Class
	/// </summary>
	internal class ColumnInfo
	{
		/// <summary>
		/// Name
		/// </summary>
		public string Name;

		/// <summary>
		/// Index
		/// </summary>
		public int Index;

		public override string ToString()
		{
			//Return name
			return this.Name;
		}

		/// <summary>
		/// Name is read from node.Value with no null check, so a missing name element throws
		/// NullReferenceException.
		/// </summary>
		public void ReadFrom(EsiContext context, XPathNavigator navigator)
		{
			//Ensure we have arguments
			if (global::EcResources.Logger.InternalError.AssertArgument(context != null && navigator != null, Messages.sF()))
			{
				return;
			}

			XPathNavigator node;

			//Obtain and set name
			node = navigator.SelectSingleNode(Messages.sf());
			this.Name = node.Value;

			//Obtain and set index
			node = navigator.SelectSingleNode(Messages.sG());
			// Index is converted through the context helper rather than parsed directly.
			this.Index = EniFileWriter.ReadInt(context, node);
		}

		public void WriteTo(System.Xml.XmlWriter writer)
		{
			//Ensure we have arguments
			if (global::EcResources.Logger.InternalError.AssertArgument(writer != null, Messages.SO()))
			{
				return;
			}

			//Write element
			writer.WriteStartElement(Messages.Sm());

			//Write child element(s)
			writer.WriteElementString(Messages.sf(), this.Name);
			// Name and Index use the same element names as ReadFrom, so a written entry reads
			// back.
			writer.WriteElementString(Messages.sG(), this.Index.ToString());

			//End element
			writer.WriteEndElement();
		}
	}
}
