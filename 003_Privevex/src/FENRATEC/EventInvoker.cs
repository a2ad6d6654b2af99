/*
 * Calls each subscriber of an event delegate separately, so a handler that throws is logged and
 * does not stop the rest. A null delegate means there are no subscribers, and nothing happens.
 */
using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;

using log4net;
using CommonUtil;

namespace FENRATEC
{
	internal class EventInvoker
	{
		public static void Raise(object eventDelegate, params object[] args)
		{
			if (eventDelegate != null)
			{
				if (EventInvoker.log.IsDebugEnabled)
				{
					EventInvoker.log.Debug(Translation.MapString(14134));
				}
				Delegate[] invocationList = ((Delegate)eventDelegate).GetInvocationList();
				foreach (Delegate d in invocationList)
				{
					EventInvoker.InvokeHandler(d, args);
				}
			}
		}

		[OneWay]
		private static void InvokeHandler(Delegate handler, object[] args)
		{
			try
			{
				if (EventInvoker.log.IsDebugEnabled)
				{
					EventInvoker.log.DebugFormat(Translation.MapString(14164), handler.Method.Name);
				}
				// DynamicInvoke wraps a handler's exception in TargetInvocationException. If args
				// do not match the handler's parameters, it also throws. Both cases are logged
				// below.
				handler.DynamicInvoke(args);
			}
			catch (Exception ex)
			{
				EventInvoker.log.Error(ex);
			}
		}

		static EventInvoker()
		{
			EventInvoker.log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		}

		private static readonly ILog log;
	}
}
