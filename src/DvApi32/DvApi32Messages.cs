/*
 * Declares the managed view of a COM messaging library. The numeric enums are passed unchanged
 * into and out of the COM calls. The ComImport interfaces are bound to the server's objects
 * through their Guid and DispId attributes. The three collection interfaces share one shape: Item
 * at dispatch ID 0 marked as DefaultMember, a Count property, and IEnumerable so they work with
 * foreach, with indexes and added values passed as VARIANTs.
 */
namespace DvApi32
{
	using System.Reflection;
	using System.Runtime.InteropServices;

	/// <summary>
	/// These values cross the COM boundary as plain integers, so each number must stay as listed;
	/// 12 and 13 are not declared and the enum resumes at 14.
	/// </summary>
	public enum DvArchiveDisplayTypes
	{
		DvDisplayAsDefault = 0,
		DvDisplayAsInBox = 1,
		DvDisplayAsOutBox = 2,
		DvDisplayAsJobs = 3,
		DvDisplayAsAddress = 4,
		DvDisplayAsUserDefined = 5,
		DvDisplayAsCalendar = 6,
		DvDisplayAsLink = 7,
		DvDisplayAsNews = 8,
		DvDisplayAsHTMLLayout = 9,
		DvDisplayAsTask = 10,
		DvDisplayAsMedia = 11,
		DvDisplayAsSQLAddress = 14,
	}

	/// <summary>
	/// Members fall in separate numeric ranges (0 to 24, 100 to 117, 200 and 1000); the integer
	/// itself is what the COM side receives, so renumbering a member changes which archive is
	/// meant.
	/// </summary>
	public enum DvArchiveTypes
	{
		DvArchiveRoot = 0,
		DvArchiveUserRoot = 1,
		DvArchiveCommon = 2,
		DvArchiveFaxBox = 3,
		DvArchiveAddress = 4,
		DvArchiveTextModules = 5,
		DvArchiveWeb = 6,
		DvArchiveGroups = 7,
		DvArchiveForms = 8,
		DvArchiveNews = 9,
		DvArchiveTemplate = 10,
		DvArchiveFormsInclude = 11,
		DvArchiveTVIndex = 12,
		DvArchiveStyles = 13,
		DvArchiveAutomationState = 14,
		DvArchiveErrorLog = 15,
		DvArchiveMedia = 16,
		DvArchiveCommonSpam = 17,
		DvArchiveGeneralDelivery = 18,
		DvArchiveCertificates = 19,
		DvArchiveAudio = 20,
		DvArchiveFeeds = 21,
		DvArchiveRecordings = 22,
		DvArchiveCamera = 23,
		DvArchiveInternalAddress = 24,
		DvArchivePersonal = 100,
		DvArchivePersonalIn = 101,
		DvArchivePersonalOut = 102,
		DvArchivePersonalTextModules = 103,
		DvArchivePersonalContacts = 104,
		DvArchivePersonalDrafts = 105,
		DvArchivePersonalAddress = 106,
		DvArchivePersonalCalendar = 107,
		DvArchivePersonalReminder = 108,
		DvArchivePersonalToDo = 109,
		DvArchivePersonalLinks = 110,
		DvArchivePersonalTemplate = 111,
		DvArchivePersonalTrash = 112,
		DvArchivePersonalPortal = 113,
		DvArchivePersonalTV = 114,
		DvArchivePersonalAccessLog = 115,
		DvArchivePersonalSpam = 116,
		DvArchivePersonalApps = 117,
		DvResourceCover = 200,
		DvArchiveJobs = 1000,
	}

	/// <summary>
	/// Single-bit flags meant to be OR-ed together; every composite member below is built only from
	/// flags declared in this enum.
	/// </summary>
	public enum DvItemFilterBits
	{
		DvFilterError = 0x00000001,
		
		DvFilterCorrect = 0x00000002,
		
		DvFilterConclusion = 0x00000004,
		/// <summary>
		/// Error | Correct gives 0x3; DvFilterConclusion is not part of it.
		/// </summary>
		DvFilterAll = (DvFilterError | DvFilterCorrect),

		DvFilterDeleted = 0x00000008,

		DvFilterGetAll = 0x00000010,

		DvFilterViewed = 0x00000020,

		DvFilterUnViewed = 0x00000040,

		DvFilterReadOnly = 0x00000080,
		
		DvFilterNotReadOnly = 0x00000100,

		DvFilterNoFax = 0x00000200,

		DvFilterNoVoice = 0x00000400,
		
		DvFilterNoEMail = 0x00000800,
		
		DvFilterNoTMail = 0x00001000,
		
		DvFilterNoAddress = 0x00002000,

		DvFilterNoSms = 0x00004000,

		DvFilterNoLinks = 0x00008000,

		DvFilterWithAttachments = 0x00010000,

		DvFilterWithoutAttachments = 0x00020000,

		DvFilterNoHighPriority = 0x00040000,

		DvFilterNoNormalPriority = 0x00080000,

		DvFilterNoLowPriority = 0x00100000,

		/// <summary>
		/// 0x40000 | 0x80000 | 0x100000 gives 0x1C0000.
		/// </summary>
		DvFilterAllPriority = (DvFilterNoHighPriority | DvFilterNoNormalPriority | DvFilterNoLowPriority),

		DvFilterNoDocuments = 0x08000000,

		DvFilterNone = 0x00000000,
		/// <summary>
		/// The 0x1FF bits set every flag from DvFilterError through DvFilterNotReadOnly, and
		/// 0x30000 adds both DvFilterWithAttachments and DvFilterWithoutAttachments; none of the
		/// No... exclusion flags is set.
		/// </summary>
		DvFilterDefault = 0x000301FF,
		/// <summary>
		/// Each Only filter keeps the default bits and sets the exclusion flags of every other item
		/// kind; here 0x301FF plus 0x200, 0x400, 0x800, 0x1000 and 0x4000 gives 0x35FFF, leaving
		/// addresses unexcluded.
		/// </summary>
		DvFilterOnlyAddresses = DvFilterDefault | DvFilterNoFax | DvFilterNoVoice | DvFilterNoEMail | DvFilterNoTMail | DvFilterNoSms,
		/// <summary>
		/// Same pattern: 0x301FF plus 0x7600 gives 0x377FF, leaving e-mail unexcluded.
		/// </summary>
		DvFilterOnlyEMail = DvFilterDefault | DvFilterNoFax | DvFilterNoVoice | DvFilterNoTMail | DvFilterNoAddress | DvFilterNoSms,
		/// <summary>
		/// 0x301FF plus 0x7C00 gives 0x37DFF, leaving fax unexcluded.
		/// </summary>
		DvFilterOnlyFax = DvFilterDefault | DvFilterNoVoice | DvFilterNoEMail | DvFilterNoTMail | DvFilterNoAddress | DvFilterNoSms,
	}

	public enum DvItemTypes
	{
		DvUnknownItem = 0,
		DvAddressItem = 1,
		DvEMailItem = 2,
		DvFaxItem = 3,
		DvSMSItem = 4,
		DvVoiceItem = 5,
		DvTMailItem = 6,
		DvCalendarItem = 7,
		DvLinkItem = 8,
		DvVideoItem = 9,
		DvAudioItem = 10,
		DvTVProgramItem = 11,
		DvTaskItem = 12,
	}

	public enum DvLoginOptions
	{
		DvLoginForceAsyncDuplicate = 1,
	}

	public enum DvMessageSelectionTypes
	{
		DvMsgSelAuto = 0,
		DvMsgSelEMail = 1,
		DvMsgSelFax = 2,
		DvMsgSelTMail = 3,
		DvMsgSelSMS = 4,
		DvMsgSelDirect = 101,
		DvMsgSelPrinter = 102,
		DvMsgSelReminder = 103,
		DvMsgSelDirectDocument = 104,
		DvMsgSelVoice = 105,
		DvMsgSelIntercom = 106,
		DvMsgSelectionChat = 107,
	}

	public enum DvTextTypes
	{
		DvTextPlain = 1,
		DvTextHTML = 2,
		DvTextRTF = 3,
	}

	/// <summary>
	/// Item is both dispatch ID 0 and the DefaultMember, which lets late-bound callers index the
	/// collection directly; vIndex is marshalled as a VARIANT, so its type is decided by the
	/// caller.
	/// </summary>
	[ComImport, DefaultMember("Item"), Guid("2B059336-EE52-4273-B79A-6FC1AE82A896")]
	public interface Fields : System.Collections.IEnumerable
	{
		[DispId(0)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Field Item([In, MarshalAs(UnmanagedType.Struct)] object vIndex);
	}

	[ComImport, DefaultMember("Item"), Guid("25F60396-803A-467D-9689-017F93AFFA6C")]
	public interface Addresses : System.Collections.IEnumerable
	{
		[DispId(0)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Address Item([In, MarshalAs(UnmanagedType.Struct)] object vIndex);
		int Count
		{
			[DispId(0x60020002)]
			get;
		}
		/// <summary>
		/// All three arguments travel as VARIANTs; vDisplay and vType are Optional, so C# callers
		/// may omit them and Type.Missing is passed in their place.
		/// </summary>
		[DispId(0x10000100)]
		int Add([In, MarshalAs(UnmanagedType.Struct)] object vAddress, [In, Optional, MarshalAs(UnmanagedType.Struct)] object vDisplay, [In, Optional, MarshalAs(UnmanagedType.Struct)] object vType);
	}

	#region Document
	/// <summary>
	/// Read-only view of an attachment; both properties return BSTRs marshalled to managed strings.
	/// </summary>
	[ComImport, Guid("2929D294-0014-42B3-B55E-5B1E8F9A7A2A")]
	public interface Attachment
	{
		[DispId(0x10000014)]
		string FileName
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(0x10000015)]
		string DisplayName
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
	}

	[DefaultMember("Item"), Guid("27D2AB4A-A4D3-4C66-9277-F06C9175387B"), ComImport]
	public interface Attachments : System.Collections.IEnumerable
	{
		[DispId(0)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Attachment Item([In, MarshalAs(UnmanagedType.Struct)] object vIndex);
		int Count
		{
			[DispId(0x60020002)]
			get;
		}

		/// <summary>
		/// Unlike Addresses.Add, which returns an int, this returns an Attachment interface; vFile
		/// is a VARIANT and the description an optional BSTR.
		/// </summary>
		[DispId(0x10000100)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Attachment Add([In, MarshalAs(UnmanagedType.Struct)] object vFile, [In, Optional, MarshalAs(UnmanagedType.BStr)] string bstrDescription);
	}
	#endregion
}
