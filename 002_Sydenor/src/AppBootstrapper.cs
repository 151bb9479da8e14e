/*
 * Sets up the app's service container at start-up and hands it to the configurers again at quit.
 * Init loads configuration and installs console logging when NLog has none. It routes Caliburn's
 * UI-thread calls through the current synchronization context when there is one, registers shared
 * singletons and points Caliburn's IoC delegates at the container. It then runs every configurer's
 * Configure, followed by every Start. The container and configurer array live in static fields
 * read by Quitting, which the engine's quitting event calls.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using NLog.Config;
using NLog.Targets;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using UnityEngine;

namespace Sydenor
{
    /// <summary>
    /// Starts the app's back end once, from the splash: settings, logging, the container and its configurers. The
    /// configurers run in order, each Configure before any Start; Quitting runs when the app quits.
    /// </summary>
    public static class AppBootstrapper
    {
        private static SimpleContainer container;
        private static ContainerConfigurerBase[] configurers;

        public static void Init()
        {
            AppConfig.Load();
            // Logging is set up before the first logger is fetched, so even the start-up messages
            // reach the console when no NLog configuration exists.
            ConfigureLogging();
            var log = SydenorLogger.GetLogger(typeof(AppBootstrapper));
            log.Info("Bootstrapping: data folder {DataPath}", Application.persistentDataPath);

            // When Init runs on a thread with no synchronization context, Caliburn's platform
            // provider is left unchanged.
            if (SynchronizationContext.Current != null)
            {
                PlatformProvider.Current = new MainThreadPlatformProvider(SynchronizationContext.Current);
            }

            container = new SimpleContainer();
            container.Instance(container);
            // Read by the configurers before their own registrations.
            container.Singleton<IEventAggregator, EventAggregator>();
            container.Singleton<ILoggingMetadataManager, LoggingMetadataManager>();
            container.Singleton<ILoggingManager, LoggingManager>();
            container.Singleton<KeyValueStorageManager>();
            // From here on, Caliburn's static IoC lookups resolve through this container.
            IoC.GetInstance = container.GetInstance;
            IoC.GetAllInstances = container.GetAllInstances;
            IoC.BuildUp = container.BuildUp;

            configurers = new ContainerConfigurerBase[] { new ContainerConfigurer(BuildConfig.GetInstance()), new UI.ContainerConfigurer() };
            foreach (var configurer in configurers)
            {
                log.Info("Configuring {Configurer}", configurer.GetType().FullName);
                configurer.Configure(container);
            }

            // A second pass, so each Start runs only after every configurer's registrations are in
            // place.
            foreach (var configurer in configurers)
            {
                log.Info("Starting {Configurer}", configurer.GetType().FullName);
                configurer.Start(container);
            }

            Application.quitting += Quitting;
            log.Info("Bootstrapping done");
        }

        private static void Quitting()
        {
            // Unsubscribes before notifying the configurers, so a further quitting event would not
            // run them again.
            Application.quitting -= Quitting;
            foreach (var configurer in configurers)
            {
                configurer.Quitting(container);
            }
        }

        /// <summary>
        /// Runs Caliburn's UI-thread work on the engine's main thread, whose context Init is called on.
        /// </summary>
        private sealed class MainThreadPlatformProvider : IPlatformProvider
        {
            private readonly SynchronizationContext context;
            /// <summary>
            /// Initialized during construction, so the thread that creates the provider, the one
            /// Init runs on, counts as the UI thread.
            /// </summary>
            private readonly int mainThreadId = Environment.CurrentManagedThreadId;

            public MainThreadPlatformProvider(SynchronizationContext context)
            {
                this.context = context;
            }

            private bool OnMainThread => Environment.CurrentManagedThreadId == mainThreadId;

            /// <summary>
            /// Post always queues the action, even when called on the main thread, and returns
            /// without waiting for it.
            /// </summary>
            public void BeginOnUIThread(Action action) => context.Post(_ => action(), null);

            /// <summary>
            /// Runs inline on the main thread. From any other thread, Send blocks the caller until
            /// the context has run the action.
            /// </summary>
            public void OnUIThread(Action action)
            {
                if (OnMainThread)
                {
                    action();
                }
                else
                {
                    context.Send(_ => action(), null);
                }
            }

            /// <summary>
            /// On the main thread the action runs at once and its exception reaches the caller
            /// directly. Otherwise the returned task completes, or faults with the action's
            /// exception, after the posted action has run.
            /// </summary>
            public Task OnUIThreadAsync(Action action)
            {
                if (OnMainThread)
                {
                    action();
                    return Task.CompletedTask;
                }

                var done = new TaskCompletionSource<bool>();
                context.Post(_ =>
                {
                    try
                    {
                        action();
                        done.SetResult(true);
                    }
                    catch (Exception e)
                    {
                        done.SetException(e);
                    }
                }, null);
                return done.Task;
            }
        }

        /// <summary>
        /// The app ships no NLog configuration: without an NLog.config beside the program, its log goes to the console.
        /// </summary>
        private static void ConfigureLogging()
        {
            // An existing configuration, such as one read from an NLog.config file, is left
            // untouched.
            if (LogManager.Configuration != null)
            {
                return;
            }

            var config = new LoggingConfiguration();
            var console = new ConsoleTarget("console")
            {
                Layout = "${date:format=HH\\:mm\\:ss.fff} ${level:uppercase=true} ${logger:shortName=true}: ${message}${onexception:inner= ${exception}}"
            };
            // Every level goes to the console, with each line showing the time to the millisecond,
            // the upper-case level, the logger's short name, the message and any exception.
            config.AddRuleForAllLevels(console);
            LogManager.Configuration = config;
        }
    }
}
