using Compilation.Engine;
using DriveState.Engine;
using DriveWorksEZ.Base;
using DriveWorksEZ.Core;
using DriveWorksEZ.Properties;
using DriveWorksEZ.Screens;
using DriveWorksEZ.Windows;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Windows;

namespace DriveWorksEZ
{
    /// <summary>
    /// The program's start: composes the parts and shows the main window.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The pipe on which the running program takes project files opened later.
        /// </summary>
        private static readonly string FileHandoverPipe = "DriveWorksEZ.OpenFile." + Environment.UserName;

        private CompositionContainer container;

        private bool projectClosedForExit;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // A project file opened while the program runs goes to the running program.
            var projectFile = e.Args.FirstOrDefault(a => File.Exists(a) && string.Equals(Path.GetExtension(a), ".Q2DProj", StringComparison.OrdinalIgnoreCase));
            if (projectFile != null && HandOverToRunningProgram(projectFile))
            {
                Shutdown();
                return;
            }

            // One container over the program and the engines; the engine interfaces export their classes.
            container = new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(App).Assembly),
                new AssemblyCatalog(typeof(IDriveStateEngine).Assembly),
                new AssemblyCatalog(typeof(CompilationEngine).Assembly),
                new AssemblyCatalog(typeof(DriveStateEngine).Assembly)));
            var viewModel = container.GetExportedValue<MainWindowViewModel>();
            var programming = container.GetExportedValue<ProgrammingViewModel>();
            viewModel.Join(programming);
            ScreenManager.Screens.Add(new ProgrammingScreen { DataContext = programming });

            MainWindow = new MainWindow { DataContext = viewModel };
            MainWindow.Closing += (sender, args) => OnMainWindowClosing(programming, args);
            MainWindow.Show();
            programming.Initialize();
            ListenForHandedOverFiles(viewModel);
        }

        /// <summary>
        /// The window closes once the open project is closed, its unsaved changes saved or dropped as the user answers.
        /// </summary>
        private async void OnMainWindowClosing(ProgrammingViewModel programming, CancelEventArgs args)
        {
            if (projectClosedForExit || !programming.Session.IsProjectOpen)
            {
                return;
            }

            args.Cancel = true;
            if (await programming.TryCloseProject())
            {
                projectClosedForExit = true;
                MainWindow.Close();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Settings written without a Save of their own (as by the New Project popup) are kept too.
            Settings.Default.Save();
            // Its state-machine thread runs once a connect was tried, with or without a project; stopped here, the
            // process ends with its window.
            container?.GetExportedValue<IDriveStateEngine>().Deinitialize();
            base.OnExit(e);
        }

        /// <summary>
        /// Sends the file to a running program; false when none answers.
        /// </summary>
        private static bool HandOverToRunningProgram(string projectFile)
        {
            using (var pipe = new NamedPipeClientStream(".", FileHandoverPipe, PipeDirection.Out))
            {
                try
                {
                    pipe.Connect(200);
                }
                catch (TimeoutException)
                {
                    return false;
                }

                using (var writer = new StreamWriter(pipe))
                {
                    writer.Write(projectFile);
                }
                return true;
            }
        }

        /// <summary>
        /// Takes the files later starts hand over, one per connection, on the UI thread.
        /// </summary>
        private static async void ListenForHandedOverFiles(MainWindowViewModel viewModel)
        {
            while (true)
            {
                using (var pipe = new NamedPipeServerStream(FileHandoverPipe, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    await pipe.WaitForConnectionAsync();
                    using (var reader = new StreamReader(pipe))
                    {
                        viewModel.ReceiveFileToOpen(await reader.ReadToEndAsync());
                    }
                }
            }
        }
    }
}
