/*
 * Collects log entries in memory as MessageInfo values, each holding text plus a LogLevel. Every
 * level-specific method passes to LogMessage, which appends in call order. Callers read the
 * entries with GetLogMessages and empty the list with ClearLogMessages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Runtime.Serialization;

namespace PriraTor.Connectors.HPRecordsManager.Library
{
	internal class Logging_Class
	{
		private List<MessageInfo> _logMessages;

		internal Logging_Class()
		{
			_logMessages = new List<MessageInfo>();
		}

		private void LogMessage(string message, LogLevel level)
		{
			var message_info = new MessageInfo
			{
				LogMessage = message,
				LogLevel = level
			};

			_logMessages.Add(message_info);
		}

		internal void LogInfoDetailMessage(string message)
		{
			LogMessage(message, LogLevel.InfoDetail);
		}

		internal void LogInfoNormalMessage(string message)
		{
			LogMessage(message, LogLevel.InfoNormal);
		}

		internal void LogTodoItemMessage(string message)
		{
			LogMessage(message, LogLevel.TodoItem);
		}

		internal void LogWarnNormalMessage(string message)
		{
			LogMessage(message, LogLevel.WarnNormal);
		}

		internal void LogWarnSevereMessage(string message)
		{
			LogMessage(message, LogLevel.WarnSevere);
		}

		internal void LogErrorSevereMessage(string message)
		{
			LogMessage(message, LogLevel.ErrorSevere);
		}

		internal void LogException(Exception ex)
		{
			// An exception produces two ErrorSevere entries: first the failing method and the
			// message, then the stack trace.
			LogMessage(string.Format("{0} Ex: {1}", ex.TargetSite, ex.Message), LogLevel.ErrorSevere);
			LogMessage(string.Format("StackTrace: {0}", ex.StackTrace), LogLevel.ErrorSevere);
		}

		internal MessageInfo[] GetLogMessages()
		{
			// ToArray returns a copy, so later logging or clearing does not change an array
			// already handed out.
			return (_logMessages.ToArray());
		}

		internal void ClearLogMessages()
		{
			_logMessages.Clear();
		}
	}

	[DataContract]
	public struct MessageInfo
	{
		[DataMember]
		public string LogMessage { get; set; }
		[DataMember]
		public LogLevel LogLevel { get; set; }
	}
}
