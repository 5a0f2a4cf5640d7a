// Server stand-in: the User module (Protocol.User, ModuleID 1): accounts in memory, login, register,
// reset password and set password.

using System;
using LorriVio;
using SolvoTra.Protocol;

namespace SolvoTra.Stubs.Server
{
	/// <summary>UserData's fields can only be set by a subclass.</summary>
	public class ServerUser : UserData
	{
		public ServerUser(string Username, User.UserLevels Level)
		{
			m_Username = Username;
			m_SecurityLevel = Level;
		}
	}

	public class Account
	{
		public readonly ServerUser Data;
		public string Password;
		public string EMail;

		public Account(string Username, string Password, string EMail)
		{
			Data = new ServerUser(Username, string.Equals(Username, LogsModule.Admin, StringComparison.OrdinalIgnoreCase) ? User.UserLevels.Admin : User.UserLevels.User);
			this.Password = Password;
			this.EMail = EMail;
		}

		public string Username
		{
			get { return Data.Username; }
		}
	}

	public class UsersModule : Module
	{
		private readonly Random m_Random = new Random();

		public UsersModule(Server server) : base(server) { }

		public override int ModuleID
		{
			get { return User.ModuleID; }
		}

		protected override object ErrorType
		{
			get { return User.UserMessages.Error; }
		}

		protected override bool NeedsLogin
		{
			get { return false; }
		}

		protected override void Handle(Client c, object type, MPacket packet)
		{
			switch (type is User.UserMessages ? (User.UserMessages)type : User.UserMessages.MessageUnknown)
			{
				case User.UserMessages.Login:
					Login(c, packet.ReadString(), packet.ReadString());
					break;
				case User.UserMessages.CreateNewAccount:
					Register(c, packet.ReadString(), packet.ReadString());
					break;
				case User.UserMessages.ResetPassword:
					ResetPassword(c, packet.ReadString(), packet.ReadString());
					break;
				case User.UserMessages.SetPassword:
					SetPassword(c, packet.ReadString());
					break;
				default:
					Server.Log(c + ": unhandled " + type);
					break;
			}
		}

		private void Login(Client c, string name, string password)
		{
			Account account;
			User.LoginResult result = User.LoginResult.Success;
			if (c.LoggedIn)
				result = User.LoginResult.AlreadyLoggedin;
			else if (!Server.Accounts.TryGetValue(name, out account))
				result = User.LoginResult.InvalidUsername;
			else if (account.Password != password)
				result = User.LoginResult.InvalidPassword;
			else if (Server.Clients.Exists(x => x.Account == account))
				result = User.LoginResult.LogonOtherLocation;
			else
			{
				c.Account = account;
				c.OnlineUserID = Server.NewOnlineUserID();
			}
			Server.Log(c + ": login " + name + ": " + result);
			if (result != User.LoginResult.Success)
			{
				Send(c, User.UserMessages.LoginResponse, result);
				return;
			}
			Send(c, User.UserMessages.LoginResponse, result, c.Info);
			foreach (Module module in Server.Modules)
				module.LoggedIn(c);
		}

		private void Register(Client c, string name, string email)
		{
			User.UsernameLegality legality = Legality(name);
			if (legality == User.UsernameLegality.Legal && Server.Accounts.ContainsKey(name))
				legality = User.UsernameLegality.Taken;
			if (legality != User.UsernameLegality.Legal)
			{
				Server.Log(c + ": register " + name + ": " + legality);
				Send(c, User.UserMessages.CreateNewAccountResponse, User.CreateNewAccountResult.IllegalUsername, legality);
				return;
			}
			if (email.IndexOf('@') < 1)
			{
				Server.Log(c + ": register " + name + ": invalid e-mail " + email);
				Send(c, User.UserMessages.CreateNewAccountResponse, User.CreateNewAccountResult.InvalidEMail);
				return;
			}
			string password = NewPassword();
			Server.Accounts[name] = new Account(name, password, email);
			Server.Log(c + ": registered " + name + ", password " + password);
			Send(c, User.UserMessages.CreateNewAccountResponse, User.CreateNewAccountResult.UserCreated, name, password);
		}

		/// <summary>The real server e-mailed the new password; the stand-in prints it.</summary>
		private void ResetPassword(Client c, string name, string email)
		{
			Account account;
			User.ResetPasswordResult result = User.ResetPasswordResult.Success;
			if (!Server.Accounts.TryGetValue(name, out account))
				result = User.ResetPasswordResult.InvalidUsername;
			else if (!string.Equals(account.EMail, email, StringComparison.OrdinalIgnoreCase))
				result = User.ResetPasswordResult.InvalidEMail;
			else
			{
				account.Password = NewPassword();
				Server.Log("New password for " + name + " (to " + email + "): " + account.Password);
			}
			Server.Log(c + ": reset password " + name + ": " + result);
			Send(c, User.UserMessages.ResetPasswordResponse, result);
		}

		private void SetPassword(Client c, string password)
		{
			if (!c.LoggedIn)
			{
				Send(c, User.UserMessages.Error, "Not logged in");
				return;
			}
			User.SetPasswordResult result = User.SetPasswordResult.PasswordSet;
			if (password.Length < 3 || password.Length > 16 || !IsAlphanumeric(password))
				result = User.SetPasswordResult.IllegalPassword;
			else
				c.Account.Password = password;
			Server.Log(c + ": set password: " + result);
			Send(c, User.UserMessages.SetPasswordResponse, result);
		}

		/// <summary>A username starts with a letter and holds only letters and digits (User.cs).</summary>
		private static User.UsernameLegality Legality(string name)
		{
			if (name.Length < 3)
				return User.UsernameLegality.TooShort;
			if (name.Length > 16)
				return User.UsernameLegality.TooLong;
			if (!char.IsLetter(name[0]) || !IsAlphanumeric(name))
				return User.UsernameLegality.StartsWithTilde;
			return User.UsernameLegality.Legal;
		}

		private static bool IsAlphanumeric(string s)
		{
			foreach (char ch in s)
				if (!char.IsLetterOrDigit(ch))
					return false;
			return true;
		}

		private string NewPassword()
		{
			const string chars = "abcdefghijkmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";
			char[] password = new char[8];
			for (int i = 0; i < password.Length; i++)
				password[i] = chars[m_Random.Next(chars.Length)];
			return new string(password);
		}
	}
}
