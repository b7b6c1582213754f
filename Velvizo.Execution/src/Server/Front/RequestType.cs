/*
 * Kinds of incoming request: page get, event post or web service.
 */
namespace Velvizo.Execution.Server.Front
{
	internal enum RequestType
	{
		PageGet,
		EventPost,
		WebService
	}
}
