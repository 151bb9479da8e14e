using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Caliburn.Micro;

namespace Sydenor.Tests.Support
{
    /// <summary>
    /// A test double of an interface: each call is answered by the given function (by the member's name), else with an
    /// empty answer of the member's type (a completed task, a task of null or zero, null or zero).
    /// </summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        private Func<string, object[], object> answer;

        public static T Of(Func<string, object[], object> answer = null)
        {
            var fake = Create<T, Fake<T>>();
            ((Fake<T>)(object)fake).answer = answer;
            return fake;
        }

        protected override object Invoke(MethodInfo method, object[] args) => answer?.Invoke(method.Name, args) ?? Empty(method.ReturnType);

        private static object Empty(Type type)
        {
            if (type == typeof(void)) return null;
            if (type == typeof(Task)) return Task.CompletedTask;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            {
                var result = type.GetGenericArguments()[0];
                return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(result).Invoke(null, new[] { Empty(result) });
            }

            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }

    /// <summary>
    /// Points Caliburn's IoC at the given instances for a test (by type, nothing else), and back when disposed.
    /// </summary>
    public sealed class TestIoC : IDisposable
    {
        private readonly Func<Type, string, object> previous = IoC.GetInstance;

        public TestIoC(params object[] instances)
        {
            IoC.GetInstance = (type, _) => instances.FirstOrDefault(type.IsInstanceOfType);
        }

        public void Dispose() => IoC.GetInstance = previous;
    }
}
