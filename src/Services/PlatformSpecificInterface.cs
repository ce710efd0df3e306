/*
 * Lets shared code ask the platform whether it is running on a simulator.
 */
namespace MelreRio.Services
{
    public interface PlatformSpecificInterface
    {
        bool CheckIfSimulator();
    }
}
