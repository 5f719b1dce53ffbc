namespace EcEniEngine
{
	public partial class EcEsiFile
	{
		/// <summary>
		/// Element and attribute names of description files that the parser looks for, the texts it
		/// formats with and its argument messages. Names of the file format are given as written
		/// in the files; every other entry returns its own name.
		/// </summary>
		internal static class Resources
		{
			public const string VendorElement = "Vendor";
			public const string GroupElement = "Group";
			public const string DevicesElement = "Devices";
			public const string DeviceElement = "Device";
			public const string Id = "Id";
			public const string Name = "Name";
			public const string FileVersion = "FileVersion";
			public const string GroupType = "Type";
			public const string CustomGroupType = "GroupType";
			public const string Physics = "Physics";
			public const string ProductCode = "ProductCode";
			public const string RevisionNo = "RevisionNo";
			public const string LanguageTagAttribute = "LcId";
			public const string HideType = "HideType";
			public const string InfoReferenceElement = "InfoReference";
			public const string ImageDataElement = "ImageData16x14";
			public const string ImageFileElement = "ImageFile16x14";

			/// <summary>
			/// The product code is rebuilt as eight hex digits and read back as a hex value.
			/// </summary>
			public const string Format0X08X = "{0:X08}";
			public const string IdentifierPrefix = "#x";
			public const string IdentifierSuffix = "";
			public const string Empty = "";

			public const string Slave = nameof(Slave);
			public const string BkpName = nameof(BkpName);
			public const string UsePrevPort = nameof(UsePrevPort);
			public const string Status = nameof(Status);
			public const string ProductRevision = nameof(ProductRevision);
			public const string RevisionIdPrefix = nameof(RevisionIdPrefix);
			public const string DtSmartViewName = nameof(DtSmartViewName);
			public const string DefaultPhysics = nameof(DefaultPhysics);
			public const string RelativeUri = nameof(RelativeUri);
			public const string ReferenceFileElement = nameof(ReferenceFileElement);
			public const string SchemaReferenceElement = nameof(SchemaReferenceElement);
			public const string AttributeReferenceElement = nameof(AttributeReferenceElement);
			public const string ReferenceAttribute = nameof(ReferenceAttribute);
			public const string EniFno = nameof(EniFno);
			public const string EniEngine = nameof(EniEngine);
			public const string EsiName = nameof(EsiName);
			public const string EsiLanguageTag = nameof(EsiLanguageTag);
			public const string EsiParseErrorExceptionInfo = nameof(EsiParseErrorExceptionInfo);
		}
	}
}
