/*
 * Writes a document's report rows inside one XML element, in list order. Before each row it adds a
 * comment naming the slave assigned to that row. The constructor ties the row list to this writer
 * and sets Version to 2.
 */
using System.Linq;
using System.Xml;
using App.Outline;

namespace App.Diagnostics
{
	internal class ReportWriter
	{
		private ReportRowList mRows;

		private uint mVersion;

		private BitAlignment mDocument;

		public ReportRowList Rows
		{
			get { return mRows; }
			set { mRows = value; }
		}

		public uint Version
		{
			get { return mVersion; }
			set { mVersion = value; }
		}

		public BitAlignment Document
		{
			get { return mDocument; }
			set { mDocument = value; }
		}

		public ReportWriter(BitAlignment aDocument)
		{
			this.Document = aDocument;
			this.Version = 2;
			this.Rows = new ReportRowList(this);
		}

		public void WriteTo(XmlWriter aWriter)
		{
			aWriter.WriteStartElement(Localization.Messages.ReportElementName());

			foreach (ReportRow lRow in this.Rows)
			{
				// The first assignment linking to this row supplies the comment. A row without one
				// is written bare.
				Assignment lAssignment = this.Document.Assignments.FirstOrDefault(y => y.Links.Any(z => z.Row == lRow));

				if (lAssignment != null)
				{
					aWriter.WriteComment(string.Format(Localization.Messages.ReportCommentFormat(), lAssignment.Slave.Config.Name, lAssignment.Slave.Configuration.Address));
				}

				lRow.Write(aWriter);
			}

			aWriter.WriteEndElement();
		}
	}
}
