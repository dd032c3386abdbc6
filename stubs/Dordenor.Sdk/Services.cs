// Stand-in for the outside Dordenor SDK: its container, its log and the plain implementations of
// its services that the app's start hands to the player SDK.
using System;
using System.Collections.Generic;
using Autofac;
using Dordenor.Sdk.Abstractions.Services;

namespace Dordenor.Sdk.Portable.Infrastructure
{
    public static class AppContainer
    {
        public static IContainer Container { get; set; }
    }
}

namespace Dordenor.Sdk.Log
{
    public static class Logger
    {
        public static void Info(string message) => Console.WriteLine(message);
    }
}

namespace Dordenor.Sdk.Services
{
    public class StringsService : IStringsService
    {
        private readonly IDictionary<string, string> strings;

        public StringsService(IDictionary<string, string> strings) => this.strings = strings;

        public string Format(string key, params object[] args) =>
            strings.TryGetValue(key, out var text) ? string.Format(text, args) : null;
    }

    public class StatusBarService : IStatusBarService
    {
        private readonly double heightInDIu;

        public StatusBarService(double heightInDIu) => this.heightInDIu = heightInDIu;

        public double GetStatusBarHeightInDIu() => heightInDIu;
    }

    public class ConfigurationContainer<T> : IConfigurationContainer<T>
    {
        public ConfigurationContainer(T configuration) => Configuration = configuration;

        public T Configuration { get; }
    }

    public class ScreenDimensionsManager : IScreenDimensionsManager
    {
        public ScreenDimensionsManager(double screenWidthDIu, double screenHeightDIu)
        {
            ScreenWidthDIu = screenWidthDIu;
            ScreenHeightDIu = screenHeightDIu;
        }

        public double ScreenWidthDIu { get; }
        public double ScreenHeightDIu { get; }
    }
}
