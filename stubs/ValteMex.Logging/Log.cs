// Stand-in for the maker's ValteMex.Logging library: Log hands every call on to a log4net logger.
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using log4net;
using log4net.Core;

namespace ValteMex.Logging
{
    public sealed class Log
    {
        private readonly ILog log;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Log()
            : this(new StackFrame(1, false).GetMethod().DeclaringType)
        {
        }

        private Log(Type owner)
            : this(owner.FullName ?? owner.Name)
        {
        }

        public Log(string name)
        {
            log = LogManager.GetLogger(typeof(Log).Assembly, name);
        }

        public bool IsVerboseEnabled
        {
            get { return log.Logger.IsEnabledFor(Level.Verbose); }
        }

        public bool IsDebugEnabled
        {
            get { return log.IsDebugEnabled; }
        }

        public bool IsInfoEnabled
        {
            get { return log.IsInfoEnabled; }
        }

        public void Verbose(object message)
        {
            log.Logger.Log(typeof(Log), Level.Verbose, message, null);
        }

        public void VerboseFormat(string format, params object[] args)
        {
            if (IsVerboseEnabled)
            {
                Verbose(string.Format(format, args));
            }
        }

        public void Debug(object message)
        {
            log.Debug(message);
        }

        public void DebugFormat(string format, params object[] args)
        {
            log.DebugFormat(format, args);
        }

        public void Info(object message)
        {
            log.Info(message);
        }

        public void InfoFormat(string format, params object[] args)
        {
            log.InfoFormat(format, args);
        }

        public void WarnFormat(string format, params object[] args)
        {
            log.WarnFormat(format, args);
        }

        public void Error(object message, Exception exception = null)
        {
            log.Error(message, exception);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            log.ErrorFormat(format, args);
        }
    }
}
