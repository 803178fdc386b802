/*
 * Event kinds; their values run from zero in the order declared.
 */
namespace ZenroVex.Yamo.Core
{
	public enum EngineEventType
	{
		Message,
		Warning,
		Error,
		LogMessage
	}
}
