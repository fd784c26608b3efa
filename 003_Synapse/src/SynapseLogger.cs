namespace Synapse
{
    public class SynapseLogger : ISynapseLogger
    {
        /// <summary>
        /// Created once, on first use of the class.
        /// </summary>
        private static SynapseLogger instance = new SynapseLogger();
        public static SynapseLogger Instance { get { return instance; } }

        private ISynapseLogger logger = null;
        /// <summary>
        /// The assigned logger is stored but the Log methods below never forward to it.
        /// </summary>
        public ISynapseLogger Logger { set { logger = value; } }

        // Singleton
        private SynapseLogger() { }

        public void Log(string msg)
        {
        }
        public void LogWarning(string msg)
        {
        }
        public void LogError(string msg)
        {
        }
    }
}
