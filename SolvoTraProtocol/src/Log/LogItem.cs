/*
 * Holds one log line with its module, user, type and timing details as a serializable, read-only
 * record. The constructor sets every field and the properties only read them back.
 */
namespace SolvoTra.Protocol.Log
{
	using System;

	/// <summary>
	/// Summary description for LogItem.
	/// </summary>
	[Serializable]
	public class LogItem 
	{
		#region Class variables
		/// <summary>
		/// No member of this class writes these fields after the constructor, so an item never
		/// changes once built.
		/// </summary>
		private long m_ModuleID;
		private string m_ModuleName;
		private string m_Line;
		private long m_LineType;
		private long m_UserID;
		private string m_UserName;
		private long m_OnlineUserID;
		/// <summary>
		/// Backs the AssociatedItemID property.
		/// </summary>
		private long m_AssciatedItemID;
		private string m_LineTypeDesc;
		private long m_ServerActivationsID;
		private DateTime m_LineDateTime;
		#endregion

		#region Properties
			public long ModuleID{get{return m_ModuleID;}}
			public string Line{get{return m_Line;}}
			public long LineType{get{return m_LineType;}}
			public string LineTypeDesc{get{return m_LineTypeDesc;}}
			public string ModuleName{get{return m_ModuleName;}}
			public string UserName{get{return m_UserName;}}
			public long UserID{get{return m_UserID;}}
			public long OnlineUserID{get{return m_OnlineUserID;}}
			public long AssociatedItemID{get{return m_AssciatedItemID;}}
			public long ServerActivationsID{get{return m_ServerActivationsID;}}
			public DateTime LineDateTime{get{return m_LineDateTime;}}
		#endregion


		/// <summary>
		/// The date uses DateTime.ToString, so its form follows the current culture; a null
		/// description or line adds nothing to the text.
		/// </summary>
		public override string ToString()
		{
            // The text is the date and time, the line type description, then the line, separated
            // by commas.
            return (m_LineDateTime.ToString() + ", " + m_LineTypeDesc + ", " + m_Line); 
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public LogItem(DateTime p_LineDateTime, long p_ModuleID, string p_ModuleName, string p_Line, long p_LineType, string p_LineTypeDesc,
							long p_UserID, string p_UserName, long p_OnlineUserID, long p_AssociatedItemID, long p_ServerActivationsID)
		{
			// Values are stored as given, with no checks, so nulls are kept. In the parameter list
			// the module name comes right after the module ID.
			m_LineDateTime = p_LineDateTime;
			m_ModuleID = p_ModuleID;
			m_Line = p_Line;
			m_LineType = p_LineType;
			m_LineTypeDesc = p_LineTypeDesc;
			m_UserID = p_UserID;
			m_OnlineUserID = p_OnlineUserID;
			m_AssciatedItemID = p_AssociatedItemID;
			m_ServerActivationsID = p_ServerActivationsID;
			m_ModuleName = p_ModuleName;
			m_UserName = p_UserName;
		}
	}
}
