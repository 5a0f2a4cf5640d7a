using System;
using System.Diagnostics;
using System.Collections;
using LorriVio;
using SolvoTra.Protocol;
using UserMessages = SolvoTra.Protocol.SharedSessions.UserMessages;
using SolvoTra.SignalGenerator;

namespace SolvoTra.Network.Modules
{
    /// <summary>
    /// Shared Sessions module
    /// Responsible for sharing data among users
    /// </summary>
    public class SharedSessionsManager : GenericModule
    {
        /// <summary>
        /// This is the local copy of the server's session list, kept in sync by the list, add,
        /// update and remove messages.
        /// </summary>
        private ArrayList m_Sessions = null;
        private bool m_Serving = false;
        private bool m_InSession = false;
        /// <summary>
        /// -1 means no active session. It is set by Joined and reset by Parted and Kicked.
        /// </summary>
        private long m_ActiveSession = -1;

        #region Event Handlers
        public delegate void SharedSessionModuleListAction(SharedSessionsManager sender, ulong Identifier, ArrayList Sessions);
        public delegate void SharedSessionModuleSessionJoinedAction(SharedSessionsManager sender, ulong Identifier, long SessionID, bool Serving, ArrayList Users, ChatMessage[] Msgs,
            string Subject, Track Trk, bool Streaming);
        public delegate void SharedSessionModuleSessionAction(SharedSessionsManager sender, ulong Identifier, long SessionID);
        public delegate void SharedSessionModuleNotificationAction(SharedSessionsManager sender, ulong Identifier, long SessionID, ChatMessage Msg);
        public delegate void SharedSessionModuleMessageAction(SharedSessionsManager sender, ulong Identifier, long SessionID, ChatMessage Msg);
        public delegate void SharedSessionModuleUserInfoAction(SharedSessionsManager sender, ulong Identifier, long SessionID, UserInfo User);
        public delegate void SharedSessionModuleUserAction(SharedSessionsManager sender, ulong Identifier, long SessionID, ulong OnlineUserID);
        public delegate void SharedSessionModuleSessionInfoAction(SharedSessionsManager sender, ulong Identifier, SharedSessionData Session);
        public delegate void SharedSessionModuleTrackChanged(SharedSessionsManager sender, ulong Identifier, long SessionID, TrackComponent TC, int Channel, object TrackComponentValue);
        public delegate void SharedSessionModuleTrackLoaded(SharedSessionsManager sender, ulong Identifier, long SessionID, Track Trk);
        public delegate void SharedSessionModuleAttributeAction(SharedSessionsManager sender, ulong Identifier, long SessionID, ulong OnlineUserID, UserData.UserAttribute attr);
        public delegate void SharedSessionModuleStateAction(SharedSessionsManager sender, ulong Identifier, long SessionID, ulong OnlineUserID, int State);
        public delegate void SharedSessionModuleTwoUsersInfoAction(SharedSessionsManager sender, ulong Identifier, long SessionID, UserInfo FromUser, UserInfo ToUser);
        public delegate void SharedSessionModuleSubjectAction(SharedSessionsManager sender, ulong Identifier, long SessionID, string Subject);

        public event SharedSessionModuleListAction OnSessionsList;
        public event SharedSessionModuleSessionJoinedAction OnJoined;
        public event SharedSessionModuleSessionAction OnParted;
        public event SharedSessionModuleSessionAction OnKicked;
        public event SharedSessionModuleNotificationAction OnNotification;
        public event SharedSessionModuleMessageAction OnMessage;
        public event SharedSessionModuleUserInfoAction OnAnotherUserJoined;
        public event SharedSessionModuleUserAction OnAnotherUserKicked;
        public event SharedSessionModuleUserAction OnAnotherUserParted;
        public event SharedSessionModuleSessionInfoAction OnSessionAdded;
        public event SharedSessionModuleSessionAction OnSessionRemoved;
        public event SharedSessionModuleSessionInfoAction OnSessionUpdated;
        public event SharedSessionModuleTrackChanged OnTrackChanged;
        public event SharedSessionModuleTrackLoaded OnTrackLoaded;
        public event SharedSessionModuleSessionAction OnStreamStarted;
        public event SharedSessionModuleSessionAction OnStreamStopped;
        public event SharedSessionModuleAttributeAction OnAnotherUserAttributeAdded;
        public event SharedSessionModuleAttributeAction OnAnotherUserAttributeRemoved;
        public event SharedSessionModuleStateAction OnAnotherUserStateChanged;
        public event SharedSessionModuleTwoUsersInfoAction OnControlsHandedOver;
        public event SharedSessionModuleSessionAction OnControlsTaken;
        public event SharedSessionModuleSessionAction OnControlsLost;
        public event SharedSessionModuleSessionAction OnAcquiredControl;
        public event SharedSessionModuleSessionAction OnRelinquishedControl;
        public event SharedSessionModuleSubjectAction OnSubjectChanged;        

        /// <summary>
        /// Invokes OnSessionsList
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="Sessions">List of available sessions</param>
        protected void SessionsList(ulong Identifier, ArrayList Sessions)
        {
            // The cache is replaced before the event is raised, so handlers that call
            // GetSharedSessionData see the new list.
            m_Sessions.Clear();
            // Only the references are added, so the cache and the Sessions argument passed to
            // handlers share the same items.
            m_Sessions.AddRange(Sessions);
            if (OnSessionsList != null)
                this.OnSessionsList(this, Identifier, Sessions);
        }

        /// <summary>
        /// Invokes OnJoined
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">Joined SharedSessionID</param>
        /// <param name="Serving">True if user is serving</param>
        /// <param name="Users">List of users</param>
        /// <param name="Msgs">Session's chat history</param>
        /// <param name="Subject">Session's subject string</param>
        /// <param name="Trk">Session's current track</param>
        /// <param name="Streaming">True if session is streaming</param>
        protected void Joined(ulong Identifier, long SessionID, bool Serving, ArrayList Users,
            ChatMessage[] Msgs, string Subject, Track Trk, bool Streaming)
        {
            // State is updated before OnJoined fires, so handlers already see InSession, Serving
            // and ActiveSession for the joined session.
            this.m_InSession = true;
            this.m_Serving = Serving;
            this.m_ActiveSession = SessionID;
            if (OnJoined != null)
                this.OnJoined(this, Identifier, SessionID, Serving, Users, Msgs, Subject, Trk, Streaming);
        }

        /// <summary>
        /// Invokes OnParted
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">Parted SharedSessionID</param>
        protected void Parted(ulong Identifier, long SessionID)
        {
            // Leaving resets to the same values as before any join, with ActiveSession at -1 as
            // the property documents.
            this.m_InSession = false;
            this.m_Serving = false;
            this.m_ActiveSession = -1;
            if (OnParted != null)
                this.OnParted(this, Identifier, SessionID);
        }

        /// <summary>
        /// Invokes OnKicked
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">Parted SharedSessionID</param>
        protected void Kicked(ulong Identifier, long SessionID)
        {
            // Being kicked clears local state exactly as Parted does; only the event that is
            // raised differs.
            this.m_InSession = false;
            this.m_Serving = false;
            this.m_ActiveSession = -1;
            if (OnKicked != null)
                this.OnKicked(this, Identifier, SessionID);
        }

        /// <summary>
        /// Invokes OnNotification
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">Session of notification</param>
        /// <param name="Msg">Notification data</param>
        protected void Notification(ulong Identifier, long SessionID, ChatMessage Msg)
        {
            if (OnNotification != null)
                this.OnNotification(this, Identifier, SessionID, Msg);
        }

        /// <summary>
        /// Invokes OnMessage
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">SharedSessionID of the message</param>
        /// <param name="Msg">message</param>
        protected void Message(ulong Identifier, long SessionID, ChatMessage Msg)
        {
            if (OnMessage != null)
                this.OnMessage(this, Identifier, SessionID, Msg);
        }

        /// <summary>
        /// Invokes OnAnotherUserJoined
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">SharedSessionID of the session</param>
        /// <param name="User">Data of joined user</param>
        protected void AnotherUserJoined(ulong Identifier, long SessionID, UserInfo User)
        {
            if (OnAnotherUserJoined != null)
                this.OnAnotherUserJoined(this, Identifier, SessionID, User);
        }

        /// <summary>
        /// Invokes OnAnotherUserKicked
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">SharedSessionID of the session</param>
        /// <param name="OnlineUserID">User's id</param>
        protected void AnotherUserKicked(ulong Identifier, long SessionID, ulong OnlineUserID)
        {
            if (OnAnotherUserKicked != null)
                this.OnAnotherUserKicked(this, Identifier, SessionID, OnlineUserID);
        }

        /// <summary>
        /// Invokes OnAnotherUserParted
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">SharedSessionID of the session</param>
        /// <param name="OnlineUserID">User's id</param>
        protected void AnotherUserParted(ulong Identifier, long SessionID, ulong OnlineUserID)
        {
            if (OnAnotherUserParted != null)
                this.OnAnotherUserParted(this, Identifier, SessionID, OnlineUserID);
        }

        /// <summary>
        /// Invokes OnSessionAdded
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="Session">Description of added session</param>
        protected void SessionAdded(ulong Identifier, SharedSessionData Session)
        {
            // Nothing checks for duplicates here. If the same ID is added twice,
            // GetSharedSessionData returns the first entry with that ID.
            this.m_Sessions.Add(Session);

            if (OnSessionAdded != null)
                this.OnSessionAdded(this, Identifier, Session);
        }

        /// <summary>
        /// Invokes OnSessionUpdated
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="Session">Description of session</param>
        protected void SessionUpdated(ulong Identifier, SharedSessionData Session)
        {
            // An update for a session missing from the cache is dropped, and OnSessionUpdated is
            // not raised for it.
            SharedSessionData OldSession = GetSharedSessionData(Session.SharedSessionID);
            if (OldSession != null)
            {
                // The updated entry is removed and appended rather than replaced in place, so it
                // moves to the end of the list.
                this.m_Sessions.Remove(OldSession);                
                this.m_Sessions.Add(Session);

                if (OnSessionUpdated != null)
                    this.OnSessionUpdated(this, Identifier, Session);
            }
        }

        /// <summary>
        /// Invokes OnSessionRemoved
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">SharedSessionID of the removed session</param>
        protected void SessionRemoved(ulong Identifier, long SessionID)
        {
            // Removal of an unknown session ID is ignored, and no event fires for it.
            SharedSessionData OldSession = GetSharedSessionData(SessionID);
            if (OldSession != null)
            {
                // The event fires while the session is still cached, so handlers can still look it
                // up by ID before it is removed.
                if (OnSessionRemoved != null)
                    this.OnSessionRemoved(this, Identifier, SessionID);                                
                this.m_Sessions.Remove(OldSession);
            }
        }

        /// <summary>
        /// Invokes OnTrackChanged
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">SharedSessionID</param>
        /// <param name="TC">Type of the changed track component</param>
        /// <param name="Channel">Target channel</param>
        /// <param name="TrackComponentValue">New value of the track component</param>
        protected void TrackChanged(ulong Identifier, long SessionID, TrackComponent TC, int Channel, object TrackComponentValue)
        {
            if (OnTrackChanged != null)
                this.OnTrackChanged(this, Identifier, SessionID, TC, Channel, TrackComponentValue);
        }

        /// <summary>
        /// Invokes OnTrackLoaded
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">Loaded SharedSessionID</param>
        /// <param name="Trk">Description of loaded track</param>
        protected void TrackLoaded(ulong Identifier, long SessionID, Track Trk)
        {
            if (OnTrackLoaded != null)
                this.OnTrackLoaded(this, Identifier, SessionID, Trk);
        }

        /// <summary>
        /// Invokes OnStreamStarted
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">Current SharedSessionID</param>
        protected void StreamStarted(ulong Identifier, long SessionID)
        {
            if (OnStreamStarted != null)
                this.OnStreamStarted(this, Identifier, SessionID);
        }

        /// <summary>
        /// Invokes OnStreamStopped
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">Current SharedSessionID</param>
        protected void StreamStopped(ulong Identifier, long SessionID)
        {
            if (OnStreamStopped != null)
                this.OnStreamStopped(this, Identifier, SessionID);
        }

        /// <summary>
        /// Invokes OnAnotherUserAttributeAdded
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">SharedSessionID</param>
        /// <param name="OnlineUserID">UserID of affected user</param>
        /// <param name="attr">UserAttribute</param>
        protected void AnotherUserAttributeAdded(ulong Identifier, long SessionID, ulong OnlineUserID, UserData.UserAttribute attr)
        {
            if (OnAnotherUserAttributeAdded != null)
                this.OnAnotherUserAttributeAdded(this, Identifier, SessionID, OnlineUserID, attr);
        }

        /// <summary>
        /// Invokes OnAnotherUserAttributeRemoved
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">SharedSessionID</param>
        /// <param name="OnlineUserID">UserID of affected user</param>
        /// <param name="attr">UserAttribute</param>
        protected void AnotherUserAttributeRemoved(ulong Identifier, long SessionID, ulong OnlineUserID, UserData.UserAttribute attr)
        {
            if (OnAnotherUserAttributeRemoved != null)
                this.OnAnotherUserAttributeRemoved(this, Identifier, SessionID, OnlineUserID, attr);
        }

        /// <summary>
        /// Invokes OnAnotherUserStateChanged
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">SharedSessionID</param>
        /// <param name="OnlineUserID">UserID of affected user</param>
        /// <param name="State">New state of user</param>
        protected void AnotherUserStateChanged(ulong Identifier, long SessionID, ulong OnlineUserID, byte State)
        {
            // The byte state read from the packet is widened to int for the event signature, so it
            // always arrives in the range 0 to 255.
            if (OnAnotherUserStateChanged != null)
                this.OnAnotherUserStateChanged(this, Identifier, SessionID, OnlineUserID, State);
        }

        /// <summary>
        /// Invokes OnControlsHandedOver
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">SharedSessionID</param>
        /// <param name="FromUser">UserInfo from the committing user</param>
        /// <param name="ToUser">UserInfo from the acquiring user</param>
        protected void ControlsHandedOver(ulong Identifier, long SessionID, UserInfo FromUser, UserInfo ToUser)
        {
            if (OnControlsHandedOver != null)
                this.OnControlsHandedOver(this, Identifier, SessionID, FromUser, ToUser);
        }

        /// <summary>
        /// Invokes OnControlsTaken
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">Current SharedSessionID</param>
        protected void ControlsTaken(ulong Identifier, long SessionID)
        {
            // Taking controls marks this user as serving before listeners are told about it.
            this.m_Serving = true;
            if (OnControlsTaken != null)
                this.OnControlsTaken(this, Identifier, SessionID);
        }

        /// <summary>
        /// Invokes OnControlsLost
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">Current SharedSessionID</param>
        protected void ControlsLost(ulong Identifier, long SessionID)
        {
            // Losing controls clears the serving flag before the event fires.
            this.m_Serving = false;
            if (OnControlsLost != null)
                this.OnControlsLost(this, Identifier, SessionID);
        }

        /// <summary>
        /// Invokes OnAcquiredControl
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">Current SharedSessionID</param>
        protected void AcquiredControl(ulong Identifier, long SessionID)
        {
            // Acquiring control sets the same flag that ControlsTaken sets.
            this.m_Serving = true;
            if (OnAcquiredControl != null)
                this.OnAcquiredControl(this, Identifier, SessionID);
        }

        /// <summary>
        /// Invokes OnRelinquishedControl
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">Current SharedSessionID</param>
        protected void RelinquishedControl(ulong Identifier, long SessionID)
        {
            // Relinquishing control clears the serving flag, just as ControlsLost does.
            this.m_Serving = false;
            if (OnRelinquishedControl != null)
                this.OnRelinquishedControl(this, Identifier, SessionID);
        }

        /// <summary>
        /// Invokes OnSubjectChanged
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">Current SharedSessionID</param>
        /// <param name="Subject">New subject</param>
        protected void SubjectChanged(ulong Identifier, long SessionID, string Subject)
        {
            if (OnSubjectChanged != null)
                this.OnSubjectChanged(this, Identifier, SessionID, Subject);
        }

        /// <summary>
        /// Retrieves SharedSessionData from ArrayList
        /// </summary>
        /// <param name="SharedSessionID">SharedSessionID</param>
        /// <returns>SharedSessionData object or null</returns>
        public SharedSessionData GetSharedSessionData(long SharedSessionID)
        {
            // This is a linear scan that returns the first session with a matching ID, or null
            // when there is none, including when the cache is empty.
            foreach (SharedSessionData SSD in m_Sessions)
            {
                if (SSD.SharedSessionID == SharedSessionID)
                    return SSD;
            }
            return null;
        }
        
        #endregion

        #region Action Methods

        /// <summary>
        /// Sends a Noop message to the server
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        public void Noop(ulong Identifier)
        {
            // Noop carries only the module header and the message type, with no body.
            MPacket msg = GeneratePacket(UserMessages.Noop, Identifier);

            Owner.SendPacket(msg);
        }
     
        /// <summary>
        /// Sends a List message to the server
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        public void List(ulong Identifier)
        {
            MPacket msg = GeneratePacket(UserMessages.List, Identifier);

            Owner.SendPacket(msg);
        }

        /// <summary>
        /// Sends a Join message to the server
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">SharedSessionID to join</param>
        /// <param name="Password">Password to use.</param>
        public void Join(ulong Identifier, long SessionID, string Password)
        {
            MPacket msg = GeneratePacket(UserMessages.Join, Identifier);
            msg.Write(SessionID);

            // Null and empty passwords are treated alike: a false flag is written and no password
            // string follows.
            if ((Password != null) && (Password != ""))
            {
                // The flag tells the server whether a password string follows, so the reader knows
                // whether to read one.
                msg.Write(true);
                msg.Write(Password);
            }
            else
                msg.Write(false);

            Owner.SendPacket(msg);
        }

        /// <summary>
        /// Sends a Part message to the server
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">SharedSessionID to part</param>
        public void Part(ulong Identifier, long SessionID)
        {
            MPacket msg = GeneratePacket(UserMessages.Part, Identifier);
            msg.Write(SessionID);

            Owner.SendPacket(msg);
        }

        /// <summary>
        /// Sends a Message message to the server
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">SharedSessionID of the message</param>
        /// <param name="Msg">Message to send</param>
        public void SendMessage(ulong Identifier, long SessionID, ChatMessage Msg)
        {
            MPacket msg = GeneratePacket(UserMessages.SendMessage, Identifier);
            msg.Write(SessionID);
            msg.Write(Msg);

            Owner.SendPacket(msg);
        }

        /// <summary>
        /// Sends a Set Rate
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">Current SharedSessionID</param>
        /// <param name="TrackRate">New track rate</param>
        public void SendRate(ulong Identifier, long SessionID, int TrackRate)
        {
            MPacket msg = GeneratePacket(UserMessages.RateTrack, Identifier);
            msg.Write(SessionID);
            msg.Write(TrackRate);

            Owner.SendPacket(msg);
        }

        /// <summary>
        /// Sends Create Session message
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionName">Name of the new session</param>
        /// <param name="Password">Password for the session</param>
        public void CreateSession(ulong Identifier, string SessionName, string Password)
        {
            MPacket msg = GeneratePacket(UserMessages.Create, Identifier);
            msg.Write(SessionName);

            // The layout is session name, then a flag, then the password only if the flag is true.
            // This is the same password scheme Join uses.
            if ((Password != null) && (Password != ""))
            {
                msg.Write(true);
                msg.Write(Password);
            }
            else
                msg.Write(false);

            Owner.SendPacket(msg);
        }

        /// <summary>
        /// Sends Create AISession message
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionName">Name of the new session</param>
        /// <param name="Password">Password for the session</param>
        public void CreateAISession(ulong Identifier, string SessionName, string Password)
        {
            // This uses the same field layout as CreateSession. Only the message type differs.
            MPacket msg = GeneratePacket(UserMessages.CreateAI, Identifier);
            msg.Write(SessionName);

            if ((Password != null) && (Password != ""))
            {
                msg.Write(true);
                msg.Write(Password);
            }
            else
                msg.Write(false);

            Owner.SendPacket(msg);
        }

        /// <summary>
        /// Sends a SendTrack message to the server
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">SharedSessionID to load track to</param>
        /// <param name="Trk">Track</param>
        public void SendTrack(ulong Identifier, long SessionID, Track Trk)
        {
            MPacket msg = GeneratePacket(UserMessages.TrackLoad, Identifier);
            msg.Write(SessionID);
            // The track serializes itself directly after the session ID, in the form
            // Track.CreateFromPacket reads back.
            Trk.ToPacket(msg);

            Owner.SendPacket(msg);
        }

        /// <summary>
        /// Sends a change action
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">Active SharedSessionID</param>
        /// <param name="Val">Track Component Value</param>
        /// <param name="TC">Type of track component that changed</param>
        /// <param name="Channel">Target channel</param>
        public void SendTrackChange(ulong Identifier, long SessionID, object Val, TrackComponent TC, int Channel)
        {
            MPacket msg = GeneratePacket(UserMessages.TrackChange, Identifier);
            msg.Write(SessionID);
            // The order is session, component, channel, then value, which matches the read order
            // in HandleTrackChanged.
            msg.Write(TC);
            msg.Write(Channel);

            // Arrays are prefixed with their element count so the receiver knows how many values
            // to read. Scalar values are written with no prefix.
            if (Val is Array)
                msg.Write(((Array)Val).Length);

            msg.Write(Val);

            Owner.SendPacket(msg);
        }

        /// <summary>
        /// Sends a StartStream message
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">Active SharedSessionID</param>
        public void StartStream(ulong Identifier, long SessionID)
        {
            MPacket msg = GeneratePacket(UserMessages.StartStream, Identifier);
            msg.Write(SessionID);

            Owner.SendPacket(msg);
        }

        /// <summary>
        /// Sends a SetSubject message
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">Active SharedSessionID</param>
        /// <param name="Subject">Subject string</param>
        public void SendSetSubject(ulong Identifier, long SessionID, string Subject)
        {
            MPacket msg = GeneratePacket(UserMessages.SetSubject, Identifier);
            msg.Write(SessionID);
            msg.Write(Subject);

            Owner.SendPacket(msg);
        }

        /// <summary>
        /// Send a StopStream message
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">Active SharedSessionID</param>
        public void StopStream(ulong Identifier, long SessionID)
        {
            MPacket msg = GeneratePacket(UserMessages.StopStream, Identifier);
            msg.Write(SessionID);

            Owner.SendPacket(msg);
        }

        /// <summary>
        /// Send a State change
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">Active SharedSessionID</param>
        /// <param name="State">New state</param>
        public void SendState(ulong Identifier, long SessionID, byte State)
        {
            MPacket msg = GeneratePacket(UserMessages.ChangeState, Identifier);
            msg.Write(SessionID);
            msg.Write(State);

            Owner.SendPacket(msg);
        }

        /// <summary>
        /// Send a ChangeAttribute message
        /// </summary>
        /// <param name="SessionID">Active SharedSessionID</param>
        /// <param name="Attribute">UserAttribute</param>
        /// <param name="Val">Value</param>
        /// <param name="IsSet">True if attribute is added, otherwise false (attribute removed).</param>
        public void SendChangeAttribute(ulong Identifier, long SessionID, UserData.UserAttribute Attribute, object Val, bool IsSet)
        {
            // A null value is replaced with a zero byte so there is always something to write into
            // the packet.
            if(Val == null)
                Val = (byte)0;

            MPacket msg = GeneratePacket(UserMessages.ChangeAttribute, Identifier);
            msg.Write(SessionID);
            // The fields are written as attribute, then value, then the set or removed flag. The
            // IsSet flag comes last.
            msg.Write(Attribute);
            msg.Write(Val);
            msg.Write(IsSet);

            Owner.SendPacket(msg);

        }

        /// <summary>
        /// Send a HandOverControls message
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">Active SharedSessionID</param>
        /// <param name="ToUserID">UserID of the acquiring user</param>
        public void SendHandOverControls(ulong Identifier, long SessionID, ulong ToUserID)
        {
            MPacket msg = GeneratePacket(UserMessages.HandOverControls, Identifier);
            msg.Write(SessionID);
            msg.Write(ToUserID);

            Owner.SendPacket(msg);
        }

        /// <summary>
        /// Send a TakeControls message
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">Active SharedSessionID</param>
        public void SendTakeControls(ulong Identifier, long SessionID)
        {
            MPacket msg = GeneratePacket(UserMessages.TakeControls, Identifier);
            msg.Write(SessionID);

            Owner.SendPacket(msg);
        }

        /// <summary>
        /// Send a Kick message
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="SessionID">Active SharedSessionID</param>
        /// <param name="KickedUserID">UserID of the kicked user</param>
        public void SendKick(ulong Identifier, long SessionID, ulong KickedUserID)
        {
            MPacket msg = GeneratePacket(UserMessages.KickUser, Identifier);
            msg.Write(SessionID);
            msg.Write(KickedUserID);

            Owner.SendPacket(msg);
        }
        
        #endregion

        /// <summary>
        /// Creates the instance
        /// </summary>
        /// <param name="owner">Network that owns this instance.</param>
        public SharedSessionsManager(ModuleOwner owner)
            : base(owner, SharedSessions.ModuleID)
        {
            // The session cache starts empty and is only filled by SessionsList and SessionAdded.
            this.m_Sessions = new ArrayList();
        }
                
        /// <summary>
        /// Generates a packet with the appropriate header
        /// </summary>
        /// <param name="Type">Packet type</param>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <returns>MPacket with the appropriate header data</returns>
        protected MPacket GeneratePacket(UserMessages Type, ulong Identifier)
        {
            // Identifier is not written into the packet; only the message type follows the base
            // header.
            MPacket packet = GeneratePacket();
            packet.Write(Type);            
            return packet;
        }

        /// <summary>
        /// Parses a packet from the User Manager
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        protected override void HandleUserPacket(ulong Identifier, MPacket packet)
        {
            // msg stays MessageUnknown when the type cannot be read, so it falls through to the default
            // branch below.
            UserMessages msg = UserMessages.MessageUnknown;
            try
            {
                // The message type is the first field after the module header, and every handler
                // below reads from the position just after it.
                msg = (UserMessages)packet.Read(typeof(UserMessages));
            }
            catch (Exception x)
            {
                // A failed type read is reported here, and the default case reports again for
                // MessageUnknown, so one bad packet produces two Error calls.
                Debug.WriteLine(x.Message);
                Error(Identifier, "HandleUserPacket", x.Message);
            }

            // Each case hands the same packet on to a handler that reads the rest of the fields in
            // the order the server wrote them.
            switch (msg)
            {
                case UserMessages.AnotherUserJoined:
                    HandleAnotherUserJoined(Identifier, packet);
                    break;
                case UserMessages.AnotherUserKicked:
                    HandleAnotherUserKicked(Identifier, packet);
                    break;
                case UserMessages.AnotherUserParted:
                    HandleAnotherUserParted(Identifier, packet);
                    break;
                case UserMessages.SessionAdded:
                    HandleSessionAdded(Identifier, packet);
                    break;
                case UserMessages.SessionRemoved:
                    HandleSessionRemoved(Identifier, packet);
                    break;
                case UserMessages.SessionUpdated:
                    HandleSessionUpdated(Identifier, packet);
                    break;
                case UserMessages.ControlsTaken:
                    HandleControlsTaken(Identifier, packet);
                    break;
                case UserMessages.ControlsLost:
                    HandleControlsLost(Identifier, packet);
                    break;
                case UserMessages.SessionsList:
                    HandleSessionsList(Identifier, packet);
                    break;
                case UserMessages.Joined:
                    HandleJoined(Identifier, packet);
                    break;
                case UserMessages.Parted:
                    HandleParted(Identifier, packet);
                    break;
                case UserMessages.Kicked:
                    HandleKicked(Identifier, packet);
                    break;
                case UserMessages.Message:
                    HandleMessage(Identifier, packet);
                    break;
                case UserMessages.Notification:
                    HandleNotification(Identifier, packet);
                    break;
                case UserMessages.Error:
                    HandleError(Identifier, packet);
                    break;
                case UserMessages.TrackChanged:
                    HandleTrackChanged(Identifier, packet);
                    break;
                case UserMessages.TrackLoaded:
                    HandleTrackLoaded(Identifier, packet);
                    break;
                case UserMessages.StreamStarted:
                    HandleStreamStarted(Identifier, packet);
                    break;
                case UserMessages.StreamStopped:
                    HandleStreamStopped(Identifier, packet);
                    break;
                case UserMessages.AnotherUserAttributeAdded:
                    HandleAnotherUserAttributeAdded(Identifier, packet);
                    break;
                case UserMessages.AnotherUserAttributeRemoved:
                    HandleAnotherUserAttributeRemoved(Identifier, packet);
                    break;
                case UserMessages.AnotherUserStateChanged:
                    HandleAnotherUserStateChanged(Identifier, packet);
                    break;
                case UserMessages.ControlsHandedOver:
                    HandleControlsHandedOver(Identifier, packet);
                    break;
                case UserMessages.AcquiredControl:
                    HandleAcquiredControl(Identifier, packet);
                    break;
                case UserMessages.RelinquishedControl:
                    HandleRelinquishedControl(Identifier, packet);
                    break;
                case UserMessages.Subject:
                    HandleSubject(Identifier, packet);
                    break;
                // This branch takes both unknown message types and the MessageUnknown left by a failed
                // type read.
                default:
                    Debug.WriteLine("Invalid User Manager Message: " + msg);
                    Error(Identifier, "HandleUserPacket", "Invalid User Manager Message: " + msg);
                    break;
            }
        }

        /// <summary>
        /// Parses a packet from the Servive Maanger
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        protected override void HandleServicePacket(ulong Identifier, MPacket packet)
        {

        }
        
        /// <summary>
        /// Receives a Error message from the server
        /// And invokes appropriate event</summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet ro parse</param>
        private void HandleError(ulong Identifier, MPacket packet)
        {
            try
            {
                // The server's error text is passed on unchanged. If it cannot be read, a generic
                // message is reported instead.
                string error = packet.ReadString();
                Error(Identifier, "HandleError", error);
            }
            catch (Exception)
            {
                Error(Identifier, "HandleError", "Invalid Packet structure.");
            }
        }

        /// <summary>
        /// Receives a SessionsList message from the server
        /// And invokes appropriate event
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        private void HandleSessionsList(ulong Identifier, MPacket packet)
        {
            int count;
            ArrayList Sessions;
            try
            {
                count = packet.ReadInt();
                // A negative count throws here. A count of zero gives an empty list, which then
                // clears the cached sessions.
                Sessions = new ArrayList(count);
                for (int i = 0; i < count; i++)
                {
                    Sessions.Add((SharedSessionData)packet.Read(typeof(SharedSessionData)));
                }
            }
            catch (Exception)
            {
                Error(Identifier, "HandleSessionsList", "Invalid Packet structure.");
                return;
            }
            SessionsList(Identifier, Sessions);
        }

        /// <summary>
        /// Receives a Joined message from the server and invokes appropriate event
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        private void HandleJoined(ulong Identifier, MPacket packet)
        {
            int count, MsgCount;
            long SessionID;
            bool Serving;
            string subject;
            ArrayList Users;
            bool Streaming;
            Track Trk;
            ChatMessage[] Msgs;

            // The read order here is the Joined wire layout: session ID, serving flag, user count
            // and users, track, message count and messages, streaming flag, subject.
            try
            {
                SessionID = packet.ReadLong();
                Serving = packet.ReadBool();
                count = packet.ReadInt();
                // A negative count makes the ArrayList constructor throw, and that is reported as
                // an invalid packet.
                Users = new ArrayList(count);
                for (int i = 0; i < count; i++)
                {
                    Users.Add((UserInfo)packet.Read(typeof(UserInfo)));
                }

                Trk = Track.CreateFromPacket(packet);

                MsgCount = packet.ReadInt();
                // A negative MsgCount throws when the array is created, and the catch turns that
                // into an error. A count of zero gives an empty history array, not null.
                Msgs = new ChatMessage[MsgCount];
                for (int i = 0; i < MsgCount; i++)
                {
                    Msgs[i] = (ChatMessage)packet.Read(typeof(ChatMessage));
                }

                Streaming = packet.ReadBool();
                subject = packet.ReadString();
            }
            catch (Exception)
            {
                Error(Identifier, "HandleJoined", "Invalid Packet structure.");
                return;
            }
            Joined(Identifier, SessionID, Serving, Users, Msgs, subject, Trk, Streaming);
        }

        /// <summary>
        /// Receives a Parted message from the server and invokes appropriate event
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        private void HandleParted(ulong Identifier, MPacket packet)
        {
            long SessionID;

            try
            {
                SessionID = packet.ReadLong();
            }
            catch (Exception)
            {
                Error(Identifier, "HandleParted", "Invalid Packet structure.");
                return;
            }
            Parted(Identifier, SessionID);
        }

        /// <summary>
        /// Receives a Kicked message from the server and invokes appropriate event
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        private void HandleKicked(ulong Identifier, MPacket packet)
        {
            long SessionID;

            try
            {
                SessionID = packet.ReadLong();
            }
            catch (Exception)
            {
                Error(Identifier, "HandleKicked", "Invalid Packet structure.");
                return;
            }
            Kicked(Identifier, SessionID);
        }

        /// <summary>
        /// Receives a Notification message from the server and invokes appropriate event
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        private void HandleNotification(ulong Identifier, MPacket packet)
        {
            long SessionID;
            ChatMessage msg;

            try
            {
                SessionID = packet.ReadLong();
                msg = (ChatMessage)packet.Read(typeof(ChatMessage));
            }
            catch (Exception)
            {
                Error(Identifier, "HandleNotification", "Invalid Packet structure.");
                return;
            }
            Notification(Identifier, SessionID, msg);
        }

        /// <summary>
        /// Receives a Message message from the server and invokes appropriate event
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        private void HandleMessage(ulong Identifier, MPacket packet)
        {
            long SessionID;
            ulong OptionalUserID;
            ChatMessage msg;

            try
            {
                SessionID = packet.ReadLong();
                // This ID has to be read even though it is not passed on, because it sits in front
                // of the ChatMessage on the wire.
                OptionalUserID = packet.ReadUlong();
                msg = (ChatMessage)packet.Read(typeof(ChatMessage));
            }
            catch (Exception)
            {
                Error(Identifier, "HandleMessage", "Invalid Packet structure.");
                return;
            }
            Message(Identifier, SessionID, msg);
        }

        /// <summary>
        /// Receives a AnotherUserJoined message from the server and invokes appropriate event
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        private void HandleAnotherUserJoined(ulong Identifier, MPacket packet)
        {
            long SessionID;
            UserInfo uinfo;

            try
            {
                SessionID = packet.ReadLong();
                uinfo = (UserInfo)packet.Read(typeof(UserInfo));
            }
            catch (Exception)
            {
                Error(Identifier, "HandleAnotherUserJoined", "Invalid Packet structure.");
                return;
            }
            AnotherUserJoined(Identifier, SessionID, uinfo);
        }

        /// <summary>
        /// Receives a AnotherUserKicked message from the server and invokes appropriate event
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        private void HandleAnotherUserKicked(ulong Identifier, MPacket packet)
        {
            long SessionID;
            ulong userid;

            try
            {
                SessionID = packet.ReadLong();
                userid = packet.ReadUlong();
            }
            catch (Exception)
            {
                Error(Identifier, "HandleAnotherUserKicked", "Invalid Packet structure.");
                return;
            }
            AnotherUserKicked(Identifier, SessionID, userid);
        }

        /// <summary>
        /// Receives a AnotherUserParted message from the server and invokes appropriate event
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        private void HandleAnotherUserParted(ulong Identifier, MPacket packet)
        {
            long SessionID;
            ulong userid;

            try
            {
                SessionID = packet.ReadLong();
                userid = packet.ReadUlong();
            }
            catch (Exception)
            {
                Error(Identifier, "HandleAnotherUserParted", "Invalid Packet structure.");
                return;
            }
            AnotherUserParted(Identifier, SessionID, userid);
        }

        /// <summary>
        /// Receives a SessionAdded message from the server and invokes appropriate event
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        private void HandleSessionAdded(ulong Identifier, MPacket packet)
        {
            SharedSessionData Data;
            
            try
            {
                // The session description is read as a single SharedSessionData object, with no
                // session ID in front of it.
                Data = (SharedSessionData)packet.Read(typeof(SharedSessionData));
            }
            catch (Exception)
            {
                Error(Identifier, "HandleSessionAdded", "Invalid Packet structure.");
                return;
            }

            SessionAdded(Identifier, Data);
        }

        /// <summary>
        /// Receives a SessionRemoved message from the server and invokes appropriate event
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        private void HandleSessionRemoved(ulong Identifier, MPacket packet)
        {
            long SessionID;

            try
            {
                SessionID = packet.ReadLong();
            }
            catch (Exception)
            {
                Error(Identifier, "HandleSessionRemoved", "Invalid Packet structure.");
                return;
            }

            SessionRemoved(Identifier, SessionID);
        }

        /// <summary>
        /// Receives a SessionUpdated message from the server and invokes appropriate event
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        private void HandleSessionUpdated(ulong Identifier, MPacket packet)
        {
            SharedSessionData Data;

            try
            {
                // The session is matched against the cache later through the SharedSessionID
                // inside this object.
                Data = (SharedSessionData)packet.Read(typeof(SharedSessionData));
            }
            catch (Exception)
            {
                Error(Identifier, "HandleSessionUpdated", "Invalid Packet structure.");
                return;
            }

            SessionUpdated(Identifier, Data);
        }

        /// <summary>
        /// Receives a TrackChanged message from the server and invokes appropriate event
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        private void HandleTrackChanged(ulong Identifier, MPacket packet)
        {
            long SessionID;
            TrackComponent TC;
            int Channel;

            object val;

            try
            {
                SessionID = packet.ReadLong();
                TC = (TrackComponent)packet.Read(typeof(TrackComponent));
                Channel = packet.ReadInt();

                // TrackComponent decides the wire type of the value: a single double, a
                // length-prefixed double array, or a bool.
                switch (TC)
                {
                    case TrackComponent.BaseFrequency:
                    case TrackComponent.BaseFrequency_Change:
                    case TrackComponent.TOn:
                    case TrackComponent.TOff:
                    case TrackComponent.TAtt:
                    case TrackComponent.TOffset:
                    case TrackComponent.Volume:
                    case TrackComponent.Volume_Change:
                    case TrackComponent.BaseFrequencyModulation_ModulationDepth:
                    case TrackComponent.BaseFrequencyModulation_ModulationDepth_Change:
                    case TrackComponent.BaseFrequencyModulation_ModulationFrequency:
                    case TrackComponent.BaseFrequencyModulation_ModulationFrequency_Change:
                    case TrackComponent.BaseFrequencyModulation_PhaseShift:
                    case TrackComponent.PrimaryAmplitudeModulation_ModulationDepth:
                    case TrackComponent.PrimaryAmplitudeModulation_ModulationDepth_Change:
                    case TrackComponent.PrimaryAmplitudeModulation_ModulationFrequency:
                    case TrackComponent.PrimaryAmplitudeModulation_ModulationFrequency_Change:
                    case TrackComponent.PrimaryAmplitudeModulation_PhaseShift:
                    case TrackComponent.SecondaryAmplitudeModulation_ModulationDepth:
                    case TrackComponent.SecondaryAmplitudeModulation_ModulationDepth_Change:
                    case TrackComponent.SecondaryAmplitudeModulation_ModulationFrequency:
                    case TrackComponent.SecondaryAmplitudeModulation_ModulationFrequency_Change:
                    case TrackComponent.SecondaryAmplitudeModulation_PhaseShift:
                        val = (double)packet.Read(typeof(double));
                        break;
                    case TrackComponent.BaseFrequency_Pattern:
                    case TrackComponent.BaseFrequencyModulation_Pattern:
                    case TrackComponent.PrimaryAmplitudeModulation_Pattern:
                    case TrackComponent.SecondaryAmplitudeModulation_Pattern:
                        // The array length comes first, matching the int that SendTrackChange
                        // writes before an array value.
                        int mlen = (int)packet.Read(typeof(int));
                        val = (double[])packet.Read(typeof(double), mlen);
                        break;                    
                    case TrackComponent.BaseFrequencyModulation_Active:
                    case TrackComponent.PrimaryAmplitudeModulation_Active:
                    case TrackComponent.SecondaryAmplitudeModulation_Active:
                        val = (bool)packet.Read(typeof(bool));
                        break;
                    // A component outside these lists throws. The catch below reports that as an
                    // invalid packet, and no event is raised.
                    default:
                        throw new Exception("Invalid TrackComponent");
                }
            }
            catch (Exception)
            {
                Error(Identifier, "HandleTrackChanged", "Invalid Packet structure.");
                return;
            }

            TrackChanged(Identifier, SessionID, TC, Channel, val);
        }

        /// <summary>
        /// Receives a TrackLoaded message from the server and invokes appropriate event
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        private void HandleTrackLoaded(ulong Identifier, MPacket packet)
        {
            long SessionID;
            Track Trk;

            try
            {
                SessionID = packet.ReadLong();
                // The track is rebuilt with the same reader that HandleJoined uses for the
                // session's current track.
                Trk = Track.CreateFromPacket(packet);
            }
            catch (Exception)
            {
                Error(Identifier, "HandleTrackLoaded", "Invalid Packet structure.");
                return;
            }

            TrackLoaded(Identifier, SessionID, Trk);
        }

        /// <summary>
        /// Receives a StreamStarted message from the server and invokes appropriate event
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        private void HandleStreamStarted(ulong Identifier, MPacket packet)
        {
            long SessionID;
            try
            {
                SessionID = packet.ReadLong();
            }
            catch (Exception)
            {
                Error(Identifier, "HandleStreamStarted", "Invalid Packet structure.");
                return;
            }

            StreamStarted(Identifier, SessionID);
        }

        /// <summary>
        /// Receives a StreamStopped message from the server and invokes appropriate event
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        private void HandleStreamStopped(ulong Identifier, MPacket packet)
        {
            long SessionID;
            try
            {
                SessionID = packet.ReadLong();
            }
            catch (Exception)
            {
                Error(Identifier, "HandleStreamStopped", "Invalid Packet structure.");
                return;
            }

            StreamStopped(Identifier, SessionID);
        }

        /// <summary>
        /// Receives a AnotherUserAttributeAdded message from the server and invokes appropriate event
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        private void HandleAnotherUserAttributeAdded(ulong Identifier, MPacket packet)
        {
            long SessionID;
            ulong userid;

            // Attribute events carry only the attribute and no value, unlike what
            // SendChangeAttribute sends.
            UserData.UserAttribute attr;
            try
            {
                SessionID = packet.ReadLong();
                userid = packet.ReadUlong();
                attr = (UserData.UserAttribute)packet.Read(typeof(UserData.UserAttribute));
            }
            catch (Exception)
            {
                Error(Identifier, "HandleAnotherUserAttributeAdded", "Invalid Packet structure.");
                return;
            }

            AnotherUserAttributeAdded(Identifier, SessionID, userid, attr);
        }


        /// <summary>
        /// Receives a AnotherUserAttributeRemoved message from the server and invokes appropriate event
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        private void HandleAnotherUserAttributeRemoved(ulong Identifier, MPacket packet)
        {
            long SessionID;
            ulong userid;

            UserData.UserAttribute attr;
            try
            {
                SessionID = packet.ReadLong();
                userid = packet.ReadUlong();
                attr = (UserData.UserAttribute)packet.Read(typeof(UserData.UserAttribute));
            }
            catch (Exception)
            {
                Error(Identifier, "HandleAnotherUserAttributeRemoved", "Invalid Packet structure.");
                return;
            }

            AnotherUserAttributeRemoved(Identifier, SessionID, userid, attr);
        }

        /// <summary>
        /// Receives a AnotherUserStateChanged message from the server and invokes appropriate event
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        private void HandleAnotherUserStateChanged(ulong Identifier, MPacket packet)
        {
            long SessionID;
            ulong userid;
            byte State;

            try
            {
                SessionID = packet.ReadLong();
                userid = packet.ReadUlong();
                // The state is a single byte on the wire.
                State = packet.ReadByte();
            }
            catch (Exception)
            {
                Error(Identifier, "HandleAnotherUserStateChanged", "Invalid Packet structure.");
                return;
            }

            AnotherUserStateChanged(Identifier, SessionID, userid, State);
        }

        /// <summary>
        /// Receives a ControlsHandedOver message from the server and invokes appropriate event
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        private void HandleControlsHandedOver(ulong Identifier, MPacket packet)
        {
            long SessionID;
            UserInfo FromUser, ToUser;

            try
            {
                SessionID = packet.ReadLong();
                // The user handing over control is read before the user receiving it, and they are
                // passed to the event in that order.
                FromUser = (UserInfo)packet.Read(typeof(UserInfo));
                ToUser = (UserInfo)packet.Read(typeof(UserInfo));
            }
            catch (Exception)
            {
                Error(Identifier, "HandleControlsHandedOver", "Invalid Packet structure.");
                return;
            }

            ControlsHandedOver(Identifier, SessionID, FromUser, ToUser);
        }

        /// <summary>
        /// Receives a ControlsTaken message from the server and invokes appropriate event
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        private void HandleControlsTaken(ulong Identifier, MPacket packet)
        {
            long SessionID;
            try
            {
                SessionID = packet.ReadLong();
            }
            catch (Exception)
            {
                Error(Identifier, "HandleControlsTaken", "Invalid Packet structure.");
                return;
            }

            ControlsTaken(Identifier, SessionID);
        }

        /// <summary>
        /// Receives a ControlsLost message from the server and invokes appropriate event
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        private void HandleControlsLost(ulong Identifier, MPacket packet)
        {
            long SessionID;
            try
            {
                SessionID = packet.ReadLong();
            }
            catch (Exception)
            {
                Error(Identifier, "HandleControlsLost", "Invalid Packet structure.");
                return;
            }

            ControlsLost(Identifier, SessionID);
        }

        /// <summary>
        /// Receives a AcquiredControl message from the server and invokes appropriate event
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        private void HandleAcquiredControl(ulong Identifier, MPacket packet)
        {
            long SessionID;
            try
            {
                SessionID = packet.ReadLong();
            }
            catch (Exception)
            {
                Error(Identifier, "HandleAcquiredControl", "Invalid Packet structure.");
                return;
            }

            AcquiredControl(Identifier, SessionID);
        }

        /// <summary>
        /// Receives a RelinquishedControl message from the server and invokes appropriate event
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        private void HandleRelinquishedControl(ulong Identifier, MPacket packet)
        {
            long SessionID;
            try
            {
                SessionID = packet.ReadLong();
            }
            catch (Exception)
            {
                Error(Identifier, "HandleRelinquishedControl", "Invalid Packet structure.");
                return;
            }

            RelinquishedControl(Identifier, SessionID);
        }

        /// <summary>
        /// Receives a Subject message from the server and invokes appropriate event
        /// </summary>
        /// <param name="Identifier">User's OS Identifier</param>
        /// <param name="packet">Packet to parse</param>
        private void HandleSubject(ulong Identifier, MPacket packet)
        {
            long SessionID;
            string subject;
            try
            {
                SessionID = packet.ReadLong();
                subject = packet.ReadString();
            }
            catch (Exception)
            {
                Error(Identifier, "HandleSubject", "Invalid Packet structure.");
                return;
            }

            SubjectChanged(Identifier, SessionID, subject);
        }        

        #region Properties

        /// <summary>
        /// Gets whether the user is in a Session
        /// </summary>
        public bool InSession
        {
            get 
            {
                return m_InSession;
            }
        }

        /// <summary>
        /// Gets whether the user is serving lead in the current session
        /// </summary>
        public bool Serving
        {
            get 
            {
                return m_Serving;
            }
        }

        /// <summary>
        /// Gets ActiveSession
        /// Returns -1 if not in a session
        /// </summary>
        public long ActiveSession
        {
            get
            {
                return m_ActiveSession;
            }
        }
        #endregion

        /// <summary>
        /// Returns a bool indicating if this OnlineUserID is the current user.
        /// </summary>
        /// <param name="OnlineUserID">The OnlneUserID to test.</param>
        /// <returns>bool indicating whether the OnlineUserID is current</returns>
        public bool IsMe(ulong OnlineUserID)
        {
            // Whether an ID belongs to the current user is decided by the owning network, not by
            // this module.
            return Owner.IsMe(OnlineUserID);
        }
    }
}
