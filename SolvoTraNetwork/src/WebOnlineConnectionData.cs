using System;
using SolvoTra.Protocol;

namespace SolvoTra.Network
{
	/// <summary>
	/// Records WebNetSupport keeps of the users connected through the web gateway.
	/// </summary>
	public class WebOnlineConnectionData
	{
		/// <summary>
		/// A logged-in web user, found again by its OnlineUserID.
		/// </summary>
		public class WebOnlineUserData : UserInfo
		{
			public WebOnlineUserData(ulong OnlineUserID, UserInfo userinfo)
				: base(OnlineUserID, userinfo)
			{ }
		}
	}
}
