using System;
using System.Threading;
using Microsoft.Win32;
using Pinboard.AppMenu;
using RegisterProtocolHandler;
using Xunit;

namespace Tests.Pinboard
{
    /// <summary>
    /// The options page's registration of the flow:// protocol through 014. The wall's board
    /// operations (Pinboard's ViewModel) cannot load under Mono: its list of interacting users holds
    /// input devices, a PresentationCore type. NodeDepthBasedWidthMultiConverter is a WPF
    /// IMultiValueConverter and cannot load either.
    /// </summary>
    public class WallTests : IDisposable
    {
        private const string Protocol = "flow";

        private static readonly string Tool = typeof(ProtocolHandlerUtilities).Assembly.Location;

        // Also removes a registration a killed run left behind.
        public WallTests()
        {
            Dispose();
        }

        public void Dispose()
        {
            Registry.ClassesRoot.DeleteSubKeyTree(Protocol, false);
        }

        private static void RegisterFromOptions()
        {
            var options = new OptionsViewModel(false);
            bool couldRegister = options.SetProtocolHandler.CanExecute(null);
            var done = new ManualResetEventSlim();
            options.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(OptionsViewModel.IsProtocolHandlerRegistered))
                {
                    done.Set();
                }
            };

            options.SetProtocolHandler.Execute(null);

            bool finished = done.Wait(TimeSpan.FromSeconds(30));
            AppDomain.CurrentDomain.SetData("results",
                new[] { couldRegister, finished, options.IsProtocolHandlerRegistered, options.SetProtocolHandler.CanExecute(null) });
        }

        // The utilities register the entry assembly (Pinboard.exe when the program runs). The runner's test
        // AppDomain has none, so the options run in an AppDomain that has executed the tool, as 014's tests do.
        [Fact]
        public void TheOptionsRegisterTheFlowProtocolForThisProgramOnce()
        {
            var domain = AppDomain.CreateDomain("galrotixoptions", null, AppDomain.CurrentDomain.SetupInformation);
            domain.DoCallBack(SilenceConsole);
            domain.ExecuteAssembly(Tool, new string[0]);
            domain.DoCallBack(RegisterFromOptions);

            Assert.Equal(new[] { true, true, true, false }, (bool[])domain.GetData("results"));
            Assert.Equal($"\"{Tool}\" \"%1\"", ProtocolHandlerUtilities.GetRegisteredProtocolHandler(Protocol));
            AppDomain.Unload(domain);
        }

        private static void SilenceConsole() => Console.SetOut(System.IO.TextWriter.Null);
    }
}
