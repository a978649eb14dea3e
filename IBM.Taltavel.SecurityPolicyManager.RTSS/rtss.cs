using System;
using System.Security.Cryptography.X509Certificates;

namespace IBM.Taltavel.SecurityPolicyManager.RTSS
{
	#region The Public Handler Interfaces

	/// <summary>
	/// An interface to define methods to be implemented for 
	/// the subject attribute name identifiers to help construct Subject attribute.
	/// </summary>
	public interface SubjectHandler
	{
		/// <summary>
		/// Return the Subject identifier.
		/// </summary>
		/// <returns></returns>
		string GetSubjectId ();
		/// <summary>
		/// Return the groups which the subject belongs to.
		/// 
		/// Note: Don't return empty array.
		/// </summary>
		/// <returns></returns>
		string[] GetGroupIds ();
		/// <summary>
		/// Return the roles the subject plays.
		/// 
		/// Note: Don't return empty array.
		/// </summary>
		/// <returns></returns>
		string[] GetRoles ();
	}

	/// <summary>
	/// An interface to define methods to be implemented for
	/// attribute name identifiers which is not defined in predefined attribute categories.
	/// </summary>
	public interface AttributeHandler
	{
		/// <summary>
		/// Return attribute presever IDs.
		/// Note: If there are multilple values in one IdentifierName, then use "," to delimit them. otherwise there will be error.
		/// </summary>
		/// <returns>attribute identifier names array list</returns>
		string[] GetAttributeIds();

		/// <summary>
		/// Get attribute values based on given attribute id and context.
		/// Note: Don't return null or empty array or arraylist for attribute values.
		/// </summary>
		/// <param name="attributeId">The attribute id.</param>
		/// <param name="context">The evaluation context for the current reqeust which contains request context and/or environment settings (if have).</param>
		/// <returns>attribute value array list</returns>
		Object[] GetAttributeValues(string attributeId, EvaluationContext context);
		

		/// <summary>
		/// Returns the attribute handler's name.
		/// </summary>
		/// <returns>string the name of the handler.</returns>
		string GetIssuer();

	}

	#endregion The Public Handler Interfaces

	/// <summary>
	/// The Resources class includes all Metadata of RTSS
	/// </summary>
	public static class Resources
	{

	// The information refectency of C# or .Net Source Code	
	public const string	VERSION_ID = "1.0.02.0" ;	
	/// <summary>
	/// These are const, so their values are copied into every assembly that reads them at compile
	/// time; changing one has no effect on those assemblies until they are rebuilt.
	/// </summary>
	public const string ASSEMBLY_INFO_COMPANY = "IBM";	
	public const string ASSEMBLY_INFO_COPYRIGHT = "Copyright © IBM 2010";	
	/// <summary>
	/// The product text is separate from the event log name below, so changing one leaves the other
	/// as it is.
	/// </summary>
	public const string ASSEMBLY_INFO_PRODUCT = "IBM Taltavel Security Policy Manager";

	// Following Constants are for Event Log purpose.
	public const string EVENTLOG_SOURCE_RTSS = "Runtime Security Services Client";
	public const string EVENTLOG_LOGNAME	= "Taltavel Security Policy Manager";
	public const int EVENT_ID_INPUT_ERROR = 210;
	public const int EVENT_ID_NOT_SUPPORTED = 220;
	public const int EVENT_ID_INIT_FAIL = 100;
	public const int EVENT_ID_NORMAL = 0;
		
	}

}
