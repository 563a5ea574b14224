/*
 * Common base for services that adds nothing beyond the property change notification inherited
 * from NotifyPropertyChangedBase.
 */
namespace TellaLor.Core
{
    public abstract class ServiceBase : NotifyPropertyChangedBase
    {
    }
}
