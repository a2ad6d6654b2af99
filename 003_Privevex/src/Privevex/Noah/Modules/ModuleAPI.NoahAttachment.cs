using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting;
using Privevex.Noah.DataInterface;
using Privevex.Noah.Interface.Common;
using Privevex.Noah.Service;
using Privevex.Noah.ClientIF;
using Privevex.Noah.Modulataccess;
using System.Data;
using Privevex.Noah.Nucleus;
using System.Collections;
using PRIVEVEX.DATA;
using System.Runtime.CompilerServices;




namespace Privevex.Noah.Modules
{
    /// <summary>
    /// Provides patient data services within Noah. This class is the one module developers interface to when they need
    ///  Noah data services. Other classes in the module assembly must never call this class.
    /// </summary>
    public sealed partial class ModuleAPI : MarshalByRefObject, IDisposable
    {
        private static Object syncRoot = new Object();



        /// <summary>
        /// The part of the default constructor for the ModuleAPI class that reaches Noah. Throws an exception if Noah is not found to be running.
        /// </summary>
        private void AttachToNoah()
        {
            // Unloading the app domain runs Dispose, which disconnects the module so Noah is not
            // left waiting for it.
            AppDomain.CurrentDomain.DomainUnload += new EventHandler(ModuleAPI_DomainUnload);

            if (GetNoah() == null)
            {
                log.Error("Noah object is null - not yet finished initializing?");
                throw new NullRefException("Noah object is null - not yet finished initializing?");
            }

            // Construction fails unless Noah reports this process as alive.
            if (!GetNoah().IsNoahAlive(processId))
            {
                log.Error("Noah is not running?");
                throw new NoahDeadException("Noah is not running?");
            }

            // Subscribed only after both checks pass; Dispose removes this handler again.
            GetNoah().NCEvent += new NCEventHandler(NoahClient_NCEvent);
            
        }

        void NoahClient_NCEvent(object sender, ClientIF.INCEventArgs e)
        {
            try
            {
                // Only ACTION_CHANGED events carrying this module's id reach the chain; all others
                // are dropped.
                if (e.EventType != NCEventType.ACTION_CHANGED)
                    return;

                if (e.ModuleId != ModuleId)
                    return;

                // Chain is static, so every ModuleAPI instance in the app domain feeds the same
                // handler chain.
                Chain.HandleRequest(e);
            }
            catch(Exception ex)
            {
                // Exceptions are logged and swallowed here, so they never reach the code raising
                // NCEvent.
                log.Error("NoahClient_NCEvent exception event id = " + e.ModuleId + ",  "+e.EventType + ", action_id = " + e.ActionId);
                log.Error("Exception  = " +ex.Message);
                log.Error(ex.StackTrace);
            }

        }

        void ModuleAPI_DomainUnload(object sender, EventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// The part of Dispose that releases this module on the Noah Server (Noah won't shutdown until this runs or the app domain where the ModuleAPI class was instantiated stops running).
        /// </summary>
        private void DetachFromNoah()
        {
            GC.Collect();
            GC.SuppressFinalize(this);

            if (GetNoah() != null)
            {
                // A new delegate over the same instance and method compares equal, so this removes
                // the handler added in the constructor.
                GetNoah().NCEvent -= new NCEventHandler(NoahClient_NCEvent);
                GetNoah().DisconnectModule(processId, ModuleId);
            }

            ModuleClient.Dispose();
        }

        /// <summary>Set once Noah has announced that it shuts down.</summary>
        private volatile bool noahShuttingDown;

        /// <summary>
        /// Returns a True/False value which tells if Noah currently happens to be shutting down.
        /// </summary>
        /// <returns>Returns a boolean representing if Noah is currently shutting down.</returns>
        public bool IsNoahShuttingDown()
        {
            return Environment.HasShutdownStarted || noahShuttingDown;
        }
        /// <summary>
        /// 
        /// Chain containing the Units of Work belonging to this module.
        /// 
        /// </summary>
        public static IChain Chain = new ModuleWorkChain();

        public IEnumerable<UnboundAction> GetActionByPriority(DateTime startDate, DateTime endDate)
        {
            UnboundAction[] actions = GetAllActions();
            // Both bounds are inclusive, and a start after the end gives an empty result. Where is
            // deferred, so the filter reruns over the already fetched array on each enumeration.
            var actionsByPriority = actions.Where(unboundAction => unboundAction.CreateDate >= startDate && unboundAction.CreateDate <= endDate);
            return actionsByPriority;
        }

        #region Properties

        #region syncRoot
        
        /// <summary>
        /// Gets a object that was used for locking in the ModuleAPI class.
        /// </summary>
        public static Object SyncRoot
        {
            get { return ModuleAPI.syncRoot; }
        }
        #endregion Propety for syncRoot

        #endregion Properties
        
    }
}
