using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Seldanor.View.Domain.InstrumentCommunication;
using Seldanor.View.Domain.Session;

namespace Seldanor.View.Domain
{
    /// <summary>
    /// Creates and holds the session controllers, knows the active one, and links connected
    /// instruments to sessions. Instrument events arrive through the dispatcher, so the lists are
    /// only changed on the dispatcher thread.
    /// </summary>
    public sealed class SessionsHandler
    {
        private readonly IDomain myDomain;
        private readonly Dispatcher myDispatcher;
        private readonly int myFileVersion;
        private readonly List<SessionController> mySessionControllers = new List<SessionController>();
        /// <summary>
        /// Sessions that asked for an instrument by name, until that instrument connects.
        /// </summary>
        private readonly List<KeyValuePair<string, SessionController>> myWaitingSessions = new List<KeyValuePair<string, SessionController>>();
        private ISessionController myActiveSession;
        private int myLastSessionNr;

        /// <summary>
        /// [0] is the previous active session and [1] the new one; either may be null.
        /// </summary>
        public event Action<ISessionController[]> ActiveSessionChanged;

        public SessionsHandler(IDomain domain, Dispatcher dispatcher, int fileVersion)
        {
            myDomain = domain;
            myDispatcher = dispatcher;
            myFileVersion = fileVersion;
            myDomain.ConnectionsHandler.InstrumentConnected += ConnectionsHandlerInstrumentConnected;
            myDomain.ConnectionsHandler.InstrumentDisconnected += ConnectionsHandlerInstrumentDisconnected;
        }

        public ISessionController ActiveSession
        {
            get => myActiveSession;
            set
            {
                if (myActiveSession == value)
                {
                    return;
                }
                var oldSession = myActiveSession;
                myActiveSession = value;
                ActiveSessionChanged?.Invoke(new[] { oldSession, value });
            }
        }

        public IEnumerable<ISessionController> AllSessionControllers => mySessionControllers.ToList();

        /// <summary>
        /// Creates an empty session with the given file name and makes it the active session.
        /// </summary>
        public ISessionController AddSessionController(string fileName)
        {
            var sessionController = new SessionController(Guid.NewGuid(), ++myLastSessionNr, myDomain, null, myDispatcher, myFileVersion);
            sessionController.FileName = fileName;
            mySessionControllers.Add(sessionController);
            ActiveSession = sessionController;
            return sessionController;
        }

        public void SetActiveSessionByInstrumentController(IInstrumentController instrumentController)
        {
            var sessionController = GetSessionOf(instrumentController);
            if (sessionController != null)
            {
                ActiveSession = sessionController;
            }
        }

        /// <summary>
        /// Every connected instrument that belongs to no session gets a new session of its own. The
        /// session that was active before stays active.
        /// </summary>
        public void CreateSessionsForAllConnectedInstruments()
        {
            var activeSession = ActiveSession;
            foreach (var instrumentController in myDomain.ConnectionsHandler.EveryInstrumentController)
            {
                if (GetSessionOf(instrumentController) != null)
                {
                    continue;
                }
                var sessionController = (SessionController)AddSessionController(string.Empty);
                AssignInstrumentControllerToSession(sessionController, instrumentController);
            }
            if (activeSession != null)
            {
                ActiveSession = activeSession;
            }
        }

        /// <summary>
        /// A Bluetooth instrument may serve one session only: false when the named instrument is
        /// connected over Bluetooth to a session other than the given one.
        /// </summary>
        public bool IsOkToConnectWithBlueToothToSession(string instrumentName, ISessionController sessionController)
        {
            return !mySessionControllers.Any(x => x != sessionController
                                                  && x.InstrumentController?.DisplayId == instrumentName
                                                  && x.InstrumentController.InstrumentStatus.ConnectionType == ConnectionType.Bluetooth);
        }

        /// <summary>
        /// An instrument already connected is given to the session that asked for it, else to the
        /// active session.
        /// </summary>
        public void AssignInstrumentToActiveSession(string name, IInstrumentController instrumentController)
        {
            var sessionController = TakeWaitingSession(name) ?? ActiveSession as SessionController;
            if (sessionController == null)
            {
                return;
            }
            AssignInstrumentControllerToSession(sessionController, instrumentController);
        }

        /// <summary>
        /// Links the instrument to the session; a null instrument detaches the session's one. An
        /// instrument linked to another session is moved away from it first.
        /// </summary>
        public void AssignInstrumentControllerToSession(SessionController sessionController, IInstrumentController instrumentController)
        {
            if (instrumentController != null)
            {
                var oldSession = GetSessionOf(instrumentController);
                if (oldSession == sessionController)
                {
                    return;
                }
                if (oldSession != null)
                {
                    oldSession.AssignInstrumentControllerFromSessionsHandler(null);
                    oldSession.MoveAwayInstrument();
                }
            }
            sessionController.AssignInstrumentControllerFromSessionsHandler(instrumentController);
        }

        /// <summary>
        /// The session gets the named instrument as soon as it connects; the connection is started
        /// here.
        /// </summary>
        public void WaitForConnection(string name, ConnectionType connectionType, SessionController sessionController)
        {
            myWaitingSessions.RemoveAll(x => x.Value == sessionController);
            myWaitingSessions.Add(new KeyValuePair<string, SessionController>(name, sessionController));
            myDomain.ConnectionsHandler.ConnectInstrument(name, connectionType);
        }

        /// <summary>
        /// Called when a session is disposed: its instrument is released and the session leaves the
        /// handler. If it was active, the last remaining session becomes active.
        /// </summary>
        public void InvalidateInstrumentControllerForSession(SessionController sessionController)
        {
            sessionController.AssignInstrumentControllerFromSessionsHandler(null);
            myWaitingSessions.RemoveAll(x => x.Value == sessionController);
            mySessionControllers.Remove(sessionController);
            if (ActiveSession == sessionController)
            {
                ActiveSession = mySessionControllers.LastOrDefault();
            }
        }

        /// <summary>
        /// A new instrument goes to the session waiting for it, else to the session it was last
        /// connected to, else to the active session if that has no instrument and holds no
        /// measurements of another instrument type.
        /// </summary>
        private void ConnectionsHandlerInstrumentConnected(IInstrumentController instrumentController)
        {
            var sessionController = TakeWaitingSession(instrumentController.DisplayId);
            if (sessionController == null)
            {
                var serialNumber = instrumentController.InstrumentIdentity?.SerialNumber;
                sessionController = mySessionControllers.FirstOrDefault(x => x.InstrumentController == null
                                                                             && serialNumber != null
                                                                             && x.Session.LastConnectedInstrumentSerialNumber == serialNumber);
            }
            if (sessionController == null && ActiveSession is SessionController activeSession && activeSession.InstrumentController == null)
            {
                var sessionType = activeSession.InstrumentType;
                if (sessionType == InstrumentType.NotAvailable || sessionType == instrumentController.InstrumentType)
                {
                    sessionController = activeSession;
                }
            }
            if (sessionController != null)
            {
                AssignInstrumentControllerToSession(sessionController, instrumentController);
            }
        }

        /// <summary>
        /// A disconnected instrument is released from its session, so that the session can take it
        /// again when it reconnects.
        /// </summary>
        private void ConnectionsHandlerInstrumentDisconnected(IInstrumentController instrumentController)
        {
            GetSessionOf(instrumentController)?.AssignInstrumentControllerFromSessionsHandler(null);
        }

        private SessionController GetSessionOf(IInstrumentController instrumentController)
        {
            if (instrumentController == null)
            {
                return null;
            }
            return mySessionControllers.FirstOrDefault(x => x.InstrumentController == instrumentController);
        }

        private SessionController TakeWaitingSession(string name)
        {
            var waiting = myWaitingSessions.FirstOrDefault(x => x.Key == name);
            if (waiting.Value == null)
            {
                return null;
            }
            myWaitingSessions.Remove(waiting);
            return waiting.Value;
        }
    }
}
