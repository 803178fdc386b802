/*
 * Event data the engine hands to subscribers: the event kind, its message and the percent
 * completed. All three are set once in the constructor and are read-only afterwards.
 */
using System;

namespace ZenroVex.Yamo.Core
{
	public class EngineEventArgs : EventArgs
	{
		public EngineEventArgs(EngineEventType eventType, string message, int percentCompleted)
		{
			myEventType = eventType;
			myMessage = message;
			// The engine caps this value at 100. It passes 0 for bad-file warnings.
			myPercentCompleted = percentCompleted;

		}

		public EngineEventType EventType
		{
			get { return myEventType; }
		}

		public string Message
		{
			get { return myMessage; }
		}

		public int PercentCompleted
		{
			get { return myPercentCompleted; }
		}

		private EngineEventType myEventType;
		private string myMessage;
		private int myPercentCompleted;
	}
}
