/*
 * Contract for building an app ID string; the prefix and suffix both default to null.
 */
namespace MideLor.interfaces
{
    public interface ICoreDeviceID
    {
        string GenerateAppId(string prefix = null, string suffix = null);
    }
}
