/*
 * Process entry point that marks the process DPI-aware and limits outgoing web requests to TLS
 * 1.2. With a preview flag and a folder it renders a preview set there and exits; otherwise it
 * shows the capsule window and runs the message loop.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows;

namespace MoyuDesktopWidget {
    public class Program {
        [DllImport("user32.dll", EntryPoint = "SetProcessDPIAware")]
        private static extern bool SetProcessDPIAware();

        [STAThread]
        public static void Main(string[] args) {
            // The native call sits in a try block so that a failure to load or call it does not
            // stop startup.
            try {
                SetProcessDPIAware();
            } catch {
            }

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            var app = new Application();
            // Closing a window does not end the app, so the preview path must call Shutdown
            // itself.
            app.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            // Needs both the flag and a folder argument; with fewer than two arguments the normal
            // window starts instead.
            if (args != null && args.Length >= 2 && args[0] == "--render-previews") {
                string outputDir = args[1];
                Directory.CreateDirectory(outputDir);
                var previewWindow = new FloatingCapsuleWindow(true);
                previewWindow.Show();
                previewWindow.RenderPreviewSet(outputDir);
                previewWindow.Close();
                app.Shutdown();
                return;
            }

            var window = new FloatingCapsuleWindow(false);
            window.Show();
            app.Run();
        }
    }
}
