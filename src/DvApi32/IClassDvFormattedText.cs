/*
 * Declares further ComImport interfaces for the same COM library, covering formatted text, item
 * fields, fax items, application logon and the archive tree. Archive and Archives nest
 * recursively: each Archive's Archives property is a collection whose Item returns Archive again,
 * so a folder hierarchy is walked by alternating between the two. Members typed dynamic or
 * returned as IDispatch are late-bound, so calls on them are resolved by name at run time instead
 * of being checked by the compiler.
 */
namespace DvApi32
{
	using System;
	using System.Collections;
	using System.Reflection;
	using System.Runtime.InteropServices;

	[ComImport, Guid("2F7DC2CD-552E-4FE1-BF35-E75F4593F455")]
	public interface FormattedText
	{
		/// <summary>
		/// Read-only; it reports a DvTextTypes value, while PlainText and HTMLText are the two
		/// settable representations.
		/// </summary>
		[DispId(0x10000102)]
		DvTextTypes Type
		{
			get;
		}

		[DispId(0x10000100)]
		string PlainText
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(0x10000101)]
		string HTMLText
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}
	}
	#region Document
	[ComImport, Guid("2211A2D2-7250-474A-9DE2-6DE1D63D622A")]
	public interface Field
	{
		/// <summary>
		/// Value is a VARIANT in both directions and surfaces as dynamic, so members used on it are
		/// checked only at run time.
		/// </summary>
		[DispId(0x10000100)]
		dynamic Value
		{
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
			[param: In, MarshalAs(UnmanagedType.Struct)]
			set;
		}
	}

	[ComImport, Guid("20F310C8-AD57-4F8C-AE04-15233E09F95B")]
	public interface FaxItem : MessageItem
	{
		[DispId(0x1000001A)]
		string Subject
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(0x10000100)]
		string To
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// Returned as IDispatch and typed dynamic, so indexing or enumerating it is late-bound.
		/// </summary>
		[DispId(0x10000103)]
		dynamic Fields
		{
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
		}
	}

	[ComImport, Guid("2922CA18-433C-4283-8DEC-0F837F116FF2")]
	public interface IApplication
	{
		/// <summary>
		/// Every argument is an optional VARIANT, so callers can pass only the ones they need, and
		/// omitted ones go across as missing.
		/// </summary>
		[DispId(0x10000103)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Account Logon([In, Optional, MarshalAs(UnmanagedType.Struct)] object server, [In, Optional, MarshalAs(UnmanagedType.Struct)] object User, [In, Optional, MarshalAs(UnmanagedType.Struct)] object password, [In, Optional, MarshalAs(UnmanagedType.Struct)] object profile, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Dctl, [In, Optional, MarshalAs(UnmanagedType.Struct)] object cmd);
		/// <summary>
		/// Write-only: with no getter, the current option cannot be read back through this
		/// interface.
		/// </summary>
		DvLoginOptions LoginOptions
		{
			[DispId(0x10000105)]
			[param: In]
			set;
		}
	}
	#endregion

	#region Archive

	/// <summary>
	/// The Archives collection contains all subarchives of the archive.
	/// </summary>
	[ComImport, DefaultMember("Item"), Guid("21F47F46-F917-4C8A-8879-5BB288162833")]
	public interface Archives : System.Collections.IEnumerable
	{
		[DispId(0)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Archive Item([In, MarshalAs(UnmanagedType.Struct)] object vIndex);
		int Count
		{
			[DispId(0x60020002)]
			get;
		}
	}

	[Guid("26FCB2F2-C20C-4297-8C93-79E4A6F3072D"), ComImport]
	public interface Archive
	{
		[DispId(0x10000102)]
		Archives Archives
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(0x10000103)]
		string DisplayName
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// The DvItemTypes argument crosses as its underlying int. The result is an IDispatch typed
		/// as object, so callers must cast it or use it late-bound to reach item-specific members.
		/// </summary>
		[DispId(0x10000107)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object NewItem(DvItemTypes Type);
		[DispId(0x10000108)]
		[return: MarshalAs(UnmanagedType.Interface)]
		MessageItem ItemFromID([In, MarshalAs(UnmanagedType.Struct)] object vID, [In, MarshalAs(UnmanagedType.Struct)] object vSa);

		[DispId(0x1000010C)]
		dynamic ID
		{
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
		}

		[DispId(0x1000010E)]
		string FullPath
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(0x10000110)]
		MessageItems AllItems
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// vFilter is a VARIANT, and the result type is MessageItems2, not the MessageItems type
		/// returned by AllItems.
		/// </summary>
		[DispId(0x10000116)]
		[return: MarshalAs(UnmanagedType.Interface)]
		MessageItems2 GetArchiveEntries([In, MarshalAs(UnmanagedType.Struct)] object vFilter);
		[DispId(0x10000117)]
		[return: MarshalAs(UnmanagedType.Interface)]
		MessageItem2 GetArchiveEntryByID([In, MarshalAs(UnmanagedType.Struct)] object vID);

		[DispId(0x1000011F)]
		DvArchiveDisplayTypes DisplayType
		{
			get;
			[param: In]
			set;
		}

		/// <summary>
		/// Takes an IArchiveNotification pointer plus a flag and returns nothing; a failing HRESULT
		/// surfaces as a COM exception, because the method is not marked PreserveSig.
		/// </summary>
		[DispId(0x10000129)]
		void SetNotification([In, MarshalAs(UnmanagedType.Interface)]IArchiveNotification pNotification, [In] bool fCancel);
	}
	#endregion
}
