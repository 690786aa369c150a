// Stand-in for the logger of the unpublished SLib library: ILogWrapper is log4net's ILog,
// and every call is handed on to the log4net logger of the given type.
using System;
using System.Reflection;
using log4net;

namespace SLib.Logger
{
    public interface ILogWrapper : ILog
    {
    }

    public class LogWrapperManager : DispatchProxy
    {
        private ILog m_Log;

        public static ILogWrapper GetLogWrapper(Type type)
        {
            var wrapper = Create<ILogWrapper, LogWrapperManager>();
            ((LogWrapperManager)(object)wrapper).m_Log = LogManager.GetLogger(type);
            return wrapper;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args) => targetMethod.Invoke(m_Log, args);
    }
}
