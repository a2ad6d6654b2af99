using System.Collections.Generic;
using Privevex.Noah.ClientIF;

namespace Privevex.Noah.Modules
{
    /// <summary>
    /// The current patient with its sessions and their actions, mirrored from the server. It is
    /// the Parent of its Sessions, so an action reaches its patient through
    /// Action.Parent.Parent.Parent.Parent.
    /// </summary>
    public class Patient : NoahObjectBase, IChain
    {
        private IPatient patient;
        private Sessions sessions;

        internal Patient(IPatient patient)
        {
            this.Load(patient);
        }

        public int ID
        {
            get { return this.Id; }
        }

        public int PatientId
        {
            get { return this.Id; }
        }

        public Sessions Sessions
        {
            get { return this.sessions; }
        }

        /// <summary>
        /// The session that new actions of today go into: the latest session created on the
        /// server's current day, or null when there is none.
        /// </summary>
        public Session CurrentSession { get; internal set; }

        /// <summary>
        /// Builds the sessions and their actions from the server's patient object.
        /// </summary>
        internal void Load(IPatient patient)
        {
            int instanceId = ModuleContextProvider.GetCurrent().InstanceId;

            this.patient = patient;
            this.Id = patient.ID(instanceId);
            this.sessions = new Sessions();
            this.sessions.Parent = this;
            this.CurrentSession = null;

            List<ISession> serverSessions = patient.SessionsIF(instanceId);
            if (serverSessions == null)
            {
                return;
            }
            foreach (ISession serverSession in serverSessions)
            {
                this.AddSession(serverSession, true);
            }
        }

        /// <summary>
        /// Mirrors one server session into Sessions, with its actions when withActions is set,
        /// without server writes. A session created on the server's current day becomes the
        /// current session when it is the latest one.
        /// </summary>
        private void AddSession(ISession serverSession, bool withActions)
        {
            ModuleContext context = ModuleContextProvider.GetCurrent();
            int instanceId = context.InstanceId;
            Session session = new Session(serverSession, this.sessions);
            session.Actions = new Actions(session);
            List<IAction> serverActions = serverSession.ActionsIF(instanceId);
            if (withActions && serverActions != null)
            {
                foreach (IAction serverAction in serverActions)
                {
                    session.Actions.AddLocal(new Action(serverAction, session.Actions));
                }
            }
            this.sessions.Add(session);
            if (DateHelper.IsSameDay(session.CreateDate, ((IClientCore)context.GetClient()).NoahServerTime(instanceId))
                && (this.CurrentSession == null || this.CurrentSession.CompareTo(session) < 0))
            {
                this.CurrentSession = session;
            }
        }

        /// <summary>
        /// Keeps the session list in step with the server: a session another module opened comes
        /// in empty (its actions follow in their own events), a removed one goes. Every other
        /// event goes down the sessions' chain.
        /// </summary>
        bool IChain.HandleRequest(INCEventArgs request)
        {
            int instanceId = ModuleContextProvider.GetCurrent().InstanceId;
            switch (request.EventType)
            {
                case NCEventType.SESSIONADDED:
                    if (this.sessions.Get(request.SessionId, false) == null)
                    {
                        ISession serverSession = this.patient.SessionsIF(instanceId).Find(s => s.ID(instanceId) == request.SessionId);
                        if (serverSession != null)
                        {
                            this.AddSession(serverSession, false);
                        }
                    }
                    return true;
                case NCEventType.SESSIONREMOVED:
                    Session removed = this.sessions.Get(request.SessionId, false);
                    if (removed != null)
                    {
                        this.sessions.Remove(removed);
                        if (this.CurrentSession == removed)
                        {
                            this.CurrentSession = null;
                        }
                    }
                    return true;
                case NCEventType.EVENT_TYPE_ACTION_ADDED:
                case NCEventType.EVENT_TYPE_ACTION_UPDATED:
                    // A patient first read while this event is handled was loaded with the new
                    // actions already: they are in step, and adding them again would double them.
                    Session target = this.sessions.Get(request.SessionId, false);
                    int[] added = request.EventType == NCEventType.EVENT_TYPE_ACTION_ADDED ? new[] { request.ActionId } : request.ActionIds;
                    if (target != null && target.Actions != null && System.Array.TrueForAll(added, id => target.Actions.Get(id, false) != null))
                    {
                        return true;
                    }
                    return this.sessions.HandleRequest(request);
                default:
                    return this.sessions.HandleRequest(request);
            }
        }
    }
}
