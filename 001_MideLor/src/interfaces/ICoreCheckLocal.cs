/*
 * Contract with a single parameterless, void CheckAll method.
 */
namespace MideLor.interfaces
{
    public interface ICoreCheckLocal
    {
        void CheckAll();

    }
}
