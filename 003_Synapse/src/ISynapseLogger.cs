/*
 * Contract for a sink that receives plain, warning and error messages.
 */
namespace Synapse
{
    public interface ISynapseLogger
    {
        void Log(string msg);
        void LogWarning(string msg);
        void LogError(string msg);
    }
}
