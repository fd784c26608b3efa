/*
 * Declares an empty logger class whose only member is a parameterless constructor.
 */
namespace Irrelevant.Assets.Code
{
    class SynapseLogger
    {
        public SynapseLogger()
        {
        }
    }
}
