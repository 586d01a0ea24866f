/*
 * Declares COM interop types through which the program drives an external messaging API: an
 * application object, an account that hands out archives, and the mail, voice and address items
 * stored in them. Calls are dispatched by the DispId on each member, and strings cross the
 * boundary as BSTRs. Every item interface shares the Save and Delete members. Archive entries,
 * their collections and the callback that reports new items are declared apart from the item
 * interfaces. Nothing here is implemented in managed code; the runtime builds proxies for the COM
 * objects.
 */
namespace DvApi32
{
	using System.Runtime.InteropServices;

	#region Application
	/// <summary>
	/// With CoClass, the C# expression new DavidAPI() creates the COM class DavidAPIClass and
	/// returns it through this interface.
	/// </summary>
	[ComImport, Guid("2547AA0E-E388-4238-B9DA-8E13F4C0BE65"), CoClass(typeof(DavidAPIClass))]
	public interface DavidAPI : IApplication
	{
	}

	/// <summary>
	/// The Guid is the class ID that the runtime uses to create the COM object, so the body stays
	/// empty.
	/// </summary>
	[ComImport, Guid("524D5913-F081-44DE-91DA-4C6F86BE5506")]
	public class DavidAPIClass
	{
	}

	[ComImport, Guid("ACE4AF8A-BA6E-44BA-A503-55AD2064BD09")]
	public interface Account
	{
		[DispId(0x10000101)]
		string ServerName { [return: MarshalAs(UnmanagedType.BStr)] get; }

		[DispId(0x10000104)]
		Archive ArchiveRoot { [return: MarshalAs(UnmanagedType.Interface)] get; }

		[DispId(0x10000106)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Archive GetSpecialArchive([In] DvArchiveTypes Type);

		/// <summary>
		/// The ID is marshaled as a VARIANT, so an ID of any type can be passed.
		/// </summary>
		[DispId(0x10000107)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Archive ArchiveFromID([In, MarshalAs(UnmanagedType.Struct)] object vID);
	}
	#endregion

	#region Items
	[ComImport, Guid("F2A842A6-2FBA-47E4-B699-5D0B9A80690F")]
	public interface MessageItem
	{
		/// <summary>
		/// Both arguments are optional VARIANTs, so callers may leave either one out.
		/// </summary>
		[DispId(0x10000010)]
		void Save([In, Optional, MarshalAs(UnmanagedType.Struct)] object vArchive, [In, Optional, MarshalAs(UnmanagedType.Struct)] object vSelection);

		[DispId(0x10000011)]
		void Delete();
	}

	[ComImport, Guid("AD75498C-347B-4077-8D81-9EA8D69A306D")]
	public interface MailItem : MessageItem
	{
		[DispId(0x1000001A)]
		string Subject { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }

		/// <summary>
		/// DispIds only have to be unique within one interface, so reusing the value from Account
		/// is fine.
		/// </summary>
		[DispId(0x10000101)]
		Addresses Recipients { [return: MarshalAs(UnmanagedType.Interface)] get; }

		[DispId(0x10000102)]
		Addresses CC { [return: MarshalAs(UnmanagedType.Interface)] get; }

		[DispId(0x10000103)]
		Addresses BCC { [return: MarshalAs(UnmanagedType.Interface)] get; }

		[DispId(0x10000104)]
		Address From { [return: MarshalAs(UnmanagedType.Interface)] get; }

		[DispId(0x10000105)]
		FormattedText BodyText { [return: MarshalAs(UnmanagedType.Interface)] get; }

		[DispId(0x10000106)]
		Attachments Attachments { [return: MarshalAs(UnmanagedType.Interface)] get; }

		/// <summary>
		/// The value arrives as a VARIANT and is typed dynamic, so its real type is only known at
		/// run time.
		/// </summary>
		[DispId(0x10000107)]
		dynamic StatusTime { [return: MarshalAs(UnmanagedType.Struct)] get; }

		[DispId(0x10000108)]
		dynamic SendTime { [return: MarshalAs(UnmanagedType.Struct)] get; }

		/// <summary>
		/// The returned object is an IDispatch, so its members are bound late through dynamic.
		/// </summary>
		[DispId(0x10000109)]
		dynamic Fields { [return: MarshalAs(UnmanagedType.IDispatch)] get; }
	}

	[ComImport, Guid("78EEFA8F-4655-48AB-BE0C-41F5BED0E07C")]
	public interface VoiceItem : MessageItem
	{
		[DispId(0x1000001A)]
		string Subject { [return: MarshalAs(UnmanagedType.BStr)] get; }

		[DispId(0x10000100)]
		string To { [return: MarshalAs(UnmanagedType.BStr)] get; }

		[DispId(0x10000101)]
		string Caller { [return: MarshalAs(UnmanagedType.BStr)] get; }

		[DispId(0x10000103)]
		dynamic Fields { [return: MarshalAs(UnmanagedType.IDispatch)] get; }
	}

	/// <summary>
	/// Only FirstName, LastName, Company and PhonePrivate can be read back; every other property
	/// has a setter only, so reading it does not compile.
	/// </summary>
	[ComImport, Guid("459D15BA-1863-4E7F-BE9D-D7DA481B427E")]
	public interface AddressItem : MessageItem
	{
		[DispId(0x10000100)]
		string DisplayName { [param: In, MarshalAs(UnmanagedType.BStr)] set; }

		[DispId(0x10000101)]
		string FirstName { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }

		[DispId(0x10000102)]
		string LastName { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }

		[DispId(0x10000103)]
		string Company { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }

		[DispId(0x10000104)]
		string PhonePrivate { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }

		[DispId(0x10000105)]
		string EMail { [param: In, MarshalAs(UnmanagedType.BStr)] set; }

		[DispId(0x10000106)]
		string PhoneOffice { [param: In, MarshalAs(UnmanagedType.BStr)] set; }

		[DispId(0x10000107)]
		string PhoneMobile { [param: In, MarshalAs(UnmanagedType.BStr)] set; }

		[DispId(0x10000108)]
		string FaxNumber { [param: In, MarshalAs(UnmanagedType.BStr)] set; }

		[DispId(0x10000109)]
		string Street { [param: In, MarshalAs(UnmanagedType.BStr)] set; }

		[DispId(0x1000010A)]
		string ZipCode { [param: In, MarshalAs(UnmanagedType.BStr)] set; }

		[DispId(0x1000010B)]
		string City { [param: In, MarshalAs(UnmanagedType.BStr)] set; }

		[DispId(0x1000010C)]
		string State { [param: In, MarshalAs(UnmanagedType.BStr)] set; }

		[DispId(0x1000010D)]
		string Country { [param: In, MarshalAs(UnmanagedType.BStr)] set; }

		[DispId(0x1000010E)]
		string Salutation { [param: In, MarshalAs(UnmanagedType.BStr)] set; }

		[DispId(0x1000010F)]
		string Title { [param: In, MarshalAs(UnmanagedType.BStr)] set; }

		[DispId(0x10000110)]
		string Birthday { [param: In, MarshalAs(UnmanagedType.BStr)] set; }

		[DispId(0x10000111)]
		string WebSite { [param: In, MarshalAs(UnmanagedType.BStr)] set; }

		[DispId(0x10000112)]
		string Notes { [param: In, MarshalAs(UnmanagedType.BStr)] set; }
	}

	[ComImport, Guid("052286D6-E6E1-4C59-845B-382DC23FC2CD")]
	public interface Address
	{
		[DispId(0x10000100)]
		string EMail { [return: MarshalAs(UnmanagedType.BStr)] get; }

		[DispId(0x10000101)]
		string SMSNumber { [return: MarshalAs(UnmanagedType.BStr)] get; }
	}
	#endregion

	#region Archive entries
	/// <summary>
	/// Save and Delete are declared again here with the same DispIds as in MessageItem, because
	/// this interface does not derive from it.
	/// </summary>
	[ComImport, Guid("847E3BAE-D244-497F-9004-9C7BC20F722A")]
	public interface IMessageItem2
	{
		[DispId(0x10000100)]
		int _ID { get; }

		[DispId(0x10000101)]
		DvItemTypes Type { get; }

		[DispId(0x1000001A)]
		string Subject { [return: MarshalAs(UnmanagedType.BStr)] get; }

		[DispId(0x10000103)]
		dynamic Fields { [return: MarshalAs(UnmanagedType.IDispatch)] get; }

		[DispId(0x10000010)]
		void Save([In, Optional, MarshalAs(UnmanagedType.Struct)] object vArchive, [In, Optional, MarshalAs(UnmanagedType.Struct)] object vSelection);

		[DispId(0x10000011)]
		void Delete();

		/// <summary>
		/// The item goes to the given Archive object; what fMove selects is decided by the COM
		/// side.
		/// </summary>
		[DispId(0x10000012)]
		void Move([In, MarshalAs(UnmanagedType.Interface)] Archive pArchive, [In] bool fMove);

		[DispId(0x10000013)]
		void Send();
	}

	/// <summary>
	/// Adds nothing of its own; it has exactly the members of IMessageItem2.
	/// </summary>
	[ComImport, Guid("349F8903-85FE-4AB4-AC7B-FAC47441D77B")]
	public interface MessageItem2 : IMessageItem2
	{
	}

	[ComImport, Guid("6018FFD0-B5DD-4E2C-9285-3B6FA7F58A52")]
	public interface MessageItems
	{
		/// <summary>
		/// The DispId is set on the getter, not on the property.
		/// </summary>
		int Count { [DispId(0x60020002)] get; }
	}

	/// <summary>
	/// Deriving from IEnumerable lets foreach walk the collection, though the elements come back
	/// typed as object.
	/// </summary>
	[ComImport, Guid("CE1FDE4E-2AAA-4250-A332-FDD5BE77502C")]
	public interface MessageItems2 : System.Collections.IEnumerable
	{
		int Count { [DispId(0x60020002)] get; }
	}
	#endregion

	#region Notification
	[ComImport, Guid("0845F14B-CA42-44F1-ABDD-29F153E3AB17")]
	public interface IArchiveNotification
	{
		/// <summary>
		/// Both arguments are in/out references, so the callee may replace either object.
		/// </summary>
		[DispId(0x60010000)]
		void NewItems([In, Out, MarshalAs(UnmanagedType.Interface)] ref Archive pArchive, [In, Out, MarshalAs(UnmanagedType.Interface)] ref IArchiveNotifyItems pItems);
	}

	[ComImport, Guid("535B3872-082F-4C6A-84E6-0780DA357AD9")]
	public interface IArchiveNotifyItems
	{
		[DispId(0x60010000)]
		int GetCount();

		/// <summary>
		/// Pair GetItem with GetCount to read the items of one notification.
		/// </summary>
		[DispId(0x60010001)]
		[return: MarshalAs(UnmanagedType.Interface)]
		MessageItem2 GetItem([In] int index);
	}
	#endregion
}
