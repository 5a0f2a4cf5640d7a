/*
 * Builds the audio signal generator, the session manager, the network support and the main window,
 * and wires their events to each other. The constructor creates them in a fixed order: folders,
 * configuration, generator, session manager, network support, then the main window, whose Load
 * handler opens the manual-control and session-manager windows. Network events arrive off the
 * window thread and are re-posted through PostToWindow before they touch the generator, the
 * session manager or any form. Local generator events and manual-control edits go the other way
 * and are sent to the active shared session, but only while this instance is in a session and
 * serving it. Open shared-session and chat-room windows are tracked in two lists, unhooked when
 * they close, and all closed when the connection drops; disposing the main window disposes the app
 * and ends the message loop.
 */
using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Resources;
using SolvoTra.SignalGenerator.Exporters;
using SolvoTra.Forms;
using SolvoTra.Network;
using SolvoTra.Network.Forms;
using SolvoTra.Network.Modules;
using SolvoTra.Protocol;
using SolvoTra.SignalGenerator;
using SolvoTra.SignalGenerator.WaveLib;
using SolvoTra.Settings.Forms;

namespace SolvoTra
{
	/// <summary>
	/// This class handles elements of the application.
	/// </summary>
	public class MainApp : IDisposable
	{	
        #region Members
        //---Private---
        SolvoTra.Settings.Configuration m_Configuration;
        /// <summary>
        /// Built from the configured wave format and device; the session manager and every network
        /// handler that changes sound settings act on this one instance.
        /// </summary>
        SignalGenerator.SignalGenerator m_SigGen = null;
        /// <summary>
        /// Wraps m_SigGen; it loads sessions and tracks into the generator for menu, file and
        /// network requests alike.
        /// </summary>
        SignalGenerator.SessionManager m_SessionManager = null;
        /// <summary>
        /// Stays null until SetNetSupport runs, which is why the generator handlers check it for
        /// null before use.
        /// </summary>
        NetSupport m_NetSupport = null;

        /// <summary>
        /// Hosts every child window through AddForm, and its window thread is the one PostToWindow
        /// posts network events to.
        /// </summary>
        MainForm m_MainForm;
        Forms.ManualControlForm m_ManualControlForm = null;
        Forms.SessionManagerForm m_SessionManagerForm = null;
        Forms.DebugForm m_DebugForm = null;
        /// <summary>
        /// Holds the open ChatRoomForm instances; an entry is added when a room is joined and
        /// removed by newCR_Closed_Disposed.
        /// </summary>
        ArrayList m_ChatRoomForms;
        /// <summary>
        /// Holds the open SharedSessionForm instances; an entry is added when a shared session is
        /// joined and removed by newSF_Closed_Disposed.
        /// </summary>
        ArrayList m_SessionForms;
        #endregion

        #region Access
        /// <summary>
        /// These accessors let windows that are handed this instance, such as the manual-control
        /// and session-manager windows, reach the shared generator, session manager, network
        /// support and configuration.
        /// </summary>
        public SolvoTra.SignalGenerator.SignalGenerator SigGen { get { return m_SigGen; } }
        public SolvoTra.SignalGenerator.SessionManager SessionMgr { get { return m_SessionManager; } }
        public NetSupport NetSup { get { return m_NetSupport; } }
        public SolvoTra.Settings.Configuration Config { get { return m_Configuration; } }        
        #endregion

        #region Creation

        /// <summary>
        /// Each step relies on the previous ones: the wave format comes from the configuration, the
        /// session manager and network support need the generator and the configuration, and the
        /// main window comes last so its Load handler finds everything built.
        /// </summary>
        public MainApp()
        {
            
            m_ChatRoomForms = new ArrayList();
            m_SessionForms = new ArrayList();

            // The folders sit next to the executable and must exist before any session, import or
            // export uses them.
            CreateDirectories();
            SetConfig();
            SetSigGen();
            SetSessionManager();
            SetNetSupport();
            SetMainForm();
        }

        private void CreateDirectories()
        {
            // Each folder path is the executable's directory plus a fixed subfolder name, and a
            // folder is created only when it is missing.
            if (!System.IO.Directory.Exists(Path.GetDirectoryName(Application.ExecutablePath) + "\\Sessions"))
            {
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(Application.ExecutablePath) + "\\Sessions");
            }
            if (!System.IO.Directory.Exists(Path.GetDirectoryName(Application.ExecutablePath) + "\\Imports"))
            {
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(Application.ExecutablePath) + "\\Imports");
            }
            if (!System.IO.Directory.Exists(Path.GetDirectoryName(Application.ExecutablePath) + "\\Exports"))
            {
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(Application.ExecutablePath) + "\\Exports");
            }
        }

        private void SetConfig()
        {
            m_Configuration = new SolvoTra.Settings.Configuration(true);
        }

        private void SetSigGen()
        {
            // Sample rate, bits per sample and channel count all come from the configuration
            // loaded just before.
            WaveFormat fmt = new WaveFormat(m_Configuration.SampleRate,m_Configuration.BitPerSample,m_Configuration.Channels);

            m_SigGen = new SignalGenerator.SignalGenerator(fmt, m_Configuration.Device);
            // Start and stop share one handler, which tells the two apart by reading IsStreaming.
            m_SigGen.SoundStreamStarted += new SolvoTra.SignalGenerator.StreamEvent(SigGen_SoundStreamStartedStopped);
            m_SigGen.SoundStreamStopped += new SolvoTra.SignalGenerator.StreamEvent(SigGen_SoundStreamStartedStopped);
            m_SigGen.OnTrackLoaded += new SolvoTra.SignalGenerator.SignalGenerator.TrackLoadedDlg(SigGen_OnTrackLoaded);
            m_SigGen.OnNewExporter += new SolvoTra.SignalGenerator.SignalGenerator.NewExporterDlg(SigGen_OnNewExporter);
            // The reset runs only after the handlers are attached, so any events it raises reach
            // them; at this point m_NetSupport is still null, which the handlers allow for.
            m_SigGen.ResetToDefault();
        }

        private void SetSessionManager()
        {
            // The session manager is given the same generator that playback uses, so anything it
            // loads goes straight to the sound output.
            m_SessionManager = new SolvoTra.SignalGenerator.SessionManager(m_SigGen);
        }

        private void SetNetSupport()
        {
            // Handlers for the connection and for its session, sessions-database, version and chat
            // modules are all attached here, before any connection is made through the menu.
            m_NetSupport = new NetSupport(m_Configuration);
            m_NetSupport.OnFormCreated += new SolvoTra.Network.NetSupport.NetSupportFormAction(m_NetSupport_OnFormCreated);
            m_NetSupport.OnConnected += new SolvoTra.Network.NetSupport.NetSupportAction(m_NetSupport_OnConnected);    
            m_NetSupport.OnDisconnected+=new SolvoTra.Network.NetSupport.NetSupportDisconnection(m_NetSupport_OnDisconnected);
            m_NetSupport.OnError += new SolvoTra.Network.NetSupport.NetSupportExplainedAction(m_NetSupport_OnError);
            m_NetSupport.OnRequireToRegister += new SolvoTra.Network.NetSupport.NetSupportAction(m_NetSupport_OnRequireToRegister);
            m_NetSupport.SessionMod.OnJoined += new SolvoTra.Network.Modules.SharedSessionsManager.SharedSessionModuleSessionJoinedAction(SessionMod_OnJoined);
            m_NetSupport.SessionMod.OnTrackChanged += new SolvoTra.Network.Modules.SharedSessionsManager.SharedSessionModuleTrackChanged(SessionMod_OnTrackChanged);
            m_NetSupport.SessionMod.OnTrackLoaded += new SolvoTra.Network.Modules.SharedSessionsManager.SharedSessionModuleTrackLoaded(SessionMod_OnTrackLoaded);
            m_NetSupport.SessionMod.OnStreamStarted += new SolvoTra.Network.Modules.SharedSessionsManager.SharedSessionModuleSessionAction(SessionMod_OnStreamStarted);
            m_NetSupport.SessionMod.OnStreamStopped += new SolvoTra.Network.Modules.SharedSessionsManager.SharedSessionModuleSessionAction(SessionMod_OnStreamStopped);
            m_NetSupport.SessionsDBModule.OnSessionPlay += new SessionsDatabaseManager.SessionDlg(SessionsDBModule_OnSessionPlay);
            m_NetSupport.VersionMod.OnWrongVersion += new VersionsManager.VersionModuleAction(VersionMod_OnWrongVersion);
            m_NetSupport.ChatMod.OnJoined += new SolvoTra.Network.Modules.CommunicationManager.ChatRoomModuleJoinRoom(ChatMod_OnJoined);
        }

        /// <summary>
        /// Playing a session from the online database loads it into the local session manager,
        /// after the call has been moved to the window thread.
        /// </summary>
        void SessionsDBModule_OnSessionPlay(SessionsDatabaseManager sender, long SessionID, Session session)
        {
            if (PostToWindow(new SessionsDatabaseManager.SessionDlg(SessionsDBModule_OnSessionPlay), sender, SessionID, session)) return;
            m_SessionManager.Load(session);
        }
                             
        /// <summary>
        /// Runs once the main window exists, which the child-window helpers require; the indicator
        /// is read here because stream events raised earlier skipped the window while it was not
        /// yet created.
        /// </summary>
        void m_MainForm_Load(object sender, EventArgs e)
        {
            m_MainForm.SoundStreamActive = m_SigGen.IsStreaming;
            
            SetManualControlForm();
            SetSessionManagerForm();
        }

        private void SetMainForm()
        {
            m_MainForm = new MainForm();
            // Menu choices come back to this class as MenuOptions values and are handled in
            // m_MainForm_OnMenuOptionClicked.
            m_MainForm.OnMenuOptionClicked += new MainForm.MenuOptionClickedDlg(m_MainForm_OnMenuOptionClicked);
            // Disposing the main window disposes this object and ends the application.
            m_MainForm.Disposed+=new EventHandler(m_MainForm_Disposed);
            m_MainForm.Load+=new EventHandler(m_MainForm_Load);

        }

        /// <summary>
        /// Keeps at most one manual-control window: a live one is restored to normal size, and a
        /// new one is made only when none exists or the old one is gone. Before the main window is
        /// created the call does nothing.
        /// </summary>
        private void SetManualControlForm()
        {
            if (m_MainForm == null || !m_MainForm.Created)
                return;

            if (m_ManualControlForm != null && m_ManualControlForm.Created)
            {
                m_ManualControlForm.WindowState = FormWindowState.Normal;
                return;
            }

            m_ManualControlForm = new ManualControlForm(this);
            // Its setting edits are sent to the shared session by
            // m_ManualControlForm_OnSettingsChanged when this instance serves one.
            m_ManualControlForm.OnSettingsChanged += new ManualControlForm.SettingsChangedDlg(m_ManualControlForm_OnSettingsChanged);
            m_MainForm.AddForm(m_ManualControlForm);
        }

        /// <summary>
        /// Follows the same one-window rule as SetManualControlForm and does nothing until the main
        /// window exists.
        /// </summary>
        private void SetSessionManagerForm()
        {
            if (m_MainForm == null || !m_MainForm.Created)
                return;

            if (m_SessionManagerForm != null && m_SessionManagerForm.Created)
            {
                m_SessionManagerForm.WindowState = FormWindowState.Normal;
                return;
            }

            m_SessionManagerForm = new SessionManagerForm(this);
            m_MainForm.AddForm(m_SessionManagerForm);
        }

        /// <summary>
        /// No main-window check is made here; it is only reached from the Debug menu option, when
        /// the main window already exists.
        /// </summary>
        private void SetDebugForm()
        {
            if (m_DebugForm != null && m_DebugForm.Created)
            {
                m_DebugForm.WindowState = FormWindowState.Normal;
                return;
            }

            m_DebugForm = new DebugForm();
            m_MainForm.AddForm(m_DebugForm);
        }

        #endregion

        #region Events

        #region NetSupport

        /// <summary>
        /// Socket events come on the socket's threads: what they do to the windows and the generator is done
        /// on the main window's thread, in the order they came. True when the handler was posted there.
        /// </summary>
        private bool PostToWindow(Delegate handler, params object[] args)
        {
            // When the window has no handle yet, or the caller is already on its thread, this
            // returns false and the caller runs its own body directly. A socket-thread call is
            // therefore queued once with BeginInvoke, and when it re-enters on the window thread
            // InvokeRequired is false and the real work runs.
            if (m_MainForm == null || !m_MainForm.IsHandleCreated || !m_MainForm.InvokeRequired)
                return false;
            m_MainForm.BeginInvoke(handler, args);
            return true;
        }

        /// <summary>
        /// Forms created by the network layer are only shown if the main window exists; otherwise
        /// they are not added anywhere.
        /// </summary>
        private void m_NetSupport_OnFormCreated(NetSupport sender, NetSupportForm form)
        {
            if (m_MainForm != null && m_MainForm.Created)
                m_MainForm.AddForm(form);
        }

        /// <summary>
        /// On joining a shared session, opens a window for it when the main window exists, then
        /// sets up sound. A server that is already streaming announces the stream to the session. A
        /// client starts a fresh session from the received track and streams if the remote side
        /// already does.
        /// </summary>
        private void SessionMod_OnJoined(SharedSessionsManager sender, ulong Identifier, long SessionID, bool Serving, ArrayList Users, ChatMessage[] Msgs, string Subject, SolvoTra.SignalGenerator.Track Trk, bool Streaming)
        {
            if (PostToWindow(new SharedSessionsManager.SharedSessionModuleSessionJoinedAction(SessionMod_OnJoined), sender, Identifier, SessionID, Serving, Users, Msgs, Subject, Trk, Streaming)) return;
            if (m_MainForm != null && m_MainForm.Created)
            {
                // The window is built from the module's data for this session ID rather than from
                // the event arguments alone.
                SharedSessionData ssd = m_NetSupport.SessionMod.GetSharedSessionData(SessionID);
                
                SharedSessionForm newSF = new SharedSessionForm(ssd, m_NetSupport.SessionMod, new System.Drawing.Font("Times new roman", 12), System.Drawing.Color.Black, Users, Msgs);
                // The entry is removed on Closed or Disposed, whichever comes first; the handler
                // detaches both events so it runs once per window.
                m_SessionForms.Add(newSF);
                newSF.Closed += new EventHandler(newSF_Closed_Disposed);
                newSF.Disposed += new EventHandler(newSF_Closed_Disposed);
                newSF.OnEmergencyStop += new SolvoTra.Network.Forms.SharedSessionForm.SharedSessionFormAction(newSF_OnEmergencyStop);
                newSF.OnTakeControls += new SolvoTra.Network.Forms.SharedSessionForm.SharedSessionFormAction(newSF_OnTakeControls);
                newSF.OnEdging += new SolvoTra.Network.Forms.SharedSessionForm.TagAction(newSF_OnEdging);
                newSF.OnCam += new SolvoTra.Network.Forms.SharedSessionForm.TagAction(newSF_OnCam);
                newSF.OnDeviceChanged += new SolvoTra.Network.Forms.SharedSessionForm.StimDevicesAction(newSF_OnDeviceChanged);
                newSF.OnWired += new SolvoTra.Network.Forms.SharedSessionForm.TagAction(newSF_OnWired);
                newSF.OnStateChanged += new SolvoTra.Network.Forms.SharedSessionForm.StateAction(newSF_OnStateChanged);
                newSF.OnPeaked += new SolvoTra.Network.Forms.SharedSessionForm.TagAction(newSF_OnPeaked);
                newSF.OnHandOverControl += new SolvoTra.Network.Forms.SharedSessionForm.UserInfoAction(newSF_OnHandOverControl);
                newSF.OnKick += new SolvoTra.Network.Forms.SharedSessionForm.UserInfoAction(newSF_OnKick);
                newSF.OnRate+=new SolvoTra.Network.Forms.SharedSessionForm.RateAction(newSF_OnRate);
                newSF.OnMessage += new SolvoTra.Network.Forms.SharedSessionForm.MessageAction(newSF_OnMessage);
                newSF.OnSubject += new SolvoTra.Network.Forms.SharedSessionForm.SubjectAction(newSF_OnSubject);
                m_MainForm.AddForm(newSF);
            }

            if (Serving)
            {
                // Only an already running stream is announced; a stream started later is reported
                // through SigGen_SoundStreamStartedStopped.
                if (m_SigGen.IsStreaming)
                    sender.StartStream(0, SessionID);
            }
            else
            {
                // The received track is copied into the current track of a new session, given a
                // fixed name, and loaded as track 0, replacing whatever was loaded before.
                m_SessionManager.NewSession();
                m_SessionManager.CurrentTrack.FromTrack(Trk);
                m_SessionManager.CurrentTrack.TrackName = "Remote controlled";
                m_SessionManager.LoadTrack(0);

                if (Streaming)
                    m_SigGen.StartSoundStream();
            }
        }

        /// <summary>
        /// Each window toggle becomes one attribute message for that window's shared session,
        /// carrying the new on or off value.
        /// </summary>
        void newSF_OnWired(SharedSessionForm sender, bool IsSet)
        {
            m_NetSupport.SessionMod.SendChangeAttribute(0, sender.SharedSessionID, SolvoTra.Protocol.UserData.UserAttribute.Wired,null, IsSet);
        }

        /// <summary>
        /// Sends three attribute messages that set exactly one device flag true and the other two
        /// false, so the three stay exclusive. For example, StereoStim sends ET312Device false,
        /// StereoStimDevice true and OtherDevice false; a value not listed sends nothing.
        /// </summary>
        void newSF_OnDeviceChanged(SharedSessionForm sender, SharedSessionForm.StimDevices Dev)
        {
            switch (Dev)
            {
                case SharedSessionForm.StimDevices.ET312:
                    m_NetSupport.SessionMod.SendChangeAttribute(0, sender.SharedSessionID, SolvoTra.Protocol.UserData.UserAttribute.ET312Device, null, true);
                    m_NetSupport.SessionMod.SendChangeAttribute(0, sender.SharedSessionID, SolvoTra.Protocol.UserData.UserAttribute.StereoStimDevice, null, false);
                    m_NetSupport.SessionMod.SendChangeAttribute(0, sender.SharedSessionID, SolvoTra.Protocol.UserData.UserAttribute.OtherDevice, null, false);
                    break;
                case SharedSessionForm.StimDevices.StereoStim:
                    m_NetSupport.SessionMod.SendChangeAttribute(0, sender.SharedSessionID, SolvoTra.Protocol.UserData.UserAttribute.ET312Device, null, false);
                    m_NetSupport.SessionMod.SendChangeAttribute(0, sender.SharedSessionID, SolvoTra.Protocol.UserData.UserAttribute.StereoStimDevice, null, true);
                    m_NetSupport.SessionMod.SendChangeAttribute(0, sender.SharedSessionID, SolvoTra.Protocol.UserData.UserAttribute.OtherDevice, null, false);
                    break;
                case SharedSessionForm.StimDevices.Other:
                    m_NetSupport.SessionMod.SendChangeAttribute(0, sender.SharedSessionID, SolvoTra.Protocol.UserData.UserAttribute.ET312Device, null, false);
                    m_NetSupport.SessionMod.SendChangeAttribute(0, sender.SharedSessionID, SolvoTra.Protocol.UserData.UserAttribute.StereoStimDevice, null, false);
                    m_NetSupport.SessionMod.SendChangeAttribute(0, sender.SharedSessionID, SolvoTra.Protocol.UserData.UserAttribute.OtherDevice, null, true);
                    break;                     
            }
        }

        void newSF_OnCam(SharedSessionForm sender, bool IsSet)
        {
            m_NetSupport.SessionMod.SendChangeAttribute(0, sender.SharedSessionID, SolvoTra.Protocol.UserData.UserAttribute.Cam,null, IsSet);
        }

        /// <summary>
        /// Joining a chat room opens a window for it when the main window exists, using the
        /// module's data for that room ID.
        /// </summary>
        private void ChatMod_OnJoined(CommunicationManager sender, ulong Identifier, long RoomID, ArrayList Users, ChatMessage[] Msgs)
        {
            if (PostToWindow(new CommunicationManager.ChatRoomModuleJoinRoom(ChatMod_OnJoined), sender, Identifier, RoomID, Users, Msgs)) return;
            if (m_MainForm != null && m_MainForm.Created)
            {
                ChatRoomForm newCF = new ChatRoomForm(m_NetSupport.ChatMod.GetChatRoomData(RoomID), m_NetSupport.ChatMod, new System.Drawing.Font("Times new roman", 12), System.Drawing.Color.Black, Users, Msgs);
                m_ChatRoomForms.Add(newCF);
                // Both events are handled so the list entry goes away however the window ends.
                newCF.Disposed += new EventHandler(newCR_Closed_Disposed);
                newCF.Closed += new EventHandler(newCR_Closed_Disposed);
                newCF.OnMessage += new SolvoTra.Network.Forms.ChatRoomForm.MessageAction(newCR_OnMessage);
                m_MainForm.AddForm(newCF);
            }
        }

        void newCR_OnMessage(ChatRoomForm sender, ChatMessage Msg)
        {
            // The room is identified by the window's RoomName.
            m_NetSupport.ChatMod.SendMessage(0, sender.RoomName, Msg);
        }

        /// <summary>
        /// The sender must be a ChatRoomForm. Removing a newly built delegate works because
        /// delegates compare equal on the same target and method, so each handler attached in
        /// ChatMod_OnJoined is detached.
        /// </summary>
        void newCR_Closed_Disposed(object sender, EventArgs e)
        {
            ChatRoomForm cr = (ChatRoomForm)sender;
            cr.Closed -= new EventHandler(newCR_Closed_Disposed);
            cr.Disposed -= new EventHandler(newCR_Closed_Disposed);
            cr.OnMessage -= new ChatRoomForm.MessageAction(newCR_OnMessage);
            m_ChatRoomForms.Remove(cr);
        }

        void newSF_OnSubject(SharedSessionForm sender, string Subject)
        {
            m_NetSupport.SessionMod.SendSetSubject(0, sender.SharedSessionID, Subject);
        }

        void newSF_OnMessage(SharedSessionForm sender, ChatMessage Msg)
        {
            m_NetSupport.SessionMod.SendMessage(0, sender.SharedSessionID, Msg);
        }

        void newSF_OnRate(SharedSessionForm sender, int TrackRate)
        {
            m_NetSupport.SessionMod.SendRate(0, sender.SharedSessionID, TrackRate);
        }

        /// <summary>
        /// Stops only the local sound; nothing is sent directly, but if stopping raises
        /// SoundStreamStopped, SigGen_SoundStreamStartedStopped reports it to the session when
        /// serving.
        /// </summary>
        void newSF_OnEmergencyStop(SharedSessionForm sender)
        {
             m_SigGen.StopSoundStream();
        }

        void newSF_OnEdging(SharedSessionForm sender, bool Edging)
        {
             m_NetSupport.SessionMod.SendChangeAttribute(0, sender.SharedSessionID, SolvoTra.Protocol.UserData.UserAttribute.Edging,null, Edging);
        }

        /// <summary>
        /// The state byte is passed on unchanged.
        /// </summary>
        void newSF_OnStateChanged(SharedSessionForm sender, byte State)
        {
             m_NetSupport.SessionMod.SendState(0, sender.SharedSessionID, State);
        }

        /// <summary>
        /// Detaches every handler attached in SessionMod_OnJoined so the closed window no longer
        /// reaches this object, then drops it from the list.
        /// </summary>
        void newSF_Closed_Disposed(object sender, EventArgs e)
        {
            SharedSessionForm ssf = (SharedSessionForm)sender;
            ssf.Closed -= new EventHandler(newSF_Closed_Disposed);
            ssf.Disposed -= new EventHandler(newSF_Closed_Disposed);
            ssf.OnEmergencyStop -= new SolvoTra.Network.Forms.SharedSessionForm.SharedSessionFormAction(newSF_OnEmergencyStop);
            ssf.OnTakeControls -= new SolvoTra.Network.Forms.SharedSessionForm.SharedSessionFormAction(newSF_OnTakeControls);
            ssf.OnEdging -= new SolvoTra.Network.Forms.SharedSessionForm.TagAction(newSF_OnEdging);
            ssf.OnStateChanged -= new SolvoTra.Network.Forms.SharedSessionForm.StateAction(newSF_OnStateChanged);
            ssf.OnPeaked -= new SolvoTra.Network.Forms.SharedSessionForm.TagAction(newSF_OnPeaked);
            ssf.OnHandOverControl -= new SolvoTra.Network.Forms.SharedSessionForm.UserInfoAction(newSF_OnHandOverControl);
            ssf.OnKick -= new SolvoTra.Network.Forms.SharedSessionForm.UserInfoAction(newSF_OnKick);
            ssf.OnRate -= new SolvoTra.Network.Forms.SharedSessionForm.RateAction(newSF_OnRate);
            ssf.OnMessage -= new SolvoTra.Network.Forms.SharedSessionForm.MessageAction(newSF_OnMessage);
            ssf.OnSubject -= new SolvoTra.Network.Forms.SharedSessionForm.SubjectAction(newSF_OnSubject);
            ssf.OnCam -= new SolvoTra.Network.Forms.SharedSessionForm.TagAction(newSF_OnCam);
            ssf.OnDeviceChanged -= new SolvoTra.Network.Forms.SharedSessionForm.StimDevicesAction(newSF_OnDeviceChanged);
            ssf.OnWired -= new SolvoTra.Network.Forms.SharedSessionForm.TagAction(newSF_OnWired);
            m_SessionForms.Remove(ssf);
        }

        void newSF_OnPeaked(SharedSessionForm sender, bool IsSet)
        {
            m_NetSupport.SessionMod.SendChangeAttribute(0, sender.SharedSessionID, SolvoTra.Protocol.UserData.UserAttribute.Peaked,null, IsSet);         
        }

        /// <summary>
        /// The user is named by OnlineUserID and the session is taken from the window's associated
        /// session.
        /// </summary>
        void newSF_OnKick(SharedSessionForm sender, SolvoTra.Protocol.UserInfo User)
        {
             m_NetSupport.SessionMod.SendKick(0, sender.AssociatedSession.SharedSessionID, User.OnlineUserID);
        }

        void newSF_OnHandOverControl(SharedSessionForm sender, SolvoTra.Protocol.UserInfo User)
        {
             m_NetSupport.SessionMod.SendHandOverControls(0, sender.AssociatedSession.SharedSessionID, User.OnlineUserID);
        }

        void newSF_OnTakeControls(SharedSessionForm sender)
        {
             m_NetSupport.SessionMod.SendTakeControls(0, sender.AssociatedSession.SharedSessionID);
        }

        /// <summary>
        /// Unlike the other network handlers this one is not re-posted and sets the window flag
        /// directly.
        /// </summary>
        private void m_NetSupport_OnConnected(NetSupport sender)
        {
            if (m_MainForm != null && m_MainForm.Created)
            {
                m_MainForm.Connected = true;
            }
        }

        /// <summary>
        /// Marks the window disconnected and closes every open chat-room and shared-session window.
        /// </summary>
        private void m_NetSupport_OnDisconnected(NetSupport sender, string Reason)
        {
            if (PostToWindow(new NetSupport.NetSupportDisconnection(m_NetSupport_OnDisconnected), sender, Reason)) return;
            if (m_MainForm != null && m_MainForm.Created)
            {
                m_MainForm.Connected = false;
            }

            // Closing a window raises Closed, whose handler removes it from the list, so index 0
            // moves on to the next window each pass. Errors from Close are swallowed.
            while (m_ChatRoomForms.Count > 0)
            {
                try
                {
                    ((ChatRoomForm)m_ChatRoomForms[0]).Close();
                }
                catch (Exception)
                {

                }
            }

            while (m_SessionForms.Count > 0)
            {
                try
                {
                    ((SharedSessionForm)m_SessionForms[0]).Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Applies one remote parameter change to one channel of the generator. TC picks the
        /// setting and the boxed value is cast to double, to double[] for patterns and to bool for
        /// Active flags; for example Volume with Channel 1 and value 0.5 sets
        /// GeneratorInfo[1].Volume.Value to 0.5.
        /// </summary>
        private void SessionMod_OnTrackChanged(SharedSessionsManager sender, ulong Identifier, long SessionID, TrackComponent TC, int Channel, object TrackComponentValue)
        {
            if (PostToWindow(new SharedSessionsManager.SharedSessionModuleTrackChanged(SessionMod_OnTrackChanged), sender, Identifier, SessionID, TC, Channel, TrackComponentValue)) return;
            switch (TC)
            {
                case TrackComponent.BaseFrequency:
                    m_SigGen.GeneratorInfo[Channel].Base_Pattern.Frequency.Value = (double)TrackComponentValue;
                    break;
                case TrackComponent.BaseFrequency_Pattern:
                    m_SigGen.GeneratorInfo[Channel].Base_Pattern.UpdatePattern((double[])TrackComponentValue);
                    break;
                case TrackComponent.BaseFrequency_Change:
                    // The _Change components set ChangePerSecond, the rate of change, instead of
                    // the value itself.
                    m_SigGen.GeneratorInfo[Channel].Base_Pattern.Frequency.ChangePerSecond = (double)TrackComponentValue;
                    break;
                case TrackComponent.TOn:
                    m_SigGen.GeneratorInfo[Channel].TState.TOn.Value = (double)TrackComponentValue;
                    break;
                case TrackComponent.TOff:
                    m_SigGen.GeneratorInfo[Channel].TState.TOff.Value = (double)TrackComponentValue;
                    break;
                case TrackComponent.TAtt:
                    m_SigGen.GeneratorInfo[Channel].TState.TAtt.Value = (double)TrackComponentValue;
                    break;
                case TrackComponent.TOffset:
                    m_SigGen.GeneratorInfo[Channel].TState.TOffset.Value = (double)TrackComponentValue;
                    break;
                case TrackComponent.Volume:
                    m_SigGen.GeneratorInfo[Channel].Volume.Value = (double)TrackComponentValue;
                    break;
                case TrackComponent.Volume_Change:
                    m_SigGen.GeneratorInfo[Channel].Volume.ChangePerSecond = (double)TrackComponentValue;
                    break;
                case TrackComponent.BaseFrequencyModulation_Active:
                    m_SigGen.GeneratorInfo[Channel].Frequency_Modulation.Active = (bool)TrackComponentValue;
                    break;
                case TrackComponent.BaseFrequencyModulation_ModulationDepth:
                    m_SigGen.GeneratorInfo[Channel].Frequency_Modulation.Depth.Value = (double)TrackComponentValue;
                    break;
                case TrackComponent.BaseFrequencyModulation_ModulationDepth_Change:
                    m_SigGen.GeneratorInfo[Channel].Frequency_Modulation.Depth.ChangePerSecond = (double)TrackComponentValue;
                    break;
                case TrackComponent.BaseFrequencyModulation_ModulationFrequency:
                    m_SigGen.GeneratorInfo[Channel].Frequency_Modulation.Frequency.Value = (double)TrackComponentValue;
                    break;
                case TrackComponent.BaseFrequencyModulation_ModulationFrequency_Change:
                    m_SigGen.GeneratorInfo[Channel].Frequency_Modulation.Frequency.ChangePerSecond = (double)TrackComponentValue;
                    break;
                case TrackComponent.BaseFrequencyModulation_Pattern:
                    m_SigGen.GeneratorInfo[Channel].Frequency_Modulation.UpdatePattern((double[])TrackComponentValue);
                    break;
                case TrackComponent.PrimaryAmplitudeModulation_Active:
                    m_SigGen.GeneratorInfo[Channel].Primary_Amplitude.Active = (bool)TrackComponentValue;
                    break;
                case TrackComponent.PrimaryAmplitudeModulation_ModulationDepth:
                    m_SigGen.GeneratorInfo[Channel].Primary_Amplitude.Depth.Value = (double)TrackComponentValue;
                    break;
                case TrackComponent.PrimaryAmplitudeModulation_ModulationDepth_Change:
                    m_SigGen.GeneratorInfo[Channel].Primary_Amplitude.Depth.ChangePerSecond = (double)TrackComponentValue;
                    break;
                case TrackComponent.PrimaryAmplitudeModulation_ModulationFrequency:
                    m_SigGen.GeneratorInfo[Channel].Primary_Amplitude.Frequency.Value = (double)TrackComponentValue;
                    break;
                case TrackComponent.PrimaryAmplitudeModulation_ModulationFrequency_Change:
                    m_SigGen.GeneratorInfo[Channel].Primary_Amplitude.Frequency.ChangePerSecond = (double)TrackComponentValue;
                    break;
                case TrackComponent.PrimaryAmplitudeModulation_Pattern:
                    m_SigGen.GeneratorInfo[Channel].Primary_Amplitude.UpdatePattern((double[])TrackComponentValue);
                    break;
                case TrackComponent.SecondaryAmplitudeModulation_Active:
                    m_SigGen.GeneratorInfo[Channel].Secondary_Amplitude.Active = (bool)TrackComponentValue;
                    break;
                case TrackComponent.SecondaryAmplitudeModulation_ModulationDepth:
                    m_SigGen.GeneratorInfo[Channel].Secondary_Amplitude.Depth.Value = (double)TrackComponentValue;
                    break;
                case TrackComponent.SecondaryAmplitudeModulation_ModulationDepth_Change:
                    m_SigGen.GeneratorInfo[Channel].Secondary_Amplitude.Depth.ChangePerSecond = (double)TrackComponentValue;
                    break;
                case TrackComponent.SecondaryAmplitudeModulation_ModulationFrequency:
                    m_SigGen.GeneratorInfo[Channel].Secondary_Amplitude.Frequency.Value = (double)TrackComponentValue;
                    break;
                case TrackComponent.SecondaryAmplitudeModulation_ModulationFrequency_Change:
                    m_SigGen.GeneratorInfo[Channel].Secondary_Amplitude.Frequency.ChangePerSecond = (double)TrackComponentValue;
                    break;
                case TrackComponent.SecondaryAmplitudeModulation_Pattern:
                    m_SigGen.GeneratorInfo[Channel].Secondary_Amplitude.UpdatePattern((double[])TrackComponentValue);
                    break;

                case TrackComponent.BaseFrequencyModulation_PhaseShift:
                    m_SigGen.GeneratorInfo[Channel].Frequency_Modulation.PhaseShift = (double)TrackComponentValue;
                    break;
                case TrackComponent.PrimaryAmplitudeModulation_PhaseShift:
                    m_SigGen.GeneratorInfo[Channel].Primary_Amplitude.PhaseShift = (double)TrackComponentValue;
                    break;
                case TrackComponent.SecondaryAmplitudeModulation_PhaseShift:
                    m_SigGen.GeneratorInfo[Channel].Secondary_Amplitude.PhaseShift = (double)TrackComponentValue;
                    break;
                default:
                    // A component not listed ends in an exception rather than being ignored.
                    throw new Exception("Invalid TrackComponent");
            }
        }

        /// <summary>
        /// A remotely loaded track replaces the local session in the same way as when joining as a
        /// client, but the stream is not started here.
        /// </summary>
        private void SessionMod_OnTrackLoaded(SharedSessionsManager sender, ulong Identifier, long SessionID, SignalGenerator.Track Trk)
        {
            if (PostToWindow(new SharedSessionsManager.SharedSessionModuleTrackLoaded(SessionMod_OnTrackLoaded), sender, Identifier, SessionID, Trk)) return;
            m_SessionManager.NewSession();
            m_SessionManager.CurrentTrack.FromTrack(Trk);
            m_SessionManager.CurrentTrack.TrackName = "Remote controlled";
            m_SessionManager.LoadTrack(0);
        }

        private void SessionMod_OnStreamStarted(SharedSessionsManager sender, ulong Identifier, long SessionID)
        {
            if (PostToWindow(new SharedSessionsManager.SharedSessionModuleSessionAction(SessionMod_OnStreamStarted), sender, Identifier, SessionID)) return;
            // Starts only for the active session and only when not already streaming. Because &&
            // short-circuits, the confirmation dialog appears only when starting is still possible
            // and ConfirmOnlineStreaming is on; Cancel leaves the stream off.
            bool TmpStartStream = (m_NetSupport.SessionMod.ActiveSession == SessionID) && !m_SigGen.IsStreaming;

            if (m_Configuration.ConfirmOnlineStreaming)
            {
                TmpStartStream = TmpStartStream && MessageBox.Show(m_MainForm,"The remote session started, would you like to start ?", "Requesting approval.", MessageBoxButtons.OKCancel) == DialogResult.OK;
            }

            if (TmpStartStream)
                m_SigGen.StartSoundStream();
        }

        private void SessionMod_OnStreamStopped(SharedSessionsManager sender, ulong Identifier, long SessionID)
        {
            if (PostToWindow(new SharedSessionsManager.SharedSessionModuleSessionAction(SessionMod_OnStreamStopped), sender, Identifier, SessionID)) return;
            // Stops only when the event is for the active session and sound is actually playing.
            if ((m_NetSupport.SessionMod.ActiveSession == SessionID) &&  m_SigGen.IsStreaming)
                m_SigGen.StopSoundStream();
        }

        private void VersionMod_OnWrongVersion(VersionsManager sender, string Version)
        {
            if (PostToWindow(new VersionsManager.VersionModuleAction(VersionMod_OnWrongVersion), sender, Version)) return;
            // The dialog is owned by the main window and needs only acknowledgement.
            MessageBox.Show(m_MainForm,"You have the wrong version, please download the latest version from the site: www.updates-site.example ", "Version mismatch.", MessageBoxButtons.OK);
        }

        #endregion

        #region Forms

        /// <summary>
        /// Manual edits are forwarded as track changes to the active session only while this
        /// instance is in a session and serving it; otherwise they stay local.
        /// </summary>
        private void m_ManualControlForm_OnSettingsChanged(object Val, TrackComponent TC,int Channel)
        {
            if (m_NetSupport != null && m_NetSupport.SessionMod.InSession && m_NetSupport.SessionMod.Serving)
            {
                m_NetSupport.SessionMod.SendTrackChange(0, m_NetSupport.SessionMod.ActiveSession, Val, TC,  Channel);
            }
        }

        /// <summary>
        /// Runs for both start and stop. The window indicator follows the sender's IsStreaming, and
        /// a serving instance tells its active session to start or stop to match.
        /// </summary>
        private void SigGen_SoundStreamStartedStopped(SignalGenerator.SignalGenerator Sender)
        {

            if (m_MainForm != null && m_MainForm.Created)
            {
                m_MainForm.SoundStreamActive = Sender.IsStreaming;
            }

            if (m_NetSupport != null && m_NetSupport.SessionMod.InSession && m_NetSupport.SessionMod.Serving)
            {
                if (m_SigGen.IsStreaming)
                {
                    m_NetSupport.SessionMod.StartStream(0, m_NetSupport.SessionMod.ActiveSession);
                }
                else
                {
                    m_NetSupport.SessionMod.StopStream(0, m_NetSupport.SessionMod.ActiveSession);
                }
            }
        }

        /// <summary>
        /// When serving, every track the generator loads is sent whole to the active session so
        /// clients follow.
        /// </summary>
        private void SigGen_OnTrackLoaded(SignalGenerator.Track Trk)
        {
            if (m_NetSupport != null && m_NetSupport.SessionMod.InSession && m_NetSupport.SessionMod.Serving)
            {
                m_NetSupport.SessionMod.SendTrack(0, m_NetSupport.SessionMod.ActiveSession, Trk);
            }
        }

        /// <summary>
        /// Each new exporter gets its own non-modal window tied to it.
        /// </summary>
        private void SigGen_OnNewExporter(Exporter exporter)
        {
            ExporterForm exf = new ExporterForm();
            exf.AssociateWithExporter(exporter);
            exf.Show();
        }

        private void m_MainForm_OnMenuOptionClicked(SolvoTra.MainForm sender, MainForm.MenuOptions Option)
        {
            switch (Option)
            {
                case MainForm.MenuOptions.Load:
                    // Load returns false when the chosen file could not be read as a session, and
                    // the user is told.
                    if (!m_SessionManager.Load())
                    {
                        MessageBox.Show(m_MainForm, "Session could not be loaded, the file may be an out dated version or a corrupted.");
                    }
                    break;
                case MainForm.MenuOptions.Save:
                    // The session is saved under the configured user name.
                    m_SessionManager.SaveAs(m_Configuration.Username);
                    break;
                case MainForm.MenuOptions.Import:
                    m_SessionManager.ImportPhaser();
                    break;
                case MainForm.MenuOptions.ExportWave:
                    m_SessionManager.ExportToWave();
                    break;
                case MainForm.MenuOptions.ExportMp3:
                    m_SessionManager.ExportToMp3();
                    break;
                case MainForm.MenuOptions.ManualControl:
                    SetManualControlForm();
                    break;
                case MainForm.MenuOptions.SessionManager:
                    SetSessionManagerForm();
                    break;
                case MainForm.MenuOptions.Connect:
                    m_NetSupport.Connect();
                    break;
                case MainForm.MenuOptions.Disconnect:
                    m_NetSupport.Disconnect("Active disconnection request");
                    break;
                case MainForm.MenuOptions.Settings:
                    // The settings dialog edits the shared configuration and is disposed once its
                    // modal loop returns.
                    SettingsForm frm = new SettingsForm(this.Config);
                    frm.ShowDialog(m_MainForm);
                    frm.Dispose();
                    break;              
                case MainForm.MenuOptions.Debug:
                    SetDebugForm();
                    break;
                // Options not listed in this switch do nothing.
                case MainForm.MenuOptions.NewSession:
                    m_SessionManager.NewSession();
                    break;
                case MainForm.MenuOptions.Register:
                     m_NetSupport.AuthMod.Register(0);
                    break;
                case MainForm.MenuOptions.ResetPassword:
                    m_NetSupport.AuthMod.ResetPassword(0);
                    break;
                case MainForm.MenuOptions.SetPassword:
                    m_NetSupport.AuthMod.SetPassword(0);
                    break;
                case MainForm.MenuOptions.About:
                    AboutForm af = new AboutForm();
                    af.ShowDialog(m_MainForm);
                    af.Dispose();
                    break;
                case MainForm.MenuOptions.StartStream:
                    m_SigGen.StartSoundStream();
                    break;
                case MainForm.MenuOptions.StopStream:
                    m_SigGen.StopSoundStream();
                    break;
                case MainForm.MenuOptions.ET312:
                    m_SigGen.ET312Controller.Connect();
                    break;
            }
        }

        /// <summary>
        /// Fires once the main window is disposed, after the message loop has no window left to
        /// run.
        /// </summary>
        void m_MainForm_Disposed(object sender, EventArgs e)
        {
            Dispose();
            Application.Exit();
        }
        #endregion

        void m_NetSupport_OnRequireToRegister(NetSupport sender)
        {
            // The network layer asked for registration, so the registration flow starts on the
            // window thread.
            if (PostToWindow(new NetSupport.NetSupportAction(m_NetSupport_OnRequireToRegister), sender)) return;
            m_NetSupport.AuthMod.Register(0);
        }

        void m_NetSupport_OnError(NetSupport sender, string Message)
        {
            if (PostToWindow(new NetSupport.NetSupportExplainedAction(m_NetSupport_OnError), sender, Message)) return;
            // Errors are shown without an owner window.
            MessageBox.Show(Message,"Network support",MessageBoxButtons.OK,MessageBoxIcon.Error);
        }
        #endregion

        #region General
        /// <summary>
        /// Windows Forms needs the main thread in a single-threaded apartment for its dialogs and
        /// controls.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
		{
            bool CreatedNew;
            // The mutex is named in the Global namespace and owned on creation, so only the first
            // instance across sessions gets CreatedNew true; a later instance exits at once
            // without a message.
            Mutex mtxOneInstance = new Mutex(true, "Global\\SolvoTra", out CreatedNew);
            
            if (!CreatedNew)
            {
                return;
            }

            try
            {
                MainApp ma;
                // A single argument naming an existing file selects the constructor that loads it
                // and starts playback; anything else starts empty.
                if (args.Length == 1 && File.Exists(args[0]))
                {
                    ma = new MainApp(args[0]);
                    Application.Run(ma.m_MainForm);
                }
                else
                {
                    ma = new MainApp();
                    Application.Run(ma.m_MainForm);
                }
            }
            catch (Exception exc)
            {
                // Any exception from construction or from the message loop ends in one message box
                // with its source, method, message and stack trace.
                MessageBox.Show("General error - Source: " + exc.Source + " ,Method: " + exc.TargetSite + " ,Message: " + exc.Message + " ,Stacktrace: " + exc.StackTrace);
            }

            // Keeps the mutex reachable until the loop has ended, so it is not collected, and its
            // ownership lost, while the application runs.
            GC.KeepAlive(mtxOneInstance);
        }

        /// <summary>
        /// Closes the debug window, then network support, then stops the stream before disposing
        /// the generator.
        /// </summary>
        public void Dispose()
        {
            if (m_DebugForm != null)
            {
                m_DebugForm.Close();
                m_DebugForm.Dispose();
            }

            if (m_NetSupport != null)
            {
                m_NetSupport.Dispose();
            }

            if (m_SigGen != null)
            {
                m_SigGen.StopSoundStream();
                m_SigGen.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// Chains to the default constructor so everything is built and wired before the file is
        /// loaded. Track time is enabled and playback starts before the main window is created, and
        /// the window's Load handler then reads IsStreaming to show the right state.
        /// </summary>
        public MainApp(string Filename):this()
        {
            m_SessionManager.Load(Filename);
            m_SessionManager.TrackTimeEnabled = true;
            m_SigGen.StartSoundStream();

        }
    }
}
