/*
 * Result codes for a delta response, with Success as zero.
 */
namespace Velvizo.Execution.Server.Delta
{
	internal enum DeltaResponseCode
	{
		Success,
		VirtualDocumentNotFound,
		Redirect,
		InternalError
	}
}
