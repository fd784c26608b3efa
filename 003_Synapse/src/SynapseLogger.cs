/*
 * Forwards log calls through one shared instance to whatever logger has been assigned, dropping
 * messages while none is set.
 */
namespace Synapse
{
    public class SynapseLogger : ISynapseLogger
    {
        private static SynapseLogger instance = new SynapseLogger();
        public static SynapseLogger Instance { get { return instance; } }

        private ISynapseLogger logger = null;
        /// <summary>
        /// Write-only; assigning null turns logging off again.
        /// </summary>
        public ISynapseLogger Logger { set { logger = value; } }

        // Singleton
        private SynapseLogger() { }

        public void Log(string msg)
        {
            // Each method checks for null first, so nodes can tick with no logger configured.
            if (logger != null) { logger.Log(msg); }
        }
        public void LogWarning(string msg)
        {
            if (logger != null) { logger.LogWarning(msg); }
        }
        public void LogError(string msg)
        {
            if (logger != null) { logger.LogError(msg); }
        }
    }
}
