/*
 * Publishes one event or many; each call returns a Task<bool>. Being IDisposable, instances should
 * be disposed after use.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PeldaRia.Analytics.Model;

namespace PeldaRia.Analytics
{
    public interface IAnalyticEventPublisher : IDisposable
    {
        Task<bool> PublishAsync(AnalyticEvent ae);
        Task<bool> PublishAllAsync(IEnumerable<AnalyticEvent> events);
    }
}
