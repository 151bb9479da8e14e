using System;

namespace Sydenor.Backend.Http.RequestManager.DelegationHandler
{
    /// <summary>Marks an IMockedResponseGenerator that may stand in for server responses.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class MockedResponseGeneratorAttribute : Attribute
    {
    }
}
