using Localization;
using Topology;
using System.Xml;
using System.Xml.XPath;

namespace App.Engine.Codec
{
	/// <summary>
	/// Layout Class
	/// </summary>
	internal class PageSize
	{
		/// <summary>
		/// IMA
		/// </summary>
		private uint ima;
		/// <summary>
		/// TMA
		/// </summary>
		private uint tma;

		/// <summary>
		/// IMA
		/// </summary>
		public uint Ima
		{
			get
			{
				return this.ima;
			}
			set
			{
				this.ima = value;
			}
		}

		/// <summary>
		/// TMA
		/// </summary>
		public uint Tma
		{
			get
			{
				return this.tma;
			}
			set
			{
				this.tma = value;
			}
		}

		/// <summary>
		/// Returns early without changing Ima or Tma when the assertion reports a missing argument.
		/// </summary>
		public void ReadFrom(EsiContext context, XPathNavigator navigator)
		{
			//Ensure we have arguments
			if (global::EcResources.Logger.InternalError.AssertArgument(context != null && navigator != null, Messages.sE()))
			{
				return;
			}

			XPathNavigator node;

			//Obtain and set IMA
			node = navigator.SelectSingleNode(Messages.se());
			// The node may be null when the child element is absent; the conversion helper
			// receives it as is.
			this.Ima = EniFileWriter.ReadUInt(context, node);

			//Obtain and set TMA
			node = navigator.SelectSingleNode(Messages.nL());
			this.Tma = EniFileWriter.ReadUInt(context, node);
		}

		/// <summary>
		/// Writes one element holding the two child values in the same names that ReadFrom selects,
		/// so written output can be read back.
		/// </summary>
		public void WriteTo(System.Xml.XmlWriter writer)
		{
			//Ensure we have arguments
			if (global::EcResources.Logger.InternalError.AssertArgument(writer != null, Messages.SO()))
			{
				return;
			}

			//Write element
			writer.WriteStartElement(Messages.SM());

			//Write child element(s)
			writer.WriteElementString(Messages.se(), this.Ima.ToString());
			// Values are written with ToString, so 4096 becomes the text 4096.
			writer.WriteElementString(Messages.nL(), this.Tma.ToString());

			//End element
			writer.WriteEndElement();
		}
	}
}
