/*
 * Enumerates three usage choices, Profile, User and Both, marked RegisterTypeInfo.
 */
namespace Jallador.Rendering
{
    using Jallador.Runtime;

    [RegisterTypeInfo]
    public enum DummyUsage
    {
        Profile,
        User,
        Both
    }
}
