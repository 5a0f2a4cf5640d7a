/*
 * Sends account and service-user requests through Owner, then turns the server's replies into
 * events and into results for blocking callers. Each request method writes a message type after
 * Owner adds the identifier, and then appends its own fields. HandleUserPacket and
 * HandleServicePacket read the reply's type and dispatch to a handler that reads the fields,
 * raises an event or reports through Error, and then sets one of the shared TaggedAutoResetEvent
 * fields with the reply's identifier and a tag. Each Sync method locks its event, resets it, sends
 * its request and waits for that signal or the timeout, so only one caller per kind of request
 * waits at a time. HandleError calls EndSyncOperations, which wakes every waiter with a failure
 * value.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

using LorriVio;

using SolvoTra.Network;
using SolvoTra.Network.Forms;
using SolvoTra.Protocol;
using static SolvoTra.Protocol.User;

namespace SolvoTra.Network.Modules
{
    /// <summary>
    /// Overrides the base's HandleUserPacket and HandleServicePacket to receive the packets routed
    /// to this module; GeneratePacket(), Owner and Error are used here without being declared in
    /// this class.
    /// </summary>
    public class UserManager : GenericModule
    {
        #region Events
        /// <summary>
        /// OnLoggedIn is raised by HandleLoginSuccess only after a Success login reply whose
        /// UserInfo could be read; the identifier is the one that reply arrived with.
        /// </summary>
        public delegate void AuthenticationModuleUserInfoAction(UserManager sender, ulong Identifier, UserInfo userdata);
        public event AuthenticationModuleUserInfoAction OnLoggedIn;
        /// <summary>
        /// Each raiser below calls its event only when it has subscribers, and it runs on the
        /// thread that is handling the packet, before any Sync waiter is released.
        /// </summary>
        protected void LoggedIn(ulong Identifier, UserInfo userinfo)
        {
            if (OnLoggedIn != null)
                OnLoggedIn(this, Identifier, userinfo);
        }

        /// <summary>
        /// Raised when a CreateNewAccount reply says UserCreated and carries a username and a
        /// password string, which are passed on exactly as read.
        /// </summary>
        public delegate void AuthenticationModuleUserAction(UserManager sender, ulong Identifier, string Username, string Password);
        public event AuthenticationModuleUserAction OnUserCreated;
        protected void UserCreated(ulong Identifier, string Username, string Password)
        {
            if (OnUserCreated != null)
                OnUserCreated(this, Identifier, Username, Password);
        }

        public delegate void AuthenticationModuleServiceAction(UserManager sender, ulong Identifier, ulong OnlineUserID);
        public event AuthenticationModuleServiceAction OnServiceUserAdded;
        /// <summary>
        /// Raises the event first and then releases SyncAddServiceUser with the new online user ID
        /// as the tag, so subscribers have run before the blocking call returns that ID.
        /// </summary>
        protected void ServiceUserAdded(ulong Identifier, ulong OnlineUserID)
        {
            if (OnServiceUserAdded != null)
                OnServiceUserAdded(this, Identifier, OnlineUserID);

            SyncServiceUserAddedEvent.Set(Identifier, OnlineUserID);
        }

        public event AuthenticationModuleServiceAction OnServiceUserRemoved;
        /// <summary>
        /// Releases SyncRemoveServiceUser with the removed online user ID as the tag; that method
        /// returns true only when this ID equals the one it asked to remove.
        /// </summary>
        protected void ServiceUserRemoved(ulong Identifier, ulong OnlineUserID)
        {
            if (OnServiceUserRemoved != null)
                OnServiceUserRemoved(this, Identifier, OnlineUserID);

            SyncServiceUserRemoveEvent.Set(Identifier, OnlineUserID);
        }

        public delegate void AuthenticationModuleAction(UserManager sender, ulong Identifier);
        public event AuthenticationModuleAction OnPasswordReset;
        /// <summary>
        /// Raised only for ResetPasswordResult.Success; every other reset reply goes to Error
        /// instead.
        /// </summary>
        protected void PasswordReset(ulong Identifier)
        {
            if (OnPasswordReset != null)
                OnPasswordReset(this, Identifier);
        }

        public event AuthenticationModuleAction OnPasswordSet;
        /// <summary>
        /// Raised only for SetPasswordResult.PasswordSet.
        /// </summary>
        protected void PasswordSet(ulong Identifier)
        {
            if (OnPasswordSet != null)
                OnPasswordSet(this, Identifier);
        }

        /// <summary>
        /// Both attribute events are raised with 0 as Identifier, whatever identifier the packet
        /// arrived with, together with the online user ID, the attribute and its value as read from
        /// the packet.
        /// </summary>
        public delegate void AuthenticationModuleServiceAttributeAction(UserManager sender, ulong Identifier, ulong OnlineUserID, UserData.UserAttribute Attr, object Val);
        public event AuthenticationModuleServiceAttributeAction OnAttributeAdded;
        protected void AttributeAdded(ulong Identifier, ulong OnlineUserID, UserData.UserAttribute Attr, object Val)
        {
            if (OnAttributeAdded != null)
                OnAttributeAdded(this, Identifier, OnlineUserID, Attr, Val);
        }

        public event AuthenticationModuleServiceAttributeAction OnAttributeRemoved;
        protected void AttributeRemoved(ulong Identifier, ulong OnlineUserID, UserData.UserAttribute Attr, object Val)
        {
            if (OnAttributeRemoved != null)
                OnAttributeRemoved(this, Identifier, OnlineUserID, Attr, Val);
        }
        #endregion

        #region Generic Packets
        /// <summary>
        /// Starts a user request: Owner adds the identifier to a fresh packet from the base, then
        /// the message type is written, so a caller's own fields always follow the type in the
        /// order the caller writes them.
        /// </summary>
        protected MPacket GeneratePacket(UserMessages Type, ulong Identifier)
        {
            MPacket packet = GeneratePacket();
            Owner.AddIdentifier(packet, Identifier);
            packet.Write(Type);
            return packet;
        }

        /// <summary>
        /// Same layout, but writes a ServiceMessages value; ServiceLogin, AddServiceUser and
        /// RemoveServiceUser build their packets here.
        /// </summary>
        protected MPacket GeneratePacket(ServiceMessages Type, ulong Identifier)
        {
            MPacket packet = GeneratePacket();
            Owner.AddIdentifier(packet, Identifier);
            packet.Write(Type);
            return packet;
        }
        #endregion

        #region HandlePacket
        /// <summary>
        /// If reading the message type throws, op keeps the MessageUnknown value, which matches no case, so
        /// the default branch runs and a second "Invalid" error is reported after the read error.
        /// </summary>
        protected override void HandleUserPacket(ulong Identifier, MPacket packet)
        {
            UserMessages op = UserMessages.MessageUnknown;
            try
            {
                op = (UserMessages)packet.Read(typeof(UserMessages));
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);

                Error(Identifier, "HandleUserPacket", ex.Message);
            }


            // NoOp is accepted and ignored. LoginResponse goes to the same handler that the
            // service login reply uses.
            switch (op)
            {
                case UserMessages.LoginResponse: 
                    HandleLoginResponse(Identifier, packet); 
                    break;
                case UserMessages.CreateNewAccountResponse: 
                    HandleCreateNewAccountResponse(Identifier, packet); 
                    break;
                case UserMessages.ResetPasswordResponse: 
                    HandleResetPasswordResponse(Identifier, packet); 
                    break;
                case UserMessages.SetPasswordResponse: 
                    HandleSetPasswordResponse(Identifier, packet); 
                    break;
                case UserMessages.Error: 
                    HandleError(Identifier, packet); 
                    break;
                case UserMessages.AttributeAdded: 
                    HandleAttributeAdded(Identifier, packet); 
                    break;
                case UserMessages.AttributeRemoved: 
                    HandleAttributeRemoved(Identifier, packet); 
                    break;
                case UserMessages.NoOp: 
                    HandleNoOp(Identifier, packet); 
                    break;
                default:
                    Debug.WriteLine("Invalid User Manager Message: " + op);
                    Error(Identifier, "HandleUserPacket", "Invalid User Manager Message: " + op);
                    break;
            }
        }

        /// <summary>
        /// The service counterpart of HandleUserPacket. A failed read leaves op as MessageUnknown and falls
        /// through to the default error, just as it does there.
        /// </summary>
        protected override void HandleServicePacket(ulong Identifier, MPacket packet)
        {
            ServiceMessages op = ServiceMessages.MessageUnknown;

            try
            {
                op = (ServiceMessages)packet.Read(typeof(ServiceMessages));
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                Error(Identifier, "HandleServicePacket", ex.Message);
            }

            switch (op)
            {
                // A service login reply shares HandleLoginResponse with user logins; that handler
                // asks Owner for the identifier's handler type to decide whether to release
                // SyncServiceLogin as well.
                case ServiceMessages.LoginResponse: 
                    HandleLoginResponse(Identifier, packet); 
                    break;
                case ServiceMessages.ServiceUserAdded: 
                    HandleServiceUserAdded(Identifier, packet); 
                    break;
                case ServiceMessages.ServiceUserRemoved: 
                    HandleServiceUserRemoved(Identifier, packet); 
                    break;
                case ServiceMessages.Error: 
                    HandleError(Identifier, packet); 
                    break;
                case ServiceMessages.NoOp: 
                    HandleNoOp(Identifier, packet); 
                    break;
                default:
                    Debug.WriteLine("Invalid service manage message: " + op);
                    Error(Identifier, "HandleServicePacket", "Invalid service manage message: " + op);
                    break;
            }
        }
        #endregion

        #region Sync Operations
        /// <summary>
        /// One event per kind of blocking request, each shared by all identifiers: a handler sets
        /// it with the reply's identifier and a tag, and the waiting Sync method reads Identifier
        /// and Tag back. All start unsignalled.
        /// </summary>
        TaggedAutoResetEvent SyncUserLoginEvent = new TaggedAutoResetEvent(false);

        /// <summary>
        /// The service login event carries a bool tag, and the added and removed events carry a
        /// ulong online user ID; the user events carry the matching result enum.
        /// </summary>
        TaggedAutoResetEvent SyncServiceLoginEvent = new TaggedAutoResetEvent(false);
        TaggedAutoResetEvent SyncServiceUserAddedEvent = new TaggedAutoResetEvent(false);
        TaggedAutoResetEvent SyncServiceUserRemoveEvent = new TaggedAutoResetEvent(false);

        /// <summary>
        /// The tags here are ResetPasswordResult, SetPasswordResult and CreateNewAccountResult
        /// values, set by the matching response handlers after their switch.
        /// </summary>
        TaggedAutoResetEvent SyncResetPasswordEvent = new TaggedAutoResetEvent(false);
        TaggedAutoResetEvent SyncSetPasswordEvent = new TaggedAutoResetEvent(false);
        TaggedAutoResetEvent SyncRegisterEvent = new TaggedAutoResetEvent(false);
        #endregion

        #region Constructors
        /// <summary>
        /// Passes the protocol's User.ModuleID and owner to the base; no other setup is needed,
        /// because every event is created by its field initializer.
        /// </summary>
        public UserManager(ModuleOwner owner)
            : base(owner, SolvoTra.Protocol.User.ModuleID)
        { }
        #endregion

        #region Sync Operations
        /// <summary>
        /// Preempts current sync operations
        /// </summary>
        public void EndSyncOperations()
        {
            // Every event gets identifier 0. The service waiters see a null tag and return false
            // or 0; the user waiters return Undefined, either from the identifier check or from
            // the Undefined tag itself when their own identifier is 0. A signal that no one waits
            // for is cleared by the Reset at the start of the next Sync call of its kind.
            SyncServiceUserAddedEvent.Set(0, null);
            SyncServiceUserRemoveEvent.Set(0, null);
            SyncServiceLoginEvent.Set(0, null);
            SyncUserLoginEvent.Set(0, LoginResult.Undefined);
            SyncResetPasswordEvent.Set(0, ResetPasswordResult.Undefined);
            SyncSetPasswordEvent.Set(0, SetPasswordResult.Undefined);
            SyncRegisterEvent.Set(0, CreateNewAccountResult.Undefined);
        }

        /// <summary>
        /// Server synchronous login operation. 
        /// </summary>
        /// <param name="Identifier">The User Instance Identifier</param>
        /// <param name="Username">The username</param>
        /// <param name="Password">The password of user</param>
        /// <param name="Timeout">Synchronous Timeout</param>
        public LoginResult SyncLogin(ulong Identifier, string Username, string Password, int Timeout)
        {
            // The lock lets only one SyncLogin wait at a time, so a second caller blocks here
            // until the first returns, even for another identifier. Reset, send and wait must stay
            // in this order, because resetting after the send could wipe a reply that arrived
            // quickly.
            lock (SyncUserLoginEvent)
                try
                {
                    SyncUserLoginEvent.Reset();

                    Login(Identifier, Username, Password);

                    // Example: if no reply arrives before Timeout, the result is TimedOut; a
                    // Success reply tagged for this identifier gives Success; a reply tagged for
                    // identifier 5 while this caller waits for 7 gives Undefined.
                    if (SyncUserLoginEvent.WaitOne(Timeout, false) == false)
                        return LoginResult.TimedOut;
                    else
                    {
                        // The event is shared by all identifiers, so a reply tagged for another
                        // identifier, or a tag that isn't a LoginResult, is reported as
                        // Undefined rather than as this caller's result.
                        if (!(SyncUserLoginEvent.Tag is LoginResult) || Identifier != SyncUserLoginEvent.Identifier)
                            return LoginResult.Undefined;

                        return (LoginResult)SyncUserLoginEvent.Tag;
                    }
                }
                finally
                {
                }
        }
        #endregion

        #region Login/Out
        /// <summary>
        ///  User Login on service
        /// </summary>
        /// <param name="Identifier">The User Instance Identifier</param>
        public void Login(ulong Identifier, string Username, string Password)
        {
            // Sends and returns without waiting. The reply comes later through
            // HandleLoginResponse, which raises OnLoggedIn or reports an Error. Username is
            // written before Password.
            MPacket packet = GeneratePacket(UserMessages.Login, Identifier);
            packet.Write(Username);
            packet.Write(Password);
            Owner.SendPacket(packet);
        }
        #endregion

        #region Register
        /// <summary>
        /// Register a new user in the service
        /// </summary>
        public CreateNewAccountResult SyncRegister(ulong Identifier, string Username, string email, int Timeout)
        {
            // Uses the same reset, send and wait pattern as SyncLogin, on SyncRegisterEvent.
            // IllegalUsername and InvalidEMail replies are returned as those values; the reason a
            // name is illegal reaches only Error.
            lock (SyncRegisterEvent)

                try
                {
                    SyncRegisterEvent.Reset();

                    Register(Identifier, Username, email);

                    if (SyncRegisterEvent.WaitOne(Timeout, false) == false)
                        return CreateNewAccountResult.TimedOut;
                    else
                    {
                        if (!(SyncRegisterEvent.Tag is CreateNewAccountResult) || Identifier != SyncRegisterEvent.Identifier)
                            return CreateNewAccountResult.Undefined;

                        return (CreateNewAccountResult)SyncRegisterEvent.Tag;
                    }
                }
                finally
                {

                }
        }

        /// <summary>
        /// Registers a new user
        /// </summary>
        /// <param name="Identifier">User identifier</param>
        public void Register(ulong Identifier)
        {
            // Shows a modal RegistrationForm, which the using block disposes, and sends the
            // request only when the form closes with OK; a cancel sends nothing. It does not wait
            // for the reply.
            using (RegistrationForm regform = new RegistrationForm())
            {
                if (regform.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    Register(Identifier, regform.Username, regform.EMail);
            }
        }
        /// <summary>
        /// The account request carries a username and an e-mail address but no password; a
        /// UserCreated reply then carries a username and a password back, which HandleUserCreated
        /// reads.
        /// </summary>
        public void Register(ulong Identifier, string Username, string email)
        {
            MPacket packet = GeneratePacket(UserMessages.CreateNewAccount, Identifier);
            packet.Write(Username);
            packet.Write(email);
            Owner.SendPacket(packet);
        }
        #endregion

        #region Reset password
        /// <summary>
        /// Resets the user's password
        /// </summary>
        public ResetPasswordResult SyncResetPassword(ulong Identifier, string Username, string email, int Timeout)
        {
            // Same wait pattern, on SyncResetPasswordEvent. A wait that times out and a TimedOut
            // result sent by the server both return TimedOut, but only the one from the server
            // also goes through Error.
            lock (SyncResetPasswordEvent)
                try
                {
                    SyncResetPasswordEvent.Reset();

                    ResetPassword(Identifier, Username, email);

                    if (SyncResetPasswordEvent.WaitOne(Timeout, false) == false)
                        return ResetPasswordResult.TimedOut;
                    else
                    {
                        if (!(SyncResetPasswordEvent.Tag is ResetPasswordResult) || Identifier != SyncResetPasswordEvent.Identifier)
                            return ResetPasswordResult.Undefined;

                        return (ResetPasswordResult)SyncResetPasswordEvent.Tag;
                    }
                }
                finally
                {

                }
        }

        /// <summary>
        /// Resets the user's password
        /// </summary>
        /// <param name="Identifier">User identifier</param>
        public void ResetPassword(ulong Identifier, string Username, string email)
        {
            // Writes the username and then the e-mail address; the answer goes to
            // HandleResetPasswordResponse.
            MPacket packet = GeneratePacket(UserMessages.ResetPassword, Identifier);
            packet.Write(Username);
            packet.Write(email);
            Owner.SendPacket(packet);
        }

        /// <summary>
        /// Resets the user's password
        /// </summary>
        /// <param name="Identifier">User identifier</param>
        public void ResetPassword(ulong Identifier)
        {
            // Reuses RegistrationForm for its username and e-mail fields, under a different title.
            // The request is sent only when the form closes with OK.
            RegistrationForm regform = new RegistrationForm();
            regform.Text = "Reset Password";

            if (regform.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                ResetPassword(Identifier, regform.Username, regform.EMail);
        }
        #endregion

        #region Set password
        /// <summary>
        /// Sets the user's password
        /// </summary>
        public SetPasswordResult SyncSetPassword(ulong Identifier, string NewPassword, int Timeout)
        {
            // Same wait pattern, on SyncSetPasswordEvent. Only the identifier and the new password
            // are sent.
            lock (SyncSetPasswordEvent)

                try
                {
                    SyncSetPasswordEvent.Reset();

                    SetPassword(Identifier, NewPassword);

                    if (SyncSetPasswordEvent.WaitOne(Timeout, false) == false)
                        return SetPasswordResult.TimedOut;
                    else
                    {
                        if (!(SyncSetPasswordEvent.Tag is SetPasswordResult) || Identifier != SyncSetPasswordEvent.Identifier)
                            return SetPasswordResult.Undefined;

                        return (SetPasswordResult)SyncSetPasswordEvent.Tag;
                    }
                }
                finally
                {

                }
        }

        public void SetPassword(ulong Identifier, string NewPassword)
        {
            MPacket packet = GeneratePacket(UserMessages.SetPassword, Identifier);
            packet.Write(NewPassword);
            Owner.SendPacket(packet);
        }

        public void SetPassword(ulong Identifier)
        {
            // Shows PasswordForm modally and sends the entered password only when the form closes
            // with OK.
            PasswordForm pswform = new PasswordForm();
            pswform.Text = "Set Password";

            if (pswform.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                SetPassword(Identifier, pswform.Password);
        }
        #endregion

        #region Login Service
        /// <summary>
        /// Logins the the service
        /// </summary>
        /// <param name="Identifier">Unique manager identifier</param>
        /// <param name="ServiceName">Service Username</param>
        /// <param name="Password">Service Password</param>
        public void ServiceLogin(ulong Identifier, string ServiceName, string Password)
        {
            // Writes a ServiceMessages type, so the reply arrives through HandleServicePacket. Its
            // LoginResponse then sets the user login event and, for a Service handler, the bool
            // service login event too.
            MPacket packet = GeneratePacket(ServiceMessages.Login, Identifier);
            packet.Write(ServiceName);
            packet.Write(Password);
            Owner.SendPacket(packet);
        }

        /// <summary>
        /// Logins the the service
        /// </summary>
        /// <param name="Identifier">Unique manager identifier</param>
        /// <param name="ServiceName">Service Name</param>
        /// <param name="Password">Service Password</param>
        public bool SyncServiceLogin(ulong Identifier, string ServiceName, string Password, int Timeout)
        {
            // Reset before sending, so a signal left by an earlier reply or by EndSyncOperations
            // (an error, a disconnect) can't end this wait at once. The waiter returns true only
            // when the tag is the bool true.
            lock (SyncServiceLoginEvent)
                try
                {
                    SyncServiceLoginEvent.Reset();

                    ServiceLogin(Identifier, ServiceName, Password);

                    if (SyncServiceLoginEvent.WaitOne(Timeout, false) == false)
                        return false;
                    else
                    {
                        // Unlike the user waits, there is no identifier check here: any signal
                        // with a bool tag is taken as this caller's answer. Example: a Success
                        // reply tags true and InvalidPassword tags false, while the null tag from
                        // EndSyncOperations gives false.
                        if (!(SyncServiceLoginEvent.Tag is bool))
                            return false;
                        else
                            return (bool)SyncServiceLoginEvent.Tag;
                    }
                }
                finally
                {

                }
        }
        #endregion

        #region Add Base User on Server
        /// <summary>
        /// Add a server user on game
        /// </summary>
        /// <param name="Identifier">Unique manager identifier</param>
        /// <param name="SUT">Which service creates the anonymous user</param>
        /// <param name="IPAddress">The IP Address of the person who created this service</param>
        public void AddServiceUser(ulong Identifier, ServiceUserTypes SUT, string IPAddress)
        {
            // Writes the ServiceUserTypes value and then the IP address string. A ServiceUserAdded
            // reply carries the new online user ID back.
            MPacket packet = GeneratePacket(ServiceMessages.AddServiceUser, Identifier);
            packet.Write(SUT);
            packet.Write(IPAddress);
            Owner.SendPacket(packet);
        }

        /// <summary>
        /// Add a server user on game
        /// </summary>
        /// <param name="Identifier">Unique manager identifier</param>
        /// <param name="SUT">Which service creates the anonymous user</param>
        /// <param name="IPAddress">The IP Address of the person who created this service</param>
        public ulong SyncAddServiceUser(ulong Identifier, ServiceUserTypes SUT, string IPAddress, int Timeout)
        {
            // Reset before sending, so a signal still pending from an earlier reply (of a call
            // that timed out) or from EndSyncOperations can't end this wait at once.
            lock (SyncServiceUserAddedEvent)

                try
                {
                    SyncServiceUserAddedEvent.Reset();

                    AddServiceUser(Identifier, SUT, IPAddress);

                    // Returns the online user ID from the tag, or 0 on a timeout or a null tag, so
                    // a caller can't tell those cases from a reply that carries ID 0. There is no
                    // identifier check here either.
                    if (SyncServiceUserAddedEvent.WaitOne(Timeout, false) == false)
                        return 0;
                    else
                    {
                        if (!(SyncServiceUserAddedEvent.Tag is ulong))
                            return 0;
                        else
                            return (ulong)SyncServiceUserAddedEvent.Tag;
                    }
                }
                finally
                {

                }
        }
        #endregion

        #region Remove service user
        public void RemoveServiceUser(ulong Identifier, ulong OnlineUserID)
        {
            // The packet carries only the online user ID after the message type.
            MPacket packet = GeneratePacket(ServiceMessages.RemoveServiceUser, Identifier);
            packet.Write(OnlineUserID);
            Owner.SendPacket(packet);
        }

        public bool SyncRemoveServiceUser(ulong Identifier, ulong p_OnlineUserID, int Timeout)
        {
            // Same reset, send and wait pattern. The identifier is not compared here; the online
            // user ID in the reply is.
            lock (SyncServiceUserRemoveEvent)
                try
                {
                    SyncServiceUserRemoveEvent.Reset();

                    RemoveServiceUser(Identifier, p_OnlineUserID);

                    if (SyncServiceUserRemoveEvent.WaitOne(Timeout, false) == false)
                        return false;
                    else
                    {
                        if (!(SyncServiceUserRemoveEvent.Tag is ulong))
                            return false;

                        ulong OnlineUserID = (ulong)SyncServiceUserRemoveEvent.Tag;

                        // Example: asking to remove 42 and getting a reply for 42 gives true; a
                        // reply for 7 gives false, as does the null tag left by EndSyncOperations.
                        return p_OnlineUserID == OnlineUserID;
                    }
                }
                finally
                {
                }
        }
        #endregion

        #region NoOp
        /// <summary>
        /// Reads nothing and sets no event, so a NoOp never ends a Sync wait.
        /// </summary>
        private void HandleNoOp(ulong Identifier, MPacket packet)
        {
        }
        #endregion

        #region Errors, generic
        /// <summary>
        /// Reads one string and reports it through Error; a packet without a readable string
        /// reports a structure error instead. The return inside the catch still runs the finally,
        /// so every waiter is released in both cases.
        /// </summary>
        private void HandleError(ulong Identifier, MPacket packet)
        {
            try
            {
                try
                {
                    string ErrorMessage = packet.ReadString();
                    Error(Identifier, "HandleError", ErrorMessage);
                }
                catch (Exception)
                {
                    Error(Identifier, "HandleError", "HandleError - Invalid Packet structure.");
                    return;
                }
            }
            finally
            {
                // EndSyncOperations tags each event with identifier 0. A waiter whose own
                // identifier is not 0 then fails the identifier check and gets Undefined. The
                // service waiters get a null tag instead, so they return false or 0.
                EndSyncOperations();
            }
        }
        #endregion

        #region Specific user errors
        /// <summary>
        /// Reads a UsernameLegality value that follows the CreateNewAccount result and turns it
        /// into an Error message; a value not listed reports nothing. It sets no event itself,
        /// because its caller sets the event after it returns.
        /// </summary>
        private void HandleIllegalUsername(ulong Identifier, MPacket packet)
        {
            UsernameLegality uLegal;

            try
            {
                uLegal = (UsernameLegality)packet.Read(typeof(UsernameLegality));
            }
            catch (Exception)
            {
                Error(Identifier, "HandleIllegalUsername", "Invalid Packet structure.");
                return;
            }

            switch (uLegal)
            {
                case UsernameLegality.Registered: { Error(Identifier, "HandleIllegalUsername", "Registration error - Username already registered."); break; }
                case UsernameLegality.Taken: { Error(Identifier, "HandleIllegalUsername", "Registration error - Username already taken."); break; }
                case UsernameLegality.Banned: { Error(Identifier, "HandleIllegalUsername", "Registration error - Username banned."); break; }
                case UsernameLegality.TooShort: { Error(Identifier, "HandleIllegalUsername", "Registration error - Username too short."); break; }
                case UsernameLegality.TooLong: { Error(Identifier, "HandleIllegalUsername", "Registration error - Username too long."); break; }
                case UsernameLegality.StartsWithTilde: { Error(Identifier, "HandleIllegalUsername", "Registration error - Start with an illegal character."); break; }
            }
        }

        /// <summary>
        /// Username and Password are read in that order. If either read fails, OnUserCreated is not
        /// raised, yet the caller still sets SyncRegisterEvent with UserCreated, so SyncRegister
        /// returns UserCreated.
        /// </summary>
        private void HandleUserCreated(ulong Identifier, MPacket packet)
        {
            string Username;
            string Password;

            try
            {
                Username = packet.ReadString();
                Password = packet.ReadString();
            }
            catch (Exception)
            {
                Error(Identifier, "HandleUserCreated", "Invalid Packet structure.");
                return;
            }

            UserCreated(Identifier, Username, Password);
        }

        /// <summary>
        /// A reply without a readable ID reports an Error and returns; this handler then sets no
        /// event, so SyncAddServiceUser waits until its timeout unless the event is set some other
        /// way.
        /// </summary>
        private void HandleServiceUserAdded(ulong Identifier, MPacket packet)
        {
            ulong OnlineUserID;

            try
            {
                OnlineUserID = packet.ReadUlong();
            }
            catch (Exception)
            {
                Error(Identifier, "HandleServiceUserAdded", "Invalid Packet structure.");
                return;
            }

            ServiceUserAdded(Identifier, OnlineUserID);
        }

        /// <summary>
        /// Like HandleServiceUserAdded: a reply without a readable ID reports an Error and sets no
        /// event, leaving SyncRemoveServiceUser to wait until its timeout.
        /// </summary>
        private void HandleServiceUserRemoved(ulong Identifier, MPacket packet)
        {
            ulong OnlineUserID;

            try
            {
                OnlineUserID = packet.ReadUlong();
            }
            catch (Exception)
            {
                Error(Identifier, "HandleServiceUserRemoved", "Invalid Packet structure.");
                return;
            }

            ServiceUserRemoved(Identifier, OnlineUserID);
        }

        #endregion

        #region Login response
        /// <summary>
        /// If the result can't be read, the method returns before either login event is set.
        /// </summary>
        private void HandleLoginResponse(ulong Identifier, MPacket packet)
        {
            LoginResult lResult;

            try
            {
                lResult = (LoginResult)packet.Read(typeof(LoginResult));
            }
            catch (Exception)
            {
                Error(Identifier, "HandleLoginResponse", "Invalid Packet structure.");
                return;
            }

            // Success goes on to read a UserInfo; each other listed result becomes an Error
            // message, and a value not listed reports nothing but is still passed to the waiters.
            switch (lResult)
            {
                case LoginResult.Success: 
                    HandleLoginSuccess(Identifier, packet); 
                    break;
                case LoginResult.AlreadyLoggedin: 
                    Error(Identifier, "HandleLoginResponse", "Login error - Already logged in"); 
                    break;
                case LoginResult.InvalidPassword: 
                    Error(Identifier, "HandleLoginResponse", "Login error - Invalid password"); 
                    break;
                case LoginResult.InvalidUsername: 
                    Error(Identifier, "HandleLoginResponse", "Login error - Invalid username"); 
                    break;
                case LoginResult.InvalidServiceName: 
                    Error(Identifier, "HandleLoginResponse", "Login error - Invalid service"); 
                    break;
                case LoginResult.LogonOtherLocation: 
                    Error(Identifier, "HandleLoginResponse", "Logged on on another location."); 
                    break;
            }

            // The event is set for every readable result, failures included. On Success,
            // HandleLoginSuccess has already raised OnLoggedIn by this point, so subscribers run
            // before SyncLogin returns. The reply to a service login also ends SyncServiceLogin's
            // wait, with true for Success.
            SyncUserLoginEvent.Set(Identifier, lResult);
            // Owner.GetPacketHandlerType decides whether this identifier belongs to a service, and
            // only then is the bool login event set.
            if (Owner.GetPacketHandlerType(Identifier) == PacketHandlerType.Service)
                SyncServiceLoginEvent.Set(Identifier, lResult == LoginResult.Success);
        }

        /// <summary>
        /// If the UserInfo can't be read, Error is reported and OnLoggedIn is not raised, but
        /// HandleLoginResponse still sets the login event with Success, so SyncLogin returns
        /// Success.
        /// </summary>
        private void HandleLoginSuccess(ulong Identifier, MPacket packet)
        {
            UserInfo uinfo;

            try
            {
                uinfo = (UserInfo)packet.Read(typeof(UserInfo));
            }
            catch (Exception)
            {
                Error(Identifier, "HandleLoginSuccess", "Invalid Packet structure.");
                return;
            }

            LoggedIn(Identifier, uinfo);
        }

        #endregion

        #region Create new account response
        /// <summary>
        /// If the result can't be read, the method returns before SyncRegisterEvent is set, so
        /// SyncRegister waits until its timeout.
        /// </summary>
        private void HandleCreateNewAccountResponse(ulong Identifier, MPacket packet)
        {
            CreateNewAccountResult result;

            try
            {
                result = (CreateNewAccountResult)packet.Read(typeof(CreateNewAccountResult));
            }
            catch (Exception)
            {
                Error(Identifier, "HandleCreateNewAccountResponse", "Invalid Packet structure.");
                return;
            }

            // IllegalUsername and UserCreated each read further fields from the same packet after the
            // result value.
            switch (result)
            {
                case CreateNewAccountResult.IllegalUsername: 
                    HandleIllegalUsername(Identifier, packet); 
                    break;
                case CreateNewAccountResult.InvalidEMail: 
                    Error(Identifier, "HandleCreateNewAccountResponse", "Registration error - Invalid E-Mail."); 
                    break;
                case CreateNewAccountResult.UserCreated: 
                    HandleUserCreated(Identifier, packet); 
                    break;
            }

            // Set after the switch, so for UserCreated the OnUserCreated subscribers run before
            // SyncRegister returns.
            SyncRegisterEvent.Set(Identifier, result);
        }
        #endregion

        #region Reset password response

        /// <summary>
        /// Success raises OnPasswordReset and every other listed value goes to Error. For any
        /// readable result, that result is then passed to SyncResetPassword; an unreadable one sets
        /// nothing.
        /// </summary>
        private void HandleResetPasswordResponse(ulong Identifier, MPacket packet)
        {
            ResetPasswordResult result;

            try
            {
                result = (ResetPasswordResult)packet.Read(typeof(ResetPasswordResult));
            }
            catch (Exception)
            {
                Error(Identifier, "HandleResetPasswordResponse", "Invalid Packet structure.");
                return;
            }

            switch (result)
            {
                case ResetPasswordResult.Success: 
                    PasswordReset(Identifier); 
                    break;
                case ResetPasswordResult.InvalidEMail: 
                    Error(Identifier, "HandleResetPasswordResponse", "Password reset error - Invalid E-Mail."); 
                    break;
                case ResetPasswordResult.InvalidUsername: 
                    Error(Identifier, "HandleResetPasswordResponse", "Password reset error - Invalid username."); 
                    break;
                case ResetPasswordResult.TimedOut: 
                    Error(Identifier, "HandleResetPasswordResponse", "Password reset error - Timed out."); 
                    break;
                case ResetPasswordResult.Undefined: 
                    Error(Identifier, "HandleResetPasswordResponse", "Password reset error - Undefined."); 
                    break;
            }

            SyncResetPasswordEvent.Set(Identifier, result);
        }
        #endregion

        #region Set password response
        /// <summary>
        /// PasswordSet raises OnPasswordSet and the other listed values go to Error, each with a
        /// reset-style message. Any readable result is then passed to SyncSetPassword through the
        /// event.
        /// </summary>
        private void HandleSetPasswordResponse(ulong Identifier, MPacket packet)
        {
            SetPasswordResult result;

            try
            {
                result = (SetPasswordResult)packet.Read(typeof(SetPasswordResult));
            }
            catch (Exception)
            {
                Error(Identifier, "HandleSetPasswordResponse", "Invalid Packet structure.");
                return;
            }

            switch (result)
            {
                case SetPasswordResult.PasswordSet: 
                    PasswordSet(Identifier); 
                    break;
                case SetPasswordResult.IllegalPassword: 
                    Error(Identifier, "HandleSetPasswordResponse", "Password reset error - Illegal Password."); 
                    break;
                case SetPasswordResult.WrongOldPassword: 
                    Error(Identifier, "HandleSetPasswordResponse", "Password reset error - Wrong Old Password."); 
                    break;
                case SetPasswordResult.TimedOut: 
                    Error(Identifier, "HandleSetPasswordResponse", "Password reset error - Timed out."); 
                    break;
                case SetPasswordResult.Undefined: 
                    Error(Identifier, "HandleSetPasswordResponse", "Password reset error - Undefined."); 
                    break;
            }

            SyncSetPasswordEvent.Set(Identifier, result);
        }
        #endregion

        #region Attribute packets (service-level)
        /// <summary>
        /// Reads the online user ID, the attribute type and an untyped value, in that order, and
        /// passes on whatever packet.Read() returns as the value. No Sync event is involved, and
        /// the event is raised with identifier 0.
        /// </summary>
        private void HandleAttributeAdded(ulong Identifier, MPacket packet)
        {
            ulong OnlineUserID;
            UserData.UserAttribute AttrType;
            object Val;

            try
            {
                OnlineUserID = packet.ReadUlong();
                AttrType = (UserData.UserAttribute)packet.Read(typeof(UserData.UserAttribute));
                Val = packet.Read();
            }
            catch (Exception)
            {
                Error(Identifier, "HandleUserCreated", "Invalid Packet structure.");
                return;
            }

            AttributeAdded(0, OnlineUserID, AttrType, Val);
        }

        /// <summary>
        /// Reads the same three fields in the same order as HandleAttributeAdded and raises
        /// OnAttributeRemoved with identifier 0. A failed read reports an Error and raises nothing.
        /// </summary>
        private void HandleAttributeRemoved(ulong Identifier, MPacket packet)
        {
            ulong OnlineUserID;
            UserData.UserAttribute AttrType;
            object Val;

            try
            {
                OnlineUserID = packet.ReadUlong();
                AttrType = (UserData.UserAttribute)packet.Read(typeof(UserData.UserAttribute));
                Val = packet.Read();
            }
            catch (Exception)
            {
                Error(Identifier, "HandleUserCreated", "Invalid Packet structure.");
                return;
            }

            AttributeRemoved(0, OnlineUserID, AttrType, Val);
        }
        #endregion
    }
}
